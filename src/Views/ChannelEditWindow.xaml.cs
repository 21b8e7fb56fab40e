/*
 * Edits one channel in a modal window. The constructor clones the given channel and fills the
 * form, and every field change rebuilds a Channel from the form to refresh the URL preview and
 * validation text through AddressNormaliser. Address, port and URL boxes are only rewritten to
 * their normalised form when they lose focus. A newly picked icon is held as a pending path and
 * copied into the ChannelStore icons folder only when OK passes validation. OK then publishes the
 * built channel in ResultChannel and closes with true; Cancel closes with false.
 */
using Microsoft.Win32;
using RelayPlayer.Models;
using RelayPlayer.Services;
using System;
using System.Linq;
using System.Windows;

namespace RelayPlayer.Views
{
    public partial class ChannelEditWindow : Window
    {
        /// <summary>
        /// Clone of the incoming channel; after construction only its IconPath is used, as the
        /// fallback icon on OK and as the value Clear resets.
        /// </summary>
        private readonly Channel _channel;
        /// <summary>
        /// Used only to locate the icons folder through ChannelStore.GetIconsFolder when a picked
        /// icon is copied.
        /// </summary>
        private readonly string _channelsFilePath;

        // The icon file the user just picked (not yet copied into the shared
        // icons folder). On OK we copy it; until then we hold its path here.
        private string? _pendingIconSourcePath;

        /// <summary>
        /// Stays an empty Channel unless OK succeeds, so callers should read it only when
        /// ShowDialog returned true.
        /// </summary>
        public Channel ResultChannel { get; private set; } = new();

        public ChannelEditWindow(Channel channel, string channelsFilePath)
        {
            InitializeComponent();

            // Must be assigned before the boxes are filled below, because their TextChanged
            // handlers call BuildChannelFromFields, which reads _channel.IconPath.
            _channel = channel.Clone();
            _channelsFilePath = channelsFilePath;

            NumberBox.Text = channel.Number.ToString();
            NameBox.Text = channel.Name;
            AddressBox.Text = channel.Address;
            PortBox.Text = channel.Port;
            CustomUrlBox.Text = channel.CustomUrl;

            // This index order must match the combo items, the index switch in
            // BuildChannelFromFields and the indices tested in KindCombo_SelectionChanged; unknown
            // kinds fall back to multicast.
            KindCombo.SelectedIndex = channel.Kind switch
            {
                StreamKind.UdpMulticast => 0,
                StreamKind.UdpUnicast => 1,
                StreamKind.Rtp => 2,
                StreamKind.Hls => 3,
                StreamKind.CustomUrl => 4,
                _ => 0,
            };

            LoadIconPreview(channel.IconPath);
            AudioOnlyCheck.IsChecked = channel.IsAudioOnly;

            // Runs once more after every field is set, so the preview and validation reflect the
            // whole loaded channel even if no change handler fired.
            UpdatePreview();
        }

        // ================== FIELD LOGIC ==================

        private void KindCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Indices 3 and 4 are the URL-style kinds and 1 is unicast, in the same order used by
            // the constructor.
            bool hls = KindCombo.SelectedIndex == 3;
            bool custom = KindCombo.SelectedIndex == 4;
            bool urlField = hls || custom;
            bool unicast = KindCombo.SelectedIndex == 1;

            // Swap to the single URL box for URL-style kinds.
            CustomUrlPanel.Visibility = urlField ? Visibility.Visible : Visibility.Collapsed;
            AddressPortPanel.Visibility = urlField ? Visibility.Collapsed : Visibility.Visible;
            AddressHint.Visibility = urlField ? Visibility.Collapsed : Visibility.Visible;

            // Friendly label for the URL field
            if (CustomUrlLabel != null)
            {
                CustomUrlLabel.Text = hls ? "HLS URL" : "URL";
            }
            if (CustomUrlBox != null)
            {
                CustomUrlBox.ToolTip = hls
                    ? "e.g. https://example.com/live/stream.m3u8"
                    : "Any supported address (rtsp://, http://, or a hand-written udp:// address)";
            }

