// Replacement of the maker's message box library MessageInfoBox: a modal WinForms message box.
using System.Windows.Forms;

namespace MessageInfoBox
{
    public static class MessageInfoBox
    {
        public static DialogResult Show(string title, string message, MessageBoxButtons buttons)
        {
            return MessageBox.Show(message, title, buttons);
        }
    }
}
