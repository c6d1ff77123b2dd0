// Stand-in for the outside wizard framework SPS.UI.WinForms.Wizard: the list of steps at the left of
// the wizard window, the current step marked.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SPS.UI.WinForms.Wizard.Steps
{
    public class StepIndicator : Control
    {
        private readonly List<string> m_Steps = new List<string>();
        private int m_CurrentStep = -1;

        public StepIndicator()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public void SetSteps(IEnumerable<string> titles)
        {
            m_Steps.Clear();
            m_Steps.AddRange(titles);
            Invalidate();
        }

        /// <summary>Index of the marked step; -1 marks none.</summary>
        public int CurrentStep
        {
            get { return m_CurrentStep; }
            set { m_CurrentStep = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            const TextFormatFlags flags = TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top;
            int y = 8, width = ClientSize.Width - 30;
            using (Font bold = new Font(Font, FontStyle.Bold))
            {
                for (int i = 0; i < m_Steps.Count; i++)
                {
                    bool current = i == m_CurrentStep;
                    Font font = current ? bold : Font;
                    string text = string.Format("{0}. {1}", i + 1, m_Steps[i]);
                    Size size = TextRenderer.MeasureText(e.Graphics, text, font, new Size(width, 0), flags);
                    if (current)
                        TextRenderer.DrawText(e.Graphics, "►", font, new Point(8, y), SystemColors.Highlight);
                    TextRenderer.DrawText(e.Graphics, text, font, new Rectangle(24, y, width, size.Height),
                        current ? ForeColor : SystemColors.GrayText, flags);
                    y += size.Height + 8;
                }
            }
        }
    }
}