            // For unicast only the port is editable; the address text is kept and still saved.
            AddressBox.IsEnabled = !unicast;

            UpdatePreview();
        }

        // As you type, just refresh the preview and validation. We deliberately do
        // NOT rewrite the address fields here, as that would fight the user's typing.
        private void AnyField_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            UpdatePreview();
        }

        // When you leave the address or port box, normalise what's there.
        private void AddressOrPort_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler can run while InitializeComponent is still creating controls, so missing
            // boxes mean there is nothing to normalise yet.
            if (AddressBox == null || PortBox == null) return;

            var result = AddressNormaliser.Normalise(AddressBox.Text, PortBox.Text, SelectedKind());

            // Writing back only when the text differs avoids raising TextChanged and another
            // preview refresh for no change.
            if (result.Address != AddressBox.Text) AddressBox.Text = result.Address;
            if (result.Port != PortBox.Text) PortBox.Text = result.Port;

            UpdatePreview();
        }

        // Normalise the URL when you leave that box.
        private void CustomUrl_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CustomUrlBox == null) return;

            var result = AddressNormaliser.NormaliseUrl(CustomUrlBox.Text);

            if (result.Address != CustomUrlBox.Text) CustomUrlBox.Text = result.Address;

            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // Called from change handlers that may fire during InitializeComponent, before these
            // controls exist.
            if (UrlPreview == null || ValidationText == null) return;

            // The preview uses the trimmed raw fields, not normalised ones, so it shows exactly
            // what OK would save.
            UrlPreview.Text = BuildChannelFromFields().Url;
            ShowValidation(CheckFields());
        }

        // Validate whichever set of fields is relevant for the current kind.
        private AddressNormaliser.Result CheckFields()
        {
            var kind = SelectedKind();

            // URL-style kinds are checked only on the URL box; whatever sits in the address and
            // port boxes is ignored.
            if (kind is StreamKind.Hls or StreamKind.CustomUrl)
            {
                return AddressNormaliser.NormaliseUrl(CustomUrlBox?.Text ?? "");
            }

            return AddressNormaliser.Normalise(
                AddressBox?.Text ?? "",
                PortBox?.Text ?? "",
                kind);
        }

        private void ShowValidation(AddressNormaliser.Result result)
        {
            // Shows one message with Error over Warning over Note; a result with both a warning
            // and a note shows only the warning, and only errors get the danger brush.
            var message = result.Error ?? result.Warning ?? result.Note;

            if (message == null)
            {
                ValidationText.Visibility = Visibility.Collapsed;
                return;
            }

            ValidationText.Text = message;
            ValidationText.Foreground = result.Error != null
                ? (System.Windows.Media.Brush)FindResource("DangerTextBrush")
                : (System.Windows.Media.Brush)FindResource("FgDimBrush");
            ValidationText.Visibility = Visibility.Visible;
        }

        private StreamKind SelectedKind()
        {
            // Reads the kind from the selected item's Tag parsed as an enum name, while
            // BuildChannelFromFields maps by index, so tags and item order must agree; no item,
            // tag or parse falls back to UdpMulticast.
            if (KindCombo?.SelectedItem is System.Windows.Controls.ComboBoxItem item &&
                item.Tag is string tag &&
                Enum.TryParse<StreamKind>(tag, out var kind))
            {
                return kind;
            }
            return StreamKind.UdpMulticast;
        }

        private Channel BuildChannelFromFields()
        {
            // Non-numeric text leaves number at 0 without any error.
            int.TryParse(NumberBox.Text, out int number);

            // A blank name becomes "Channel" here for the preview only; Ok_Click rejects blank
            // names before building.
            return new Channel
            {
                Number = number,
                Name = string.IsNullOrWhiteSpace(NameBox.Text) ? "Channel" : NameBox.Text.Trim(),
                Kind = KindCombo.SelectedIndex switch
                {
                    0 => StreamKind.UdpMulticast,
                    1 => StreamKind.UdpUnicast,
                    2 => StreamKind.Rtp,
                    3 => StreamKind.Hls,
                    4 => StreamKind.CustomUrl,
                    _ => StreamKind.UdpMulticast,
                },
                Address = AddressBox.Text.Trim(),
                Port = PortBox.Text.Trim(),
                CustomUrl = CustomUrlBox.Text.Trim(),
                // Preserve the existing icon path here; if the user picked a new icon,
                // Ok_Click will overwrite this with the new path before returning.
                IconPath = _channel.IconPath,
                IsAudioOnly = AudioOnlyCheck.IsChecked == true,
            };
        }

        // ================== ICON ==================

        private void LoadIconPreview(string? path)
        {
            // An empty path leaves whatever preview is already shown.
            if (string.IsNullOrWhiteSpace(path)) return;

            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not kept open
                // afterwards.
                bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                // Text starting with "http" (including https) is used as a web URI; otherwise an
                // existing path is used as is, and anything else is resolved against the current
                // directory, failing into the catch if it does not load.
                bmp.UriSource = path.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                    ? new Uri(path, UriKind.Absolute)
                    : new Uri(System.IO.File.Exists(path) ? path : System.IO.Path.GetFullPath(path), UriKind.Absolute);
                bmp.EndInit();
                IconPreview.Source = bmp;
            }
            catch
            {
                // Icon can't be loaded - leave the preview empty
            }
        }

        private void BrowseIconButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif",
            };

            if (dialog.ShowDialog() == true)
            {
                // Only remembers the pick; nothing is copied until OK, so Cancel leaves no file in
                // the icons folder.
                _pendingIconSourcePath = dialog.FileName;
                LoadIconPreview(dialog.FileName);
            }
        }

        private void ClearIconButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Drops both the pending pick and the fallback path, so OK saves the channel with no
            // icon.
            _pendingIconSourcePath = null;
            // This clears the window's own copy of the channel, so a Cancel leaves the caller's
            // icon in place.
            _channel.IconPath = null;
            IconPreview.Source = null;
        }

        // ================== OK / CANCEL ==================

        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checked before the address so a blank name gets its own message.
            if (string.IsNullOrWhiteSpace(NameBox.Text))
            {
                MessageBox.Show(this, "Please enter a channel name.", "Missing name",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Final validation before accepting the channel.
            var check = CheckFields();
            if (!check.IsValid)
            {
                ShowValidation(check);
                MessageBox.Show(this, check.Error, "Check the address",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = BuildChannelFromFields();

            // If a new icon file was picked, copy it now into the shared icons folder.
            if (_pendingIconSourcePath != null)
            {
                try
                {
                    var iconsFolder = ChannelStore.GetIconsFolder(_channelsFilePath);

                    // Name it after the channel + GUID to avoid collisions
                    var ext = System.IO.Path.GetExtension(_pendingIconSourcePath);
                    // Keeps letters and digits only, e.g. "News 24" becomes "News24" and gives
                    // "News24_" plus 32 hex digits plus ".png"; an empty result uses "icon".
                    var safeName = new string(result.Name.Where(c => char.IsLetterOrDigit(c)).ToArray());
                    var fileName = $"{(string.IsNullOrEmpty(safeName) ? "icon" : safeName)}_{Guid.NewGuid():N}{ext}";
                    var destPath = System.IO.Path.Combine(iconsFolder, fileName);

                    // The GUID makes a name clash unlikely; overwrite only matters if one happens.
                    System.IO.File.Copy(_pendingIconSourcePath, destPath, overwrite: true);
                    result.IconPath = destPath;
                }
                catch (Exception ex)
                {
                    // A failed copy is reported but the dialog still accepts the channel, keeping
                    // the previous icon.
                    MessageBox.Show(this, "Could not copy icon file:\n" + ex.Message,
                        "Icon error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Fall back to the original icon path (if any)
                    result.IconPath = _channel.IconPath;
                }
            }
            else
            {
                // With no new pick the clone's path is kept, which is null if Clear was pressed.
                result.IconPath = _channel.IconPath;
            }

            ResultChannel = result;
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ResultChannel stays the empty default, and ShowDialog returns false.
            DialogResult = false;
        }
    }
}
