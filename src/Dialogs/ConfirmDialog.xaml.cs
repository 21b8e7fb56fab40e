/*
 * Shows a caller-worded confirmation in a custom modal window; Ask builds it, optionally parents
 * it and reports whether the user confirmed.
 */
using System.Windows;
using System.Windows.Media;

namespace RelayPlayer.Dialogs
{
    // A confirmation sheet for destructive actions, replacing the stock MessageBox.
    public partial class ConfirmDialog : Window
    {
        public ConfirmDialog(string title, string body, string confirmLabel = "Delete",
            string cancelLabel = "Cancel", bool destructive = true)
        {
            InitializeComponent();
            TitleText.Text = title;
            BodyText.Text = body;
            ConfirmButton.Content = confirmLabel;
            CancelButton.Content = cancelLabel;

            if (destructive)
            {
                ConfirmButton.Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B));
            }

            // Focus goes to Cancel once the window loads, so a keystroke on the focused button
            // cancels rather than confirms.
            Loaded += (_, _) => CancelButton.Focus();
        }

        /// <summary>
        /// Setting DialogResult on a modal window closes it and makes ShowDialog return true;
        /// closing any other way yields a result that Ask treats as not confirmed.
        /// </summary>
        private void Confirm_Click(object sender, RoutedEventArgs e) => DialogResult = true;
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove();
        }

        // Returns true only when the user confirms.
        public static bool Ask(Window owner, string title, string body, string confirmLabel = "Delete",
            string cancelLabel = "Cancel")
        {
            // destructive is not passed through, so every dialog opened via Ask gets the default
            // true and the distinct confirm colour.
            var dialog = new ConfirmDialog(title, body, confirmLabel, cancelLabel);
            // A null owner is allowed; the dialog then shows without a parent window.
            if (owner != null) dialog.Owner = owner;
            return dialog.ShowDialog() == true;
        }
    }
}
