// Stand-in for the outside wizard framework SPS.UI.WinForms.Wizard: the greeting page, showing the
// text of its <Page> element of the config.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SPS.UI.WinForms.Wizard.Common
{
    public class GreetingPage<TContext> : WizardPageBase<TContext>
    {
        private readonly Label label_Text = new Label();

        public GreetingPage()
        {
            label_Text.Dock = DockStyle.Fill;
            label_Text.Padding = new Padding(8);
            label_Text.Font = new Font(Font.FontFamily, 10f);
            Controls.Add(label_Text);
        }

        public override void Activate()
        {
            // The element's text, each line trimmed of the config's indentation.
            string[] lines = PageInfo == null ? new string[0] : PageInfo.Element.InnerText.Trim().Split('\n');
            for (int i = 0; i < lines.Length; i++)
                lines[i] = lines[i].Trim();
            label_Text.Text = String.Join(Environment.NewLine, lines);
        }
    }
}
