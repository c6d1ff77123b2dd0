// Stand-in for the outside wizard framework: its Yes/No question box SPS.Utility.WinForms.MessageBox.
using System.Windows.Forms;

namespace SPS.Utility.WinForms
{
    public static class MessageBox
    {
        /// <summary>
        /// Asks a Yes/No question; true when the answer is Yes. With defaultNo the No button is the
        /// default one. The caption is the title of the owner's form.
        /// </summary>
        public static bool YesNo(IWin32Window owner, string text, bool defaultNo)
        {
            Control control = owner as Control;
            Form form = control == null ? null : control.FindForm();
            string caption = form == null ? Application.ProductName : form.Text;
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                defaultNo ? MessageBoxDefaultButton.Button2 : MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }
    }
}
