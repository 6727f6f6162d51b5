using System.Windows;

namespace LormeLix
{
    /// <summary>
    /// Keeps the one dialog on screen. Registering a dialog closes the one registered before if it
    /// is still open, so an answer from the display can close whichever dialog waits for it.
    /// </summary>
    public static class DialogManager
    {
        public enum Type
        {
            Wait,
            Others,
        }

        public static Window Dialog { get; private set; }

        public static void Register(Window dialog, Type type)
        {
            if (Dialog != null && Dialog.IsVisible)
            {
                Dialog.Close();
            }
            dialog.Tag = type;
            Dialog = dialog;
        }
    }
}
