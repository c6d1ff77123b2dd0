/*
 * Verify wizard page whose initial control is the wizard's Next button.
 */
using SPS.UI.WinForms.Wizard;
using System.Windows.Forms;


namespace CryptoClient.Wizard
{
  public class VerifyDesignerHelper : WizardPageBase<WizardContext<FileData_Verify>>
  {
    public override Control InitialControl
    {
      get
      {
        return Context.Wizard.NextButton;
      }
    }
  }
}
