using System.Windows.Forms;

namespace CryptoClient.Wizard
{
	/// <summary>
	/// Base page for the add-signature wizard pages; each starts with focus on Next.
	/// </summary>
	public class AddSignDesignerHelper : SPS.UI.WinForms.Wizard.WizardPageBase<WizardContext<FileData_AddSign>>
	{
		public override Control InitialControl
		{
			get { return this.Context.Wizard.NextButton; }
		}
	}
}
