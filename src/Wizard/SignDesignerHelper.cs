using System.Windows.Forms;

namespace CryptoClient.Wizard
{
	/// <summary>
	/// Base page for the signing wizard pages; each starts with focus on Next.
	/// </summary>
	public class SignDesignerHelper : SPS.UI.WinForms.Wizard.WizardPageBase<WizardContext<FileData_Sign>>
	{
		public override Control InitialControl
		{
			get { return this.Context.Wizard.NextButton; }
		}
	}
}
