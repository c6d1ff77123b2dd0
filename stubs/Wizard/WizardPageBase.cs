// Stand-in for the outside wizard framework SPS.UI.WinForms.Wizard: base class of the wizard pages.
using System.Windows.Forms;

namespace SPS.UI.WinForms.Wizard
{
    /// <summary>
    /// A wizard page. The engine creates it from the config, sets Context, calls Activate on each
    /// showing and asks it before moving on, going back or closing.
    /// </summary>
    public class WizardPageBase<TContext> : UserControl
    {
        /// <summary>The wizard's context, set by the engine when the page is created.</summary>
        public TContext Context { get; set; }

        /// <summary>The <c>&lt;Page&gt;</c> entry of the config this page was created from.</summary>
        internal PageInfo PageInfo;

        /// <summary>The control focused after Activate; null focuses Next, or Finish while Next is disabled.</summary>
        public virtual Control InitialControl { get { return null; } }

        /// <summary>Called each time the page is shown, after the default button states are set.</summary>
        public virtual void Activate() { }

        public virtual bool CanGoNextPage() { return true; }

        public virtual bool CanGoPreviousPage() { return true; }

        /// <summary>Whether the wizard may be closed while this page is shown.</summary>
        public virtual bool CanClose { get { return true; } }

        /// <summary>True when the page is to be skipped, going either way.</summary>
        public virtual bool SkeepMe() { return false; }
    }

    /// <summary>Texts of the wizard framework.</summary>
    public static class UIStrings
    {
        public static string QCloseWizard { get { return "Прервать работу и закрыть мастер?"; } }
    }
}
