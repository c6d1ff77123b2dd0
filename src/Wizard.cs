/*
 * A wizard window over file tasks of type T. The constructor sets the taskbar and icon options,
 * puts the logo picture into panel_Logo, requires a non-empty XML configuration, links the engine
 * context back to this form and loads that configuration. Closing is allowed only from the last
 * page or when the active page allows it. A permitted close saves the settings. When
 * ApplicationKey is set, it also starts this same executable again with the key and the output
 * files of the successful tasks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Reflection;
using SPS.UI.WinForms.Wizard.Common;
using static SPS.Crypto.CMS;
using System.Security.Cryptography.X509Certificates;

namespace CryptoClient
{
  public class Wizard<T> : SPS.UI.WinForms.Wizard.WizardBase<WizardContext<T>> where T : FileData
  {
		#region Variables

    private string m_WizardConfig;
    private bool m_ShowInTaskbar;
    private Icon m_Icon;
    public string ApplicationKey = String.Empty;

    private PictureBox pictureBox_Logo = new PictureBox();

		#endregion

		#region Constructors

    /// <summary>
    /// Initialize runs first, so the form is fully set up before the chain-policy call; in the
    /// shown code that routine returns 0, the success code.
    /// </summary>
    public Wizard(string WizardConfig, WizardContext<T> context, int initialPageNumber, bool ShowInTaskbar, Icon Icon) : base(context, initialPageNumber)
		{
      this.m_ShowInTaskbar = ShowInTaskbar;
      this.m_Icon = Icon;
      this.Initialize(WizardConfig);
      SystemRoutines.ThrowIfFailed(CryptoRoutines.InstallCertDllVerifyCertificateChainPolicy());
    }

		#endregion

		#region Private Methods

    private void Initialize(string WizardConfig)
    {
      this.ShowInTaskbar = m_ShowInTaskbar;
      this.ShowIcon = true;
      this.Icon = this.m_Icon == null ? Properties.Resources.fj_logo : this.m_Icon;

      this.MinimumSize = new Size(795, 450);

      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).BeginInit();
      this.pictureBox_Logo.Image = Properties.Resources.logo_sc;
      this.pictureBox_Logo.Location = new System.Drawing.Point(3, 3);
      this.pictureBox_Logo.Name = "pictureBox_Logo";
      // The picture is 6 pixels smaller than the panel in each direction, leaving a 3-pixel margin
      // to match Location (3, 3); a 200×100 panel gives a 194×94 picture.
      this.pictureBox_Logo.Size = new System.Drawing.Size(panel_Logo.Width-6, panel_Logo.Height-6);
      this.pictureBox_Logo.SizeMode = PictureBoxSizeMode.Zoom;
      this.pictureBox_Logo.TabIndex = 0;
      this.pictureBox_Logo.TabStop = false;
      ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).EndInit();
      this.panel_Logo.Controls.Add(this.pictureBox_Logo);
      this.panel_Logo.PerformLayout();

      if (String.IsNullOrEmpty(WizardConfig))
        throw new ArgumentNullException(Properties.Resources.WizardConfigIsNull);

      this.m_WizardConfig = WizardConfig;
      // Set before LoadEngineConfig runs. Pages reach this form through Context.Wizard, as
      // Verify_Results does to switch its buttons.
      base.Engine.Context.Wizard = this;
      this.LoadEngineConfig();
    }

		#endregion

		#region Public Methods

    public override void LoadEngineConfig()
    {
      System.Xml.XmlDocument xmlDoc = new XmlDocument();
      // With no resolver, external DTDs and entities referenced by the configuration are not
      // fetched.
      xmlDoc.XmlResolver = null;

      xmlDoc.LoadXml(this.m_WizardConfig);
      base.Engine.LoadConfig(xmlDoc);
      base.SetupStepIndicator();

      this.Text = base.Engine.WizardTitle.Replace(Properties.Resources.ProgramNameAlias, Settings.Load().ProgramName);
    }

    #endregion

		#region Overridden Methods

    protected override void OnFinishButtonClick()
		{
			this.Close();
		}

    protected override void WizardBase_FormClosing(object sender, FormClosingEventArgs e)
    {
      // The last page closes freely. On any other page the active page's CanClose decides, and a
      // refused close is cancelled without saving settings.
      if (base.Engine.ActivePageInfo == base.Engine.PageInfos[base.Engine.PageInfos.Count - 1] || base.Engine.ActivePage.CanClose)
        this.PostClosing();
      else
        e.Cancel = true;
    }

    #endregion

    public void GotoNextPage()
    {
      this.OnNextButtonClick();
    }

    private void PostClosing()
    {
      Settings.Save();

      if (!String.IsNullOrEmpty(this.ApplicationKey))
      {
        string outputFileList = "";
        FileData fData;
        foreach (T t in Engine.Context.Tasks)
        {
          fData = t;
          // Only OK tasks are passed, each path quoted with a leading space; key /k with outputs
          // a.txt and b.txt gives the arguments /k "a.txt" "b.txt".
          if (fData.Result.State == ProceedState.OK)
            outputFileList += String.Format(" \"{0}\"", fData.OutputFile);
        }

        Process p = new Process();
        p.StartInfo.FileName = Assembly.GetExecutingAssembly().Location;
        p.StartInfo.Arguments = this.ApplicationKey + outputFileList;
        p.Start();
        p.Dispose();
      }
    }
  }
}
