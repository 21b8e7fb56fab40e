/*
 * Lets the user download, refresh or remove a cached public channel catalog, fetched from a URL
 * they can edit. The box starts with the saved URL or a built-in default. A download disables both
 * buttons while GlobalTvCatalog.FetchAsync runs and streams its progress text into the status
 * line. On success it records the URL and the first acceptance time into the shared AppSettings
 * object. Both actions set CatalogChanged, which the caller can read after closing; the dialog
 * itself saves no settings.
 */
using System;
using System.Windows;
using RelayPlayer.Models;
using RelayPlayer.Services;
using RelayPlayer.Views;

namespace RelayPlayer.Dialogs
{
    public partial class GlobalTvDialog : Window
    {
        private readonly AppSettings _settings;

        /// <summary>
        /// Set by a successful download or by removal and never reset, so a later failed download
        /// leaves it true.
        /// </summary>
        public bool CatalogChanged { get; private set; }

        public GlobalTvDialog(AppSettings settings)
        {
            InitializeComponent();
            _settings = settings;

            UrlBox.Text = string.IsNullOrWhiteSpace(settings.GlobalTvUrl)
                ? "https://iptv-org.github.io/iptv/index.m3u"
                : settings.GlobalTvUrl;
            SubtitleText.Text = "A public index compiled by the iptv-org project.";
            UpdateStatus();
        }

        private void UpdateStatus()
        {
            // The pattern binds the timestamp only when CachedAtUtc is non-null; null means
            // nothing is cached, which selects the "Download" wording and hides Remove.
            if (GlobalTvCatalog.CachedAtUtc is { } at)
            {
                StatusText.Text = $"Downloaded {at.ToLocalTime():d MMM yyyy, HH:mm}  -  "
                                  + $"{RecordingService.FormatBytes(GlobalTvCatalog.CacheBytes)} on disk.";
                DownloadButton.Content = "Download again";
                RemoveButton.Visibility = Visibility.Visible;
            }
            else
            {
                StatusText.Text = "Not downloaded yet.";
                DownloadButton.Content = "Download";
                RemoveButton.Visibility = Visibility.Collapsed;
            }
        }

        private async void Download_Click(object sender, RoutedEventArgs e)
        {
            var url = UrlBox.Text.Trim();
            DownloadButton.IsEnabled = false;
            RemoveButton.IsEnabled = false;

            // A Progress<T> created on the UI thread posts each report back to that thread, so the
            // handler can set StatusText directly.
            var progress = new Progress<string>(message => StatusText.Text = message);
            var result = await GlobalTvCatalog.FetchAsync(url, progress);

            // The buttons are re-enabled whatever the outcome, and a failure's message stays in
            // the status line.
            DownloadButton.IsEnabled = true;
            RemoveButton.IsEnabled = true;
            StatusText.Text = result.Message;

            if (!result.Success) return;

            _settings.GlobalTvUrl = url;
            // ??= keeps the earliest acceptance time, so later successful downloads do not move
            // it.
            _settings.GlobalTvAcceptedUtc ??= DateTime.UtcNow;
            CatalogChanged = true;
            UpdateStatus();
            // UpdateStatus has just replaced the status text with the cache summary, so the result
            // message is written again afterwards.
            StatusText.Text = $"{result.Message} Close this window to see them.";
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Only the cache is cleared; GlobalTvUrl and GlobalTvAcceptedUtc stay in the settings.
            GlobalTvCatalog.ClearCache();
            CatalogChanged = true;
            UpdateStatus();
            StatusText.Text = "The downloaded list has been removed.";
        }

        private void SourceLink_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AboutWindow.Open("https://github.com/iptv-org/iptv");
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();
        }
    }
}
