/*
 * Shows a modal message window whose controls are set up by the chosen constructor: a single OK
 * button, one of the left or right buttons, a read-only text box with OK, or both side buttons
 * with an optional text box. The OK and left buttons set DialogResult to true and the right button
 * sets it to false, which closes a window opened with ShowDialog. While the text box is shown, the
 * left button is enabled only when the box holds text.
 */
using System.Windows;
using System.Windows.Controls;

namespace LormeLix.View
{
    /// <summary>
    /// Dialog.xaml 的互動邏輯
    /// </summary>
    public partial class Dialog : Window
    {
        public Dialog(string title, string message, string buttonContent = "OK")
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;

            OkButton.Visibility = Visibility.Visible;
            // Only the default "OK" is swapped for the localized resource; any other text, such as
            // "Retry", is shown exactly as passed.
            OkButton.Content = buttonContent == "OK" ? Properties.Resources.Dialog_OK : buttonContent;
        }

        public Dialog(string title, string message, bool left, string ButtonContent)
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = Visibility.Collapsed;
            // Only one side button is shown, so the same content is given to both and whichever is
            // visible carries it.
            LeftButton.Visibility = left ? Visibility.Visible : Visibility.Collapsed;
            RightButton.Visibility = left ? Visibility.Collapsed : Visibility.Visible;

            LeftButton.Content = ButtonContent;
            RightButton.Content = ButtonContent;
        }
        public Dialog(bool hasTextBlock, string title, string message, string editMessage, string buttonContent="OK")
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;

            // Passing false hides the message, leaving only the text box content and the OK
            // button.
            TextBlock.Visibility = hasTextBlock ? Visibility.Visible : Visibility.Collapsed;
            TextBox.Text = editMessage;
            // A borderless read-only text box looks like plain text, but its text can still be
            // selected.
            TextBox.BorderThickness = new Thickness(0);
            TextBox.IsReadOnly = true;

            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;

            OkButton.Visibility = Visibility.Visible;
            OkButton.Content = buttonContent == "OK" ? Properties.Resources.Dialog_OK : buttonContent;
        }
        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, bool hasTextBox = false)
        {
            InitializeComponent();

            Title = title;
            TextBlock.Text = message;

            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;

            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// An empty text box disables the left button, so a true DialogResult from that button
        /// always comes with some entered text.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBox.Text != "")
            {
                LeftButton.IsEnabled = true;
            }
            else 
            {
                LeftButton.IsEnabled = false;
            }
        }
    }
}
