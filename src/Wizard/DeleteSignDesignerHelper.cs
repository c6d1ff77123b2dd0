using System.Windows.Forms;

namespace CryptoClient.Wizard
{
	/// <summary>
	/// Base page for the delete-signatures wizard pages; each starts with focus on Next.
	/// </summary>
	public class DeleteSignDesignerHelper : SPS.UI.WinForms.Wizard.WizardPageBase<WizardContext<FileData_DeleteSign>>
	{
		public override Control InitialControl
		{
			get { return this.Context.Wizard.NextButton; }
		}
	}
}
