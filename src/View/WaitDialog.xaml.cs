using System.Windows;

namespace LormeLix.View
{
    /// <summary>
    /// Shown while the display's host decides on a control or cast request. DialogManager closes
    /// it when the answer comes; Cancel returns true so the caller sends the cancel message.
    /// </summary>
    public partial class WaitDialog : Window
    {
        public enum Type
        {
            Control,
            Cast,
        }

        public WaitDialog(Type type, string name)
        {
            InitializeComponent();

            TextBlockName.Text = name;
            bool control = type == Type.Control;
            Title = control ? Properties.Resources.Dialog_Wait_Control_Title : Properties.Resources.Dialog_Wait_Cast_Title;
            TextBlockControl.Visibility = control ? Visibility.Visible : Visibility.Collapsed;
            StackPanelCast.Visibility = control ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
