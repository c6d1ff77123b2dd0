/*
 * A Windows Forms dialog that checks for a newer program version, downloads the package and starts
 * its installer. It opens in one of two modes. With an UpdateInfo already supplied, it shows the
 * result straight away. Without one, it shows the last check time and a Check button. Three panels
 * share one spot, and each step shows only one of them. GetUpdateInfoAsync leads to the info
 * callback, Update leads to GetUpdateStreamAsync, and the stream callback saves the file, launches
 * it and exits the application. Either request can end in the shared error callback. The
 * auto-update check box and radio buttons write the chosen interval back to Settings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using CryptoClient.Properties;
using CryptoClient.UpdateService;

namespace CryptoClient.Update
{
    public class UpdateDialog : Form
    {
        #region Private member attributes

        /// <summary>
        /// Runs both network requests. Its callbacks set the panels back to the right state.
        /// </summary>
        private readonly SoftwareUpdateService m_SoftwareUpdateService;
        /// <summary>
        /// True while a request is pending. FormClosing reads it and refuses to close, so the
        /// callbacks never update a closed form.
        /// </summary>
        private Boolean m_Invoking;
        /// <summary>
        /// Filled by the info callback and later passed to GetUpdateStreamAsync. Update can only be
        /// clicked after that callback has enabled it.
        /// </summary>
        private UpdateInfo m_UpdateInfo;
        /// <summary>
        /// True when the caller supplied an UpdateInfo, so the dialog skips the manual check step.
        /// </summary>
        private Boolean m_AutoUpdate;
        #endregion

        /// <summary>
        /// Set to true only after the installer process has been started, just before
        /// Application.Exit. Callers can use it to tell an update exit from a normal one.
        /// </summary>
        public Boolean Updating;

        #region Designer fields

        private System.ComponentModel.IContainer components;
        private Button button_Close;
        private GroupBox groupBox_Action;
        private Panel panel_Update;
        private Button button_Update;
        private Label label_NewVersionNumber;
        private Label label_CurrentVersionNumber;
        private Label label_NewVersion;
        private Label label_CurrentVersion;
        private Panel panel_Checking;
        private ProgressBar progressBar_Checking;
        private Label label_Checking;
        private Panel panel_LastCheck;
        private Button button_Check;
        private Label label_LastCheck;
        private CollapsableGroupBox collapsableGroupBox_Settings;
        private RadioButton radioButton_Month;
        private RadioButton radioButton_Week;
        private RadioButton radioButton_Day;
        private CheckBox checkBox_AutoUpdate;
        #endregion

        public UpdateDialog(UpdateInfo UpdateInfo)
        {
            m_SoftwareUpdateService = new SoftwareUpdateService();
            m_Invoking = false;
            m_AutoUpdate = (UpdateInfo != null);
            Updating = false;

            InitializeComponent();

            // Set control sizes
            groupBox_Action.Height = panel_LastCheck.Bottom + 5;
            // Stacks all three panels at the same position so that they overlay one another. The
            // designer puts panel_LastCheck at y=12 with height 95, so its Bottom is 107 and the
            // group box shrinks to 112.
            panel_Checking.Top = panel_Update.Top = panel_LastCheck.Top;

            if (m_AutoUpdate)
            {
                panel_LastCheck.Visible = false;
                panel_Checking.Visible = false;
                panel_Update.Visible = true;
            }
            else
            {
                panel_LastCheck.Visible = true;
                panel_Checking.Visible = false;
                panel_Update.Visible = false;
            }

            // The settings box starts collapsed, just below the action group: 112 + 5 = 117. Its
            // SizeChanged handler then fits the form to it.
            collapsableGroupBox_Settings.Top = groupBox_Action.Bottom + 5;
            collapsableGroupBox_Settings.Collapsed = true;
            collapsableGroupBox_Settings.SizeChanged += collapsableGroupBox_Settings_SizeChanged;

            // Auto-update settings
            switch (Settings.Load().AutoUpdate)
            {
                // Maps the saved mode onto the check box and radio buttons. When the mode is Off,
                // the interval choices are greyed out. Any mode not handled here stops
                // construction with an exception.
                case Settings.AutoUpdateMode.Off:
                    checkBox_AutoUpdate.Checked = false;
                    radioButton_Day.Enabled = false;
                    radioButton_Week.Enabled = false;
                    radioButton_Month.Enabled = false;
                    break;
                case Settings.AutoUpdateMode.EveryDay:
                    checkBox_AutoUpdate.Checked = true;
                    radioButton_Day.Checked = true;
                    break;
                case Settings.AutoUpdateMode.EveryWeek:
                    checkBox_AutoUpdate.Checked = true;
                    radioButton_Week.Checked = true;
                    break;
                case Settings.AutoUpdateMode.EveryMonth:
                    checkBox_AutoUpdate.Checked = true;
                    radioButton_Month.Checked = true;
                    break;
                default:
                    throw new NotSupportedException("Not supported Settings.AutoUpdateMode");
            }

            AutoUpdate_Changed(checkBox_AutoUpdate, new EventArgs());

            // Feeds the supplied info through the same path as a finished check, so version labels
            // and panels are set the same way.
            if (m_AutoUpdate)
                SoftwareUpdateService_GetUpdateInfoCallback(UpdateInfo);

            // Uses a 24-hour, day-first format, for example 05.03.2024 14:07:09.
            label_LastCheck.Text = Resources.Text_LastCheck + Settings.Load().LastUpdateCheck.ToString("dd.MM.yyyy HH:mm:ss");
            label_CurrentVersionNumber.Text = SoftwareUpdateService.ApplicationVersion.ToString();
        }

        private void collapsableGroupBox_Settings_SizeChanged(object sender, EventArgs e)
        {
            // Fits the form height to the settings box: its bottom, plus 10, plus the Close button
            // height (25), plus 10. If the expanded box spans 117 to 232, the client height
            // becomes 277.
            ClientSize = new Size(ClientSize.Width, collapsableGroupBox_Settings.Bottom + 10 + button_Close.Height + 10);
        }

        /// <summary>
        /// Wired to the Click event of the check box and all three radio buttons. It reads the
        /// current control state and saves the matching AutoUpdateMode.
        /// </summary>
        private void AutoUpdate_Changed(object sender, EventArgs e)
        {
            if (!Created)
                return;

            if (checkBox_AutoUpdate.Checked)
            {
                radioButton_Day.Enabled = true;
                radioButton_Week.Enabled = true;
                radioButton_Month.Enabled = true;

                if (radioButton_Week.Checked)
                {
                    Settings.Load().AutoUpdate = Settings.AutoUpdateMode.EveryWeek;
                }
                else
                {
                    if (radioButton_Month.Checked)
                    {
                        Settings.Load().AutoUpdate = Settings.AutoUpdateMode.EveryMonth;
                    }
                    else
                    {
                        // If neither Week nor Month is checked, Day is forced on, so a saved mode
                        // always has a visible radio button.
                        radioButton_Day.Checked = true;
                        Settings.Load().AutoUpdate = Settings.AutoUpdateMode.EveryDay;
                    }
                }
            }
            else
            {
                radioButton_Day.Enabled = false;
                radioButton_Week.Enabled = false;
                radioButton_Month.Enabled = false;

                Settings.Load().AutoUpdate = Settings.AutoUpdateMode.Off;
            }
        }

        private void button_Check_Click(object sender, EventArgs e)
        {
            m_Invoking = true;
            panel_LastCheck.Visible = false;
            panel_Checking.Visible = true;
            panel_Update.Visible = false;

            // Resets the font to regular, because a previous "no updates" result made the label
            // bold.
            label_Checking.Font = new Font(label_Checking.Font, FontStyle.Regular);
            label_Checking.Text = Resources.Text_SearchingForUpdates;
            // Settings stay locked while a request is in flight. Each callback unlocks them again.
            collapsableGroupBox_Settings.Enabled = false;

            MouseRoutines.HourGlass.Enabled = true;
            m_SoftwareUpdateService.GetUpdateInfoAsync(SoftwareUpdateService_GetUpdateInfoCallback, SoftwareUpdateService_ErrorCallback);
        }

        private void UpdateDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_Invoking)
            {
                e.Cancel = true;
                MessageBox.Show(String.Format(Resources.Text_WaitForOperationEnd), Resources.MessageBox_Caption_Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void SoftwareUpdateService_GetUpdateInfoCallback(UpdateInfo UpdateInfo)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [UpdateInfo] = {2}",
                    MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod(),
                    SoftwareUpdateService.GetSystemVersion(UpdateInfo.Version)));
            // Clearing this first lets the dialog close again once a result has arrived.
            m_Invoking = false;
            m_UpdateInfo = UpdateInfo;
            MouseRoutines.HourGlass.Enabled = false;

            if (SoftwareUpdateService.ApplicationVersion >= SoftwareUpdateService.GetSystemVersion(UpdateInfo.Version))
            {
                panel_LastCheck.Visible = false;
                panel_Checking.Visible = true;
                panel_Update.Visible = false;

                label_Checking.Font = new Font(label_Checking.Font, FontStyle.Bold);
                label_Checking.Text = Resources.Text_NoUpdates;
                progressBar_Checking.Visible = false;
            }
            else
            {
                panel_LastCheck.Visible = false;
                panel_Checking.Visible = false;
                panel_Update.Visible = true;

                label_NewVersionNumber.Text = SoftwareUpdateService.GetSystemVersion(UpdateInfo.Version).ToString();
                button_Update.Enabled = true;
            }

            // The check time is stored even when no update was found.
            Settings.Load().LastUpdateCheck = DateTime.Now;
            label_LastCheck.Text = Resources.Text_LastCheck + Settings.Load().LastUpdateCheck.ToString("dd.MM.yyyy HH:mm:ss");
            collapsableGroupBox_Settings.Enabled = true;
        }

        /// <summary>
        /// Shared by both the info request and the download request. It always returns to the
        /// last-check panel and shows the exception message.
        /// </summary>
        private void SoftwareUpdateService_ErrorCallback(Exception Ex)
        {
            m_Invoking = false;
            MouseRoutines.HourGlass.Enabled = false;
            panel_LastCheck.Visible = true;
            panel_Checking.Visible = false;
            panel_Update.Visible = false;
            collapsableGroupBox_Settings.Enabled = true;
            MessageBox.Show(String.Format(Resources.Text_CheckUpdateError, Ex.Message), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void button_Update_Click(object sender, EventArgs e)
        {
            m_Invoking = true;

            MouseRoutines.HourGlass.Enabled = true;
            button_Update.Enabled = false;
            collapsableGroupBox_Settings.Enabled = false;

            // The second argument is passed as 0. The result arrives in the stream callback, or in
            // the error callback on failure.
            m_SoftwareUpdateService.GetUpdateStreamAsync(m_UpdateInfo, 0, SoftwareUpdateService_GetUpdateStreamCallback, SoftwareUpdateService_ErrorCallback);
        }

        private void SoftwareUpdateService_GetUpdateStreamCallback(Stream Stream)
        {
            // Cleared before any file work, so a failed save still lets the dialog close.
            m_Invoking = false;
            try
            {
                string tempPath = FileRoutines.GetFilePath(Path.GetTempPath());
                Directory.CreateDirectory(tempPath);

                // Path.GetFileName keeps only the final name component of the server-supplied file
                // name, so the package is always written directly into the temp directory.
                string msiFileName = Path.Combine(tempPath, Path.GetFileName(m_UpdateInfo.FileName));
                // Disposes the received stream once it has been copied. The loop copies 32 KB at a
                // time until Read returns 0 at the end of the stream.
                using (Stream input = Stream)
                {
                    using (Stream output = File.Create(msiFileName))
                    {
                        byte[] buffer = new byte[32768];
                        int read;

                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    }
                }

                string extension = "";
                // The installer is chosen by extension, compared case-insensitively. Any extension
                // other than .exe or .msp throws, which lands in the catch below.
                if (FileRoutines.GetFileExtension(msiFileName, ref extension))
                {
                    if (extension.Equals(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                        processStartInfo.FileName = msiFileName;
                        // Passes installer options inside /V"…". The escaped quotes keep the log
                        // path quoted inside that option. The options ask for basic UI without
                        // cancel, a verbose log in TEMP, suppressed reboot, and LAUNCHAPP=1.
                        processStartInfo.Arguments = String.Format("/S /V\"/qb! /L*v \\\"{0}\\TORDALOR.CryptoClient2.log\\\" REBOOT=ReallySuppress LAUNCHAPP=1\"", Environment.GetEnvironmentVariable("TEMP"));
                        processStartInfo.UseShellExecute = true;

                        Process.Start(processStartInfo);
                    }
                    else
                    {
                        if (extension.Equals(".msp", StringComparison.OrdinalIgnoreCase))
                        {
                            ProcessStartInfo processStartInfo = new ProcessStartInfo();
                            processStartInfo.FileName = "msiexec.exe";
                            // msiexec /p applies the patch, with the same basic UI, verbose log,
                            // reboot suppression and LAUNCHAPP=1 as the .exe branch.
                            processStartInfo.Arguments = String.Format("/p \"{0}\" /qb! /L*v \"{1}\\TORDALOR.CryptoClient2.log\" REBOOT=ReallySuppress LAUNCHAPP=1", msiFileName, Environment.GetEnvironmentVariable("TEMP"));
                            processStartInfo.UseShellExecute = false;

                            Process.Start(processStartInfo);
                        }
                        else
                            throw new NotSupportedException(msiFileName);
                    }
                }

                Updating = true;

                // Exits the application, presumably so that its files are not locked while the
                // installer runs.
                Application.Exit();
            }
            catch (Exception Ex)
            {
                // On failure the user can retry. Update and settings are re-enabled, and the
                // finally block clears the hourglass in both cases.
                button_Update.Enabled = true;
                collapsableGroupBox_Settings.Enabled = true;
                MessageBox.Show(String.Format(Resources.Text_InstallUpdateError, Ex.Message), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                MouseRoutines.HourGlass.Enabled = false;
            }
        }

        private void button_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The designer code lays out the controls. Placeholder version text is overwritten at
        /// runtime. Close serves as both AcceptButton and CancelButton, so Enter and Esc both close
        /// the dialog, subject to the FormClosing guard.
        /// </summary>
        private void InitializeComponent()
        {
            this.button_Close = new Button();
            this.groupBox_Action = new GroupBox();
            this.panel_Update = new Panel();
            this.button_Update = new Button();
            this.label_NewVersionNumber = new Label();
            this.label_CurrentVersionNumber = new Label();
            this.label_NewVersion = new Label();
            this.label_CurrentVersion = new Label();
            this.panel_Checking = new Panel();
            this.progressBar_Checking = new ProgressBar();
            this.label_Checking = new Label();
            this.panel_LastCheck = new Panel();
            this.button_Check = new Button();
            this.label_LastCheck = new Label();
            this.collapsableGroupBox_Settings = new CollapsableGroupBox();
            this.radioButton_Month = new RadioButton();
            this.radioButton_Week = new RadioButton();
            this.radioButton_Day = new RadioButton();
            this.checkBox_AutoUpdate = new CheckBox();
            this.groupBox_Action.SuspendLayout();
            this.panel_Update.SuspendLayout();
            this.panel_Checking.SuspendLayout();
            this.panel_LastCheck.SuspendLayout();
            this.collapsableGroupBox_Settings.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_Close
            // 
            this.button_Close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button_Close.DialogResult = DialogResult.Cancel;
            this.button_Close.Location = new Point(215, 445);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new Size(75, 25);
            this.button_Close.TabIndex = 2;
            this.button_Close.Text = Resources.Text_Close;
            this.button_Close.UseVisualStyleBackColor = true;
            this.button_Close.Click += new EventHandler(this.button_Close_Click);
            // 
            // groupBox_Action
            // 
            this.groupBox_Action.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox_Action.Controls.Add(this.panel_LastCheck);
            this.groupBox_Action.Controls.Add(this.panel_Update);
            this.groupBox_Action.Controls.Add(this.panel_Checking);
            this.groupBox_Action.Location = new Point(5, 0);
            this.groupBox_Action.Name = "groupBox_Action";
            this.groupBox_Action.Size = new Size(290, 312);
            this.groupBox_Action.TabIndex = 0;
            this.groupBox_Action.TabStop = false;
            // 
            // panel_Update
            // 
            this.panel_Update.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel_Update.Controls.Add(this.button_Update);
            this.panel_Update.Controls.Add(this.label_NewVersionNumber);
            this.panel_Update.Controls.Add(this.label_CurrentVersionNumber);
            this.panel_Update.Controls.Add(this.label_NewVersion);
            this.panel_Update.Controls.Add(this.label_CurrentVersion);
            this.panel_Update.Location = new Point(5, 212);
            this.panel_Update.Name = "panel_Update";
            this.panel_Update.Size = new Size(280, 95);
            this.panel_Update.TabIndex = 2;
            // 
            // button_Update
            // 
            this.button_Update.Location = new Point(95, 65);
            this.button_Update.Name = "button_Update";
            this.button_Update.Size = new Size(100, 25);
            this.button_Update.TabIndex = 4;
            this.button_Update.Text = Resources.Text_Update;
            this.button_Update.UseVisualStyleBackColor = true;
            this.button_Update.Click += new EventHandler(this.button_Update_Click);
            // 
            // label_NewVersionNumber
            // 
            this.label_NewVersionNumber.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label_NewVersionNumber.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label_NewVersionNumber.Location = new Point(185, 30);
            this.label_NewVersionNumber.Name = "label_NewVersionNumber";
            this.label_NewVersionNumber.Size = new Size(90, 20);
            this.label_NewVersionNumber.TabIndex = 3;
            this.label_NewVersionNumber.Text = "1.0.0.1";
            this.label_NewVersionNumber.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label_CurrentVersionNumber
            // 
            this.label_CurrentVersionNumber.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label_CurrentVersionNumber.Location = new Point(185, 5);
            this.label_CurrentVersionNumber.Name = "label_CurrentVersionNumber";
            this.label_CurrentVersionNumber.Size = new Size(90, 20);
            this.label_CurrentVersionNumber.TabIndex = 1;
            this.label_CurrentVersionNumber.Text = "1.0.0.1";
            this.label_CurrentVersionNumber.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label_NewVersion
            // 
            this.label_NewVersion.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.label_NewVersion.Location = new Point(5, 30);
            this.label_NewVersion.Name = "label_NewVersion";
            this.label_NewVersion.Size = new Size(175, 20);
            this.label_NewVersion.TabIndex = 2;
            this.label_NewVersion.Text = Resources.Text_UpdateFound;
            this.label_NewVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // label_CurrentVersion
            // 
            this.label_CurrentVersion.Location = new Point(5, 5);
            this.label_CurrentVersion.Name = "label_CurrentVersion";
            this.label_CurrentVersion.Size = new Size(175, 20);
            this.label_CurrentVersion.TabIndex = 0;
            this.label_CurrentVersion.Text = Resources.Text_CurrentVersion;
            this.label_CurrentVersion.TextAlign = ContentAlignment.MiddleRight;
            // 
            // panel_Checking
            // 
            this.panel_Checking.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.panel_Checking.Controls.Add(this.progressBar_Checking);
            this.panel_Checking.Controls.Add(this.label_Checking);
            this.panel_Checking.Location = new Point(5, 112);
            this.panel_Checking.Name = "panel_Checking";
            this.panel_Checking.Size = new Size(280, 95);
            this.panel_Checking.TabIndex = 1;
            // 
            // progressBar_Checking
            // 
            this.progressBar_Checking.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBar_Checking.Location = new Point(30, 55);
            this.progressBar_Checking.Name = "progressBar_Checking";
            this.progressBar_Checking.Size = new Size(220, 15);
            this.progressBar_Checking.Style = ProgressBarStyle.Marquee;
            this.progressBar_Checking.TabIndex = 1;
            // 
            // label_Checking
            // 
            this.label_Checking.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label_Checking.Location = new Point(30, 30);
            this.label_Checking.Name = "label_Checking";
            this.label_Checking.Size = new Size(220, 25);
            this.label_Checking.TabIndex = 0;
            this.label_Checking.Text = Resources.Text_SearchingForUpdates;
            this.label_Checking.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // panel_LastCheck
            // 
            this.panel_LastCheck.Controls.Add(this.button_Check);
            this.panel_LastCheck.Controls.Add(this.label_LastCheck);
            this.panel_LastCheck.Location = new Point(5, 12);
            this.panel_LastCheck.Name = "panel_LastCheck";
            this.panel_LastCheck.Size = new Size(280, 95);
            this.panel_LastCheck.TabIndex = 0;
            // 
            // button_Check
            // 
            this.button_Check.Location = new Point(65, 65);
            this.button_Check.Name = "button_Check";
            this.button_Check.Size = new Size(150, 25);
            this.button_Check.TabIndex = 1;
            this.button_Check.Text = Resources.Text_CheckNow;
            this.button_Check.UseVisualStyleBackColor = true;
            this.button_Check.Click += new EventHandler(this.button_Check_Click);
            // 
            // label_LastCheck
            // 
            this.label_LastCheck.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label_LastCheck.Location = new Point(5, 30);
            this.label_LastCheck.Name = "label_LastCheck";
            this.label_LastCheck.Size = new Size(270, 20);
            this.label_LastCheck.TabIndex = 0;
            this.label_LastCheck.Text = Resources.Text_LastCheck;
            this.label_LastCheck.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // collapsableGroupBox_Settings
            // 
            this.collapsableGroupBox_Settings.Controls.Add(this.radioButton_Month);
            this.collapsableGroupBox_Settings.Controls.Add(this.radioButton_Week);
            this.collapsableGroupBox_Settings.Controls.Add(this.radioButton_Day);
            this.collapsableGroupBox_Settings.Controls.Add(this.checkBox_AutoUpdate);
            this.collapsableGroupBox_Settings.Location = new Point(5, 320);
            this.collapsableGroupBox_Settings.Name = "collapsableGroupBox_Settings";
            this.collapsableGroupBox_Settings.Size = new Size(290, 115);
            this.collapsableGroupBox_Settings.TabIndex = 1;
            this.collapsableGroupBox_Settings.TabStop = false;
            this.collapsableGroupBox_Settings.Text = Resources.Text_UpdateSettings;
            // 
            // radioButton_Month
            // 
            this.radioButton_Month.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.radioButton_Month.Location = new Point(20, 90);
            this.radioButton_Month.Name = "radioButton_Month";
            this.radioButton_Month.Size = new Size(265, 20);
            this.radioButton_Month.TabIndex = 3;
            this.radioButton_Month.TabStop = true;
            this.radioButton_Month.Text = Resources.Text_EveryMonth;
            this.radioButton_Month.UseVisualStyleBackColor = true;
            this.radioButton_Month.Click += new EventHandler(this.AutoUpdate_Changed);
            // 
            // radioButton_Week
            // 
            this.radioButton_Week.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.radioButton_Week.Location = new Point(20, 65);
            this.radioButton_Week.Name = "radioButton_Week";
            this.radioButton_Week.Size = new Size(265, 20);
            this.radioButton_Week.TabIndex = 2;
            this.radioButton_Week.TabStop = true;
            this.radioButton_Week.Text = Resources.Text_EveryWeek;
            this.radioButton_Week.UseVisualStyleBackColor = true;
            this.radioButton_Week.Click += new EventHandler(this.AutoUpdate_Changed);
            // 
            // radioButton_Day
            // 
            this.radioButton_Day.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.radioButton_Day.Checked = true;
            this.radioButton_Day.Location = new Point(20, 40);
            this.radioButton_Day.Name = "radioButton_Day";
            this.radioButton_Day.Size = new Size(265, 20);
            this.radioButton_Day.TabIndex = 1;
            this.radioButton_Day.TabStop = true;
            this.radioButton_Day.Text = Resources.Text_EveryDay;
            this.radioButton_Day.UseVisualStyleBackColor = true;
            this.radioButton_Day.Click += new EventHandler(this.AutoUpdate_Changed);
            // 
            // checkBox_AutoUpdate
            // 
            this.checkBox_AutoUpdate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.checkBox_AutoUpdate.Location = new Point(5, 15);
            this.checkBox_AutoUpdate.Name = "checkBox_AutoUpdate";
            this.checkBox_AutoUpdate.Size = new Size(280, 20);
            this.checkBox_AutoUpdate.TabIndex = 0;
            this.checkBox_AutoUpdate.Text = Resources.Text_AutoCheckForUpdates;
            this.checkBox_AutoUpdate.UseVisualStyleBackColor = true;
            this.checkBox_AutoUpdate.Click += new EventHandler(this.AutoUpdate_Changed);
            // 
            // UpdateDialog
            // 
            this.AcceptButton = this.button_Close;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.button_Close;
            this.ClientSize = new Size(300, 478);
            this.Controls.Add(this.collapsableGroupBox_Settings);
            this.Controls.Add(this.groupBox_Action);
            this.Controls.Add(this.button_Close);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = Resources.fj_logo;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = Resources.Text_ProgramUpdate;
            this.FormClosing += new FormClosingEventHandler(this.UpdateDialog_FormClosing);
            this.groupBox_Action.ResumeLayout(false);
            this.panel_Update.ResumeLayout(false);
            this.panel_Checking.ResumeLayout(false);
            this.panel_LastCheck.ResumeLayout(false);
            this.collapsableGroupBox_Settings.ResumeLayout(false);
            this.collapsableGroupBox_Settings.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
