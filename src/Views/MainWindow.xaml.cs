/*
 * Shows the channel library in a combo box of lists, with the selected list's channels in a view
 * below it. The library is loaded once in the constructor and shared by every handler. Each add,
 * edit, delete or import changes `_library` in memory and then saves the whole library. The Global
 * TV list is read from the catalog cache and added only to the combo's items, so it never enters
 * `_library.Lists` and is never saved. Settings are loaded when the window is created and saved
 * only after the Global TV dialog reports a change.
 */
using Microsoft.Win32;
using RelayPlayer.Dialogs;
using RelayPlayer.Models;
using RelayPlayer.Services;
using System.Linq;
using System.Windows;

namespace RelayPlayer.Views
{
    public partial class MainWindow : Window
    {
        private readonly ChannelLibrary _library;
        /// <summary>
        /// A missing or unreadable settings file gives the defaults. The same object is handed to
        /// the Global TV dialog.
        /// </summary>
        private readonly AppSettings _settings = AppSettings.Load();

        public MainWindow()
        {
            InitializeComponent();

            _library = ChannelLibraryStore.Load();
            // A library migrated from v1.0 has no favourites list.
            _library.EnsureFavourites();
            // Passing the first list selects it explicitly, because a null argument would make
            // ShowLists prefer Global TV when its cache exists.
            ShowLists(_library.Lists[0]);
        }

        private ChannelList? SelectedList => ListCombo.SelectedItem as ChannelList;

        // Add, edit and delete act only on the library's own lists, not on a read-only one.
        private ChannelList? EditableList => SelectedList is { IsReadOnly: false } list ? list : null;

        /// <summary>
        /// The library's lists, then the Global TV list when its cache exists. That list is only
        /// shown, never saved into the library. With no list given, Global TV is selected if present.
        /// </summary>
        private void ShowLists(ChannelList? select)
        {
            var globalTv = GlobalTvCatalog.LoadList();
            // ToList copies the lists, so adding Global TV to the combo's items leaves
            // `_library.Lists` unchanged.
            var lists = _library.Lists.ToList();
            if (globalTv != null) lists.Add(globalTv);

            ListCombo.ItemsSource = lists;
            // Precedence is the given list, then Global TV, then the first library list. The last
            // fallback needs the library to hold at least one list.
            ListCombo.SelectedItem = select ?? globalTv ?? lists[0];
        }

        private void ListCombo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // With nothing selected this is null, which empties the view.
            ChannelView.ItemsSource = SelectedList?.Channels;
        }

        private void AddChannel_Click(object sender, RoutedEventArgs e)
        {
            if (EditableList is not { } list) return;

            // The new number is one above the highest in the list, and gaps are not filled. For
            // example, numbers 1, 4 and 2 give 5. For an empty list, DefaultIfEmpty supplies 0, so
            // the first channel is 1.
            var channel = new Channel { Number = list.Channels.Select(c => c.Number).DefaultIfEmpty(0).Max() + 1 };
            var editor = new ChannelEditWindow(channel, AppPaths.LibraryPath) { Owner = this };
            if (editor.ShowDialog() != true) return;

            // The editor's ResultChannel is what gets stored, not the `channel` object passed in.
            list.Channels.Add(editor.ResultChannel);
            ChannelLibraryStore.Save(_library);
        }

        private void EditChannel_Click(object sender, RoutedEventArgs e)
        {
            if (EditableList is not { } list || ChannelView.SelectedItem is not Channel selected) return;

            var editor = new ChannelEditWindow(selected, AppPaths.LibraryPath) { Owner = this };
            if (editor.ShowDialog() != true) return;

            // Replacing the item at the selected item's index keeps the channel's place in the
            // list.
            list.Channels[list.Channels.IndexOf(selected)] = editor.ResultChannel;
            ChannelLibraryStore.Save(_library);
        }

        private void DeleteChannel_Click(object sender, RoutedEventArgs e)
        {
            if (EditableList is not { } list || ChannelView.SelectedItem is not Channel selected) return;

            if (!ConfirmDialog.Ask(this, "Delete channel", $"Delete \"{selected.Name}\" from {list.Name}?")) return;

            list.Channels.Remove(selected);
            ChannelLibraryStore.Save(_library);
        }

        private void ImportList_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Import channel list", Filter = "Channel list (*.json)|*.json" };
            if (dialog.ShowDialog(this) != true) return;

            // Null means the file couldn't be read as a list, for example when it is broken JSON
            // or missing.
            var list = ChannelLibraryStore.ImportList(dialog.FileName);
            if (list is null)
            {
                MessageBox.Show(this, "That file couldn't be read as a channel list.", "Import channel list",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            _library.Lists.Add(list);
            ChannelLibraryStore.Save(_library);
            // Rebuilds the combo so it includes the new list, and selects that list.
            ShowLists(list);
        }

        private void ExportList_Click(object sender, RoutedEventArgs e)
        {
            // Export accepts any selected list, including the read-only Global TV one, unlike add,
            // edit and delete.
            if (SelectedList is not { } list) return;

            var dialog = new SaveFileDialog
            {
                Title = "Export channel list",
                Filter = "Channel list (*.json)|*.json",
                AddExtension = true
            };
            if (dialog.ShowDialog(this) != true) return;

            // False when the chosen path can't be written, for example a path under an existing
            // file.
            if (!ChannelLibraryStore.ExportList(list, dialog.FileName))
            {
                MessageBox.Show(this, "That location couldn't be written to.", "Export channel list",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ListFormat_Click(object sender, RoutedEventArgs e)
        {
            new ChannelListFormatDialog { Owner = this }.ShowDialog();
        }

        private void GlobalTv_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new GlobalTvDialog(_settings) { Owner = this };
            dialog.ShowDialog();
            // When the dialog reports no change, settings are not saved and the lists are not
            // rebuilt.
            if (!dialog.CatalogChanged) return;

            _settings.Save();
            // Reloads the Global TV list, which is gone after Remove.
            ShowLists(null);
        }
    }
}
