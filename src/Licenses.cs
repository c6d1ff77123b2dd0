/*
 * Dialog that hosts the licence grid and fills it on construction. Each time the grid reports a
 * change, it either hides the red error label and shrinks by the label's height, or shows the
 * label and returns to its designed height.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SPS.UI.License;

namespace CryptoClient
{
  public class Licenses : Form
  {
    int m_Height; 

    private IContainer components;
    private Label label_Error;
    private License license;
    private Button button_OK;

    public Licenses()
    {
      InitializeComponent();

      // Recorded before Fill, because Fill's event changes Height; this way both branches start
      // from the designed height.
      m_Height = Height; 

      license.Fill();

    }

 

    private void license_LicenseChangedEvent( object Sender, bool Valid )
    {
      bool Result = License.IsLicenseValid();

      if( Result )
      {
        Height = m_Height - label_Error.Height;
        license.Height = label_Error.Bottom - license.Top;
        label_Error.Visible = false;
      }
      else
      {
        Height = m_Height;
        license.Height = label_Error.Top - 5 - license.Top;
        label_Error.Visible = true;
      }
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
        components.Dispose();
      base.Dispose( disposing );
    }

    private void InitializeComponent()
    {
      label_Error = new Label();
      button_OK = new Button();
      license = new License();
      SuspendLayout();
      // 
      // label_Error
      // 
      label_Error.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      label_Error.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ( (byte)( 204 ) ) );
      label_Error.ForeColor = Color.Red;
      label_Error.Location = new Point( 5, 85 );
      label_Error.Name = "label_Error";
      label_Error.Size = new Size( 500, 40 );
      label_Error.TabIndex = 1;
      label_Error.Text = CryptoClient.Properties.Resources.Text_NoLicenseFound;
      label_Error.TextAlign = ContentAlignment.MiddleLeft;
      // 
      // button_OK
      // 
      button_OK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      button_OK.DialogResult = DialogResult.OK;
      button_OK.Location = new Point( 405, 140 );
      button_OK.Name = "button_OK";
      button_OK.Size = new Size( 100, 23 );
      button_OK.TabIndex = 2;
      button_OK.Text = CryptoClient.Properties.Resources.Text_OK;
      button_OK.UseVisualStyleBackColor = true;
      // 
      // license
      // 
      license.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      license.Location = new Point( 5, 5 );
      license.Name = "license";
      license.Size = new Size( 500, 75 );
      license.TabIndex = 0;
      license.LicenseChangedEvent += new License.LicenseChangedDelegate( license_LicenseChangedEvent );
      // 
      // Licenses
      // 
      AcceptButton = button_OK;
      AutoScaleDimensions = new SizeF( 6F, 13F );
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = button_OK;
      ClientSize = new Size( 509, 168 );
      Controls.Add( button_OK );
      Controls.Add( license );
      Controls.Add( label_Error );
      Icon = CryptoClient.Properties.Resources.fj_logo;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "Licenses";
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      StartPosition = FormStartPosition.CenterParent;
      Text = CryptoClient.Properties.Resources.Text_PresentedLicenses;
      ResumeLayout( false );
    }
  }
}
