// Stand-in for DevExpress XtraEditors, which no registry here serves: the message box, handed on to
// Windows Forms.
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
