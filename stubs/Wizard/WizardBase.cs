// Stand-in for the outside wizard framework SPS.UI.WinForms.Wizard: the wizard window (logo, step
// list, page header, page area, Back/Next/Finish/Cancel buttons).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SPS.UI.WinForms.Wizard.Steps;

namespace SPS.UI.WinForms.Wizard
{
    /// <summary>
    /// The wizard window. The constructor creates no page: the derived class sets up the context and
    /// calls LoadEngineConfig; the page initialPageNumber is shown when the window loads.
    /// </summary>
    public class WizardBase<TContext> : Form
    {
        protected Panel panel_Logo = new Panel();
        private readonly StepIndicator stepIndicator = new StepIndicator();
        private readonly Label label_Title = new Label();
        private readonly Label label_Description = new Label();
        private readonly Panel panel_Page = new Panel();
        private readonly Button button_Cancel = new Button();

        public Button PrevButton { get; private set; }
        public Button NextButton { get; private set; }
        public Button FinishButton { get; private set; }
        public WizardEngine<TContext> Engine { get; private set; }

        public WizardBase(TContext context, int initialPageNumber)
        {
            Engine = new WizardEngine<TContext>(this, context, initialPageNumber);
            PrevButton = new Button();
            NextButton = new Button();
            FinishButton = new Button();
            InitializeComponent();
            FormClosing += WizardBase_FormClosing;
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // The page area holds the program's pages at their designed size (700 x 410).
            Size = new Size(910, 570);
            StartPosition = FormStartPosition.CenterScreen;

            // Left: logo over the step list.
            Panel panel_Left = new Panel { Dock = DockStyle.Left, Width = 180, Padding = new Padding(0, 58, 0, 0), BackColor = SystemColors.Window };
            panel_Logo.Location = new Point(3, 3);
            panel_Logo.Size = new Size(174, 49);
            stepIndicator.Dock = DockStyle.Fill;
            panel_Left.Controls.Add(stepIndicator);
            panel_Left.Controls.Add(panel_Logo);

            // Right: header with the page's title and description over the page area.
            Panel panel_Header = new Panel { Dock = DockStyle.Top, Height = 58, Padding = new Padding(12, 8, 12, 4), BackColor = SystemColors.Window };
            label_Title.Dock = DockStyle.Top;
            label_Title.Height = 20;
            label_Title.Font = new Font(Font.FontFamily, 10f, FontStyle.Bold);
            label_Description.Dock = DockStyle.Fill;
            label_Description.Padding = new Padding(12, 2, 0, 0);
            panel_Header.Controls.Add(label_Description);
            panel_Header.Controls.Add(label_Title);
            panel_Page.Dock = DockStyle.Fill;
            panel_Page.Padding = new Padding(8);
            Panel panel_Right = new Panel { Dock = DockStyle.Fill };
            panel_Right.Controls.Add(panel_Page);
            panel_Right.Controls.Add(new Label { Dock = DockStyle.Top, Height = 2, BorderStyle = BorderStyle.Fixed3D });
            panel_Right.Controls.Add(panel_Header);

            // Bottom: the buttons, right-aligned.
            FlowLayoutPanel panel_Buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 9, 8, 0) };
            SetupButton(button_Cancel, "Отмена", new Padding(8, 0, 3, 0), delegate { Close(); });
            SetupButton(FinishButton, "Готово", new Padding(8, 0, 0, 0), delegate { OnFinishButtonClick(); });
            SetupButton(NextButton, "Далее >", new Padding(0), delegate { OnNextButtonClick(); });
            SetupButton(PrevButton, "< Назад", new Padding(0), delegate { OnPrevButtonClick(); });
            panel_Buttons.Controls.AddRange(new Control[] { button_Cancel, FinishButton, NextButton, PrevButton });
            Panel panel_Bottom = new Panel { Dock = DockStyle.Bottom, Height = 45 };
            panel_Bottom.Controls.Add(panel_Buttons);
            panel_Bottom.Controls.Add(new Label { Dock = DockStyle.Top, Height = 2, BorderStyle = BorderStyle.Fixed3D });
            CancelButton = button_Cancel;

            Controls.Add(panel_Right);
            Controls.Add(panel_Left);
            Controls.Add(panel_Bottom);
            ResumeLayout(false);
        }

        private static void SetupButton(Button button, string text, Padding margin, EventHandler click)
        {
            button.Text = text;
            button.Size = new Size(88, 25);
            button.Margin = margin;
            button.Click += click;
        }

        /// <summary>Loads the config; the derived wizard reads it from its own resources.</summary>
        public virtual void LoadEngineConfig() { }

        /// <summary>Lists the titles of the config's pages in the step list.</summary>
        protected void SetupStepIndicator()
        {
            stepIndicator.SetSteps(Engine.PageInfos.Select(info => info.Title));
            stepIndicator.CurrentStep = Engine.ActivePageIndex;
        }

        protected override void OnLoad(EventArgs e)
        {
            Engine.Start();
            base.OnLoad(e);
        }

        /// <summary>Moves on if the active page agrees; also works while NextButton is disabled.</summary>
        protected virtual void OnNextButtonClick()
        {
            Engine.MoveNext();
        }

        protected virtual void OnPrevButtonClick()
        {
            Engine.MovePrevious();
        }

        protected virtual void OnFinishButtonClick()
        {
            Close();
        }

        /// <summary>Closing goes ahead only if the active page allows it.</summary>
        protected virtual void WizardBase_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Engine.ActivePage != null && !Engine.ActivePage.CanClose)
                e.Cancel = true;
        }

        /// <summary>Puts the page in the page area and marks it in the header and the step list.</summary>
        internal void DisplayPage(Control page, PageInfo info, int index)
        {
            foreach (Control other in panel_Page.Controls)
                if (other != page)
                    other.Visible = false;
            if (page.Parent != panel_Page)
            {
                page.Dock = DockStyle.Fill;
                panel_Page.Controls.Add(page);
            }
            page.Visible = true;
            label_Title.Text = info.Title;
            label_Description.Text = info.Description;
            stepIndicator.CurrentStep = index;
        }

        internal void FocusControl(Control control)
        {
            if (Contains(control))
                ActiveControl = control;
            else
                control.Focus();
        }
    }
}
