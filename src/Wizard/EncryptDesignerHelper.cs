/*
 * Wizard page base for the encryption steps; its first focused control is always the wizard's Next
 * button.
 */
using System.Windows.Forms;

namespace CryptoClient.Wizard
{
	public class EncryptDesignerHelper : SPS.UI.WinForms.Wizard.WizardPageBase<WizardContext<FileData_Encrypt>>
	{
		public override Control InitialControl
		{
			get { return this.Context.Wizard.NextButton; }
		}
	}
}
