/*
 * Shows the contents of a sample channel list that ships next to the executable, and lets the user
 * save a copy of it elsewhere. The constructor reads the file once into the text box. If that read
 * fails for any reason, the box shows a notice instead and the save button is disabled. Saving
 * copies the file on disk, not the displayed text.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace RelayPlayer.Dialogs
{
    public partial class ChannelListFormatDialog : Window
    {
        /// <summary>
        /// Resolved against the application's base directory rather than the working directory, so
        /// the path does not depend on where the app was launched from.
        /// </summary>
        private readonly string _samplePath = Path.Combine(AppContext.BaseDirectory, "channels.sample.json");

        public ChannelListFormatDialog()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because it writes to SampleText and
            // SaveSampleButton, which exist only once the XAML has loaded.
            LoadSample();
        }

        private void LoadSample()
        {
            try
            {
                SampleText.Text = File.ReadAllText(_samplePath);
            }
            catch (Exception)
            {
                SampleText.Text = "The sample file couldn't be found alongside the app.";
                SaveSampleButton.IsEnabled = false;
            }
        }

        private void SaveSample_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog
            {
                Title = "Save sample channel list",
                Filter = "Channel list (*.json)|*.json",
                FileName = "channels.sample.json",
                AddExtension = true
            };
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog (false or
            // null) leaves without copying.
            if (dialog.ShowDialog(this) != true) return;

            try
            {
                // overwrite: true replaces an existing file at the chosen path instead of
                // throwing.
                File.Copy(_samplePath, dialog.FileName, overwrite: true);
            }
            catch (Exception)
            {
                MessageBox.Show(this, "That location couldn't be written to.", "Save sample channel list",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the state check before calling
            // it.
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();
        }
    }
}
