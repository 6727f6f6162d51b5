/*
 * Collects a four-digit code in the text boxes of StackPanelPassword and sends it through the main
 * window's ServiceManager once the last box is filled. Key presses anywhere in the window fill the
 * first empty box, or clear the box before it on Backspace. Typed text whose first character is
 * not a digit is blocked. Cancel disconnects the ServiceManager and closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LormeLix.View
{
    /// <summary>
    /// PasswordDialog.xaml 的互動邏輯
    /// </summary>
    public partial class PasswordDialog : Window
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }

        public static string TagRed = "Red";

        private void TextBoxPassword_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops input whose first character is not a digit.
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[0-9]");
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            var control = (Application.Current.MainWindow as MainWindow).DataContext as ServiceManager;
            control.Disconnect();

            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Every child is treated as a TextBox, and the loop stops at the first empty one so a
            // key changes at most one box. For example, with "1","2","","", pressing 5 fills the
            // third box, and Backspace instead clears the second.
            foreach (TextBox tb in StackPanelPassword.Children)
            {
                if (tb.Text == string.Empty)
                {
                    if (e.Key >= Key.D0 && e.Key <= Key.D9)
                    {
                        tb.Text = (e.Key - Key.D0).ToString();
                    }
                    else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                    {
                        tb.Text = (e.Key - Key.NumPad0).ToString();
                    }
                    else if (e.Key == Key.Back && StackPanelPassword.Children.IndexOf(tb) > 0)
                    {
                        int index = StackPanelPassword.Children.IndexOf(tb) - 1;
                        (StackPanelPassword.Children[index] as TextBox).Text = string.Empty;
                    }

                    break;
                }
            }

            // Once a new code has started, the wrong-code message is hidden and each box's Tag is
            // cleared.
            if (Tb1.Text != string.Empty)
            {
                TextBlockWrong.Visibility = Visibility.Hidden;

                foreach (TextBox tb in StackPanelPassword.Children)
                {
                    tb.Tag = null;
                }
            }

            // The code is sent only after the fourth box is filled; for example "1","2","3","4"
            // sends "1234".
            if (Tb4.Text != string.Empty)
            {
                TextBlockWrong.Visibility = Visibility.Hidden;
                

                var password = Tb1.Text + Tb2.Text + Tb3.Text + Tb4.Text;
                var factory = new JsonFactory();
                var json = factory.GetConnectPasswordJson(password);

                var control = (Application.Current.MainWindow as MainWindow).DataContext as ServiceManager;
                control.SendCommand(json);
            }
        }
    }
}
