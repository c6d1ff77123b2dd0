/*
 * Runs a batch of file tasks on a worker thread as a wizard page, showing progress for the current
 * file and for the whole batch. Subclasses fill the task list in LoadTasks, called from Activate,
 * and do the work in DoProceed, which CanGoNextPage starts on a new thread. DoProceed reports back
 * through InvokeUpdateTaskProgress, InvokeUpdateFileProgress and InvokeProceedFinished, which hand
 * the work to the UI thread. Skip, abort and close requests travel as volatile flags, and the
 * callbacks return them as a continue-or-stop bool. ConfirmDialog holds worker callbacks while a
 * confirmation box is open, so a flag is settled before the next update reads it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CryptoClient.Properties;
using static SPS.Crypto.CMS;
using SPS.UI.WinForms.CertificateStore;
using SPS.UI.WinForms.Wizard;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// T is the per-file task type; Context.Tasks holds the T items this page processes.
    /// </summary>
    public abstract class Base_Proceed<T> : WizardPageBase<WizardContext<T>>
        where T : FileData
    {
        private delegate bool UpdateTaskProgressDelegate(T Task);

        private delegate void ProceedFinishedDelegate(ProceedResult Result);

        private ProgressNotifier UpdateFileProgress;

        private UpdateTaskProgressDelegate UpdateTaskProgress;

        private ProceedFinishedDelegate ProceedFinished;

        /// <summary>
        /// These flags are written on the UI thread by the buttons and CanClose and read on the
        /// worker thread. Volatile keeps each write visible to the worker.
        /// </summary>
        protected volatile bool Pass;
        protected volatile bool Abort;
        protected volatile bool Closed;
        /// <summary>
        /// Byte totals for the overall bar. AllFilesLength sums the positive input sizes,
        /// AllFilesDone counts bytes of files already passed, and CurrentFileLength is the size of
        /// the file now running.
        /// </summary>
        protected long AllFilesLength;
        protected long AllFilesDone;
        protected long CurrentFileLength;
        protected bool Proceeded;
        private IContainer components;
        protected TableLayoutPanel tableLayoutPanel;
        private GroupBox groupBox_Progress;
        protected Button button_Pass;
        protected Button button_Abort;
        private ProgressBar progressBar_Files;
        private ProgressBar progressBar_File;
        private Label label_FilesProgress;
        private Label label_FileProgress;
        protected Label label_FileName;
        private Label label_File;
        protected GroupBox groupBox_Files;
        protected GroupBox groupBox_Certificates;
        public CertificatesGrid certificatesGrid;
        public CryptoClient.Wizard.FilesGrid filesGrid;
        /// <summary>
        /// It starts signaled, so worker callbacks pass straight through unless a confirmation box
        /// has reset it.
        /// </summary>
        protected readonly ManualResetEvent ConfirmDialog = new ManualResetEvent(true);

        public override Control InitialControl => Context.Wizard.NextButton;

        /// <summary>
        /// The event is reset first so the worker waits in its next callback while the question is
        /// open. On Yes, all three flags are set, so every later callback returns false and
        /// InvokeProceedFinished posts nothing.
        /// </summary>
        public override bool CanClose
        {
            get
            {
                ConfirmDialog.Reset();
                bool result = SPS.Utility.WinForms.MessageBox.YesNo(this, UIStrings.QCloseWizard, true);
                if (result)
                {
                    Closed = (Pass = (Abort = true));
                }
                ConfirmDialog.Set();
                return result;
            }
        }

        /// <summary>
        /// The delegates are created once here and reused on every Invoke, instead of allocating
        /// one per progress call.
        /// </summary>
        public Base_Proceed()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
            InitializeComponent();
            filesGrid.ReadOnly = true;
            filesGrid.Column_InputFile.DefaultCellStyle.BackColor = SystemColors.Control;
            filesGrid.Column_Length.DefaultCellStyle.BackColor = SystemColors.Control;
            filesGrid.Column_LastWriteTime.Visible = false;
            filesGrid.Column_OutputFile.DefaultCellStyle.BackColor = SystemColors.Control;
            filesGrid.Column_OutputFileButton.Visible = false;
            UpdateFileProgress = DoUpdateFileProgress;
            UpdateTaskProgress = DoUpdateTaskProgress;
            ProceedFinished = DoProceedFinished;
            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        /// <summary>
        /// Sorting runs after LoadTasks so that the rows loaded are the ones put in order.
        /// </summary>
        public override void Activate()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
            Context.Wizard.PrevButton.Enabled = true;
            Context.Wizard.NextButton.Enabled = true;
            LoadTasks();
            filesGrid.Sort(filesGrid.Column_InputFile, ListSortDirection.Ascending);
            certificatesGrid.Sort("Column_Subject", ListSortDirection.Ascending);
            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        /// <summary>
        /// While Proceeded is false, this locks the wizard buttons, enables skip and abort, sums
        /// the sizes, starts DoProceed and returns false so the page stays. After DoProceedFinished
        /// sets Proceeded, it returns true without starting another run.
        /// </summary>
        public override bool CanGoNextPage()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
            if (!Proceeded)
            {
                Context.Wizard.PrevButton.Enabled = false;
                Context.Wizard.NextButton.Enabled = false;
                Context.Wizard.FinishButton.Enabled = false;
                button_Pass.Enabled = true;
                button_Abort.Enabled = true;
                foreach (T Task in Context.Tasks)
                {
                    // Files of size zero or below add nothing to the total.
                    if (Task.InputFileSize > 0)
                    {
                        AllFilesLength += Task.InputFileSize;
                    }
                }
                // Both flags are cleared before the thread starts so a fresh run does not stop at
                // its first callback.
                Pass = false;
                Abort = false;
                Thread thread = new Thread(DoProceed);
                thread.Start();
            }
            Settings.Trace(string.Format("[{0}] < [{1}] - {2}", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), Proceeded.ToString()));
            return Proceeded;
        }

        /// <summary>
        /// Called from the worker thread. It waits while any confirmation box is open, returns
        /// false without touching controls once the wizard is closing, and otherwise runs
        /// DoUpdateFileProgress synchronously on the UI thread and returns its answer.
        /// </summary>
        protected bool InvokeUpdateFileProgress(long Progress)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [Progress = {2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), Progress.ToString()));
            ConfirmDialog.WaitOne();
            if (Closed)
            {
                return false;
            }
            bool ret = (bool)Invoke(UpdateFileProgress, Progress);
            Settings.Trace(string.Format("[{0}] < [{1}] - {2}", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), ret.ToString()));
            return ret;
        }

        private bool DoUpdateFileProgress(long Progress)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [Progress = {2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), Progress.ToString()));
            // For example, CurrentFileLength 200, Progress 50, AllFilesDone 400 and AllFilesLength
            // 1000 give 25% for the file and (400+50)*100/1000 = 45% overall. Values above 100 are
            // clamped, because a ProgressBar value above its maximum is not allowed.
            int value = ConvertToPercents(Progress, CurrentFileLength);
            progressBar_File.Value = ((value > 100) ? 100 : value);
            value = ConvertToPercents(AllFilesDone + Progress, AllFilesLength);
            progressBar_Files.Value = ((value > 100) ? 100 : value);
            Settings.Trace(string.Format("[{0}] < [{1}] - {2}", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), (!(Pass | Abort)).ToString()));
            // False tells the worker to stop the current file, on either a skip or an abort.
            return !(Pass | Abort);
        }

        protected bool InvokeUpdateTaskProgress(FileData Task)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [Task.InputFile = {2}], [Task.ProceedTime = {3}], [Task.Result.State = {4}], [Task.Result.Message = {5}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), Task.InputFile, TimeSpanRoutines.ToString((((int)Task.ProceedTime.TotalSeconds == 0) ? new TimeSpan(0, 0, 1) : Task.ProceedTime), "HH:mm:ss"), EnumRoutines.GetVariantName(Task.Result.State), Task.Result.Message));
            ConfirmDialog.WaitOne();
            if (Closed)
            {
                return false;
            }
            // A skip stops only the file that is current when it is confirmed: it is cleared as the
            // next task starts.
            Pass = false;
            bool ret = (bool)Invoke(UpdateTaskProgress, Task);
            Settings.Trace(string.Format("[{0}] < [{1}] - {2}", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), ret.ToString()));
            return ret;
        }

        /// <summary>
        /// Runs on the UI thread at the start of each task. The previous file's length moves into
        /// AllFilesDone before the new size is stored. On the first task CurrentFileLength is still
        /// 0, so nothing is added; on the second, the first file's full size is added, whether or
        /// not it finished.
        /// </summary>
        protected virtual bool DoUpdateTaskProgress(FileData Task)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [Task.InputFile = {2}], [Task.ProceedTime = {3}], [Task.Result.State = {4}], [Task.Result.Message = {5}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), Task.InputFile, TimeSpanRoutines.ToString((((int)Task.ProceedTime.TotalSeconds == 0) ? new TimeSpan(0, 0, 1) : Task.ProceedTime), "HH:mm:ss"), EnumRoutines.GetVariantName(Task.Result.State), Task.Result.Message));
            AllFilesDone += CurrentFileLength;
            CurrentFileLength = Task.InputFileSize;
            label_FileName.Text = Task.InputFile;
            Settings.Trace(string.Format("[{0}] < [{1}] - {2}", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), (!Abort).ToString()));
            // Only an abort stops the batch; a skip is already cleared by the caller.
            return !Abort;
        }

        /// <summary>
        /// BeginInvoke queues the call without making the worker wait. Nothing is queued once the
        /// wizard is closing.
        /// </summary>
        protected void InvokeProceedFinished(ProceedResult Result)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [Result.State = {2}], [Result.Message = {3}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), EnumRoutines.GetVariantName(Result.State), Result.Message));
            if (!Closed)
            {
                BeginInvoke(ProceedFinished, Result);
            }
            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        private void DoProceedFinished(ProceedResult Result)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - [Result.State = {2}], [Result.Message = {3}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), EnumRoutines.GetVariantName(Result.State), Result.Message));
            Thread.Sleep(10);
            // Proceeded is set before GotoNextPage so that CanGoNextPage, if it is asked again,
            // returns true instead of starting another run.
            Proceeded = true;
            Context.Wizard.GotoNextPage();
            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        /// <summary>
        /// The event is reset so the worker waits while the box is open. The default button is the
        /// second one (No), so pressing Enter does not skip.
        /// </summary>
        private void button_Pass_Click(object sender, EventArgs e)
        {
            ConfirmDialog.Reset();
            if (MessageBox.Show(string.Format(Resources.Base_Proceed_ConfirmPass), Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                Pass = true;
            }
            ConfirmDialog.Set();
        }

        private void button_Abort_Click(object sender, EventArgs e)
        {
            ConfirmDialog.Reset();
            if (MessageBox.Show(string.Format(Resources.Base_Proceed_ConfirmAbort), Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // Abort sets Pass too, so the file-progress callback stops the current file and
                // the task callback stops the batch.
                Pass = (Abort = true);
            }
            ConfirmDialog.Set();
        }

        /// <summary>
        /// The multiplication is done before the division so integer maths keeps precision; 1 of 3
        /// gives 33. A maximum of zero or less gives 0 instead of dividing by zero.
        /// </summary>
        private int ConvertToPercents(long Current, long Maximum)
        {
            if (Maximum > 0)
            {
                return (int)(Current * 100 / Maximum);
            }
            return 0;
        }

        protected abstract void DoProceed();

        protected abstract void LoadTasks();

        /// <summary>
        /// The background is filled first because the text is drawn by hand. PathEllipsis shortens
        /// a long path in its middle so the file name at the end stays visible.
        /// </summary>
        protected virtual void label_FileName_Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush background = new SolidBrush(label_FileName.BackColor))
            {
                e.Graphics.FillRectangle(background, e.ClipRectangle);
            }
            TextRenderer.DrawText(e.Graphics, label_FileName.Text ?? "", label_FileName.Font, label_FileName.ClientRectangle, label_FileName.ForeColor, TextFormatFlags.PathEllipsis);
        }

        /// <summary>
        /// Only designer-created components are disposed here; the base class handles the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out three rows: files and certificates share the space equally, and the progress
        /// group has a fixed 150-pixel row.
        /// </summary>
        private void InitializeComponent()
        {
            tableLayoutPanel = new TableLayoutPanel();
            groupBox_Files = new GroupBox();
            filesGrid = new CryptoClient.Wizard.FilesGrid();
            groupBox_Certificates = new GroupBox();
            certificatesGrid = new CertificatesGrid();
            groupBox_Progress = new GroupBox();
            button_Pass = new Button();
            button_Abort = new Button();
            progressBar_Files = new ProgressBar();
            progressBar_File = new ProgressBar();
            label_FilesProgress = new Label();
            label_FileProgress = new Label();
            label_FileName = new Label();
            label_File = new Label();
            tableLayoutPanel.SuspendLayout();
            groupBox_Files.SuspendLayout();
            ((ISupportInitialize)filesGrid).BeginInit();
            groupBox_Certificates.SuspendLayout();
            groupBox_Progress.SuspendLayout();
            SuspendLayout();
            tableLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel.Controls.Add(groupBox_Files, 0, 0);
            tableLayoutPanel.Controls.Add(groupBox_Certificates, 0, 1);
            tableLayoutPanel.Controls.Add(groupBox_Progress, 0, 2);
            tableLayoutPanel.Location = new Point(5, 5);
            tableLayoutPanel.Margin = new Padding(0);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 3;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 150f));
            tableLayoutPanel.Size = new Size(590, 490);
            tableLayoutPanel.TabIndex = 0;
            groupBox_Files.Controls.Add(filesGrid);
            groupBox_Files.Dock = DockStyle.Fill;
            groupBox_Files.Location = new Point(3, 3);
            groupBox_Files.Name = "groupBox_Files";
            groupBox_Files.Size = new Size(584, 166);
            groupBox_Files.TabIndex = 0;
            groupBox_Files.TabStop = false;
            groupBox_Files.Text = Resources.Text_ChosenFiles;
            filesGrid.AllowDrop = true;
            filesGrid.AllowUserToAddRows = false;
            filesGrid.AllowUserToDeleteRows = false;
            filesGrid.AllowUserToResizeRows = false;
            filesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            filesGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            filesGrid.BackgroundColor = SystemColors.Control;
            filesGrid.BorderStyle = BorderStyle.Fixed3D;
            filesGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            filesGrid.EditMode = DataGridViewEditMode.EditOnEnter;
            filesGrid.Location = new Point(5, 20);
            filesGrid.Name = "filesGrid";
            filesGrid.ReadOnly = true;
            filesGrid.RowHeadersVisible = false;
            filesGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            filesGrid.ShowCellErrors = false;
            filesGrid.ShowEditingIcon = false;
            filesGrid.ShowRowErrors = false;
            filesGrid.Size = new Size(574, 141);
            filesGrid.TabIndex = 0;
            groupBox_Certificates.Controls.Add(certificatesGrid);
            groupBox_Certificates.Dock = DockStyle.Fill;
            groupBox_Certificates.Location = new Point(3, 175);
            groupBox_Certificates.Name = "groupBox_Certificates";
            groupBox_Certificates.Size = new Size(584, 166);
            groupBox_Certificates.TabIndex = 1;
            groupBox_Certificates.TabStop = false;
            groupBox_Certificates.Text = Resources.Text_ChosenCertificates;
            certificatesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            certificatesGrid.DataGridView_BackgroundColor = SystemColors.Control;
            certificatesGrid.DataGridView_DefaultCellStyle_BackColor = SystemColors.Control;
            certificatesGrid.Location = new Point(5, 20);
            certificatesGrid.MultiSelect = false;
            certificatesGrid.Name = "certificatesGrid";
            certificatesGrid.ScrollBars = ScrollBars.Both;
            certificatesGrid.Size = new Size(574, 141);
            certificatesGrid.TabIndex = 0;
            groupBox_Progress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            groupBox_Progress.Controls.Add(button_Pass);
            groupBox_Progress.Controls.Add(button_Abort);
            groupBox_Progress.Controls.Add(progressBar_Files);
            groupBox_Progress.Controls.Add(progressBar_File);
            groupBox_Progress.Controls.Add(label_FilesProgress);
            groupBox_Progress.Controls.Add(label_FileProgress);
            groupBox_Progress.Controls.Add(label_FileName);
            groupBox_Progress.Controls.Add(label_File);
            groupBox_Progress.Location = new Point(0, 0);
            groupBox_Progress.Name = "groupBox_Progress";
            groupBox_Progress.Size = new Size(584, 145);
            groupBox_Progress.TabIndex = 2;
            groupBox_Progress.TabStop = false;
            groupBox_Progress.Text = Resources.groupBox_Progress_Text;
            button_Pass.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button_Pass.Enabled = false;
            button_Pass.Location = new Point(274, 115);
            button_Pass.Name = "button_Pass";
            button_Pass.Size = new Size(150, 23);
            button_Pass.TabIndex = 6;
            button_Pass.Text = Resources.button_Pass_Text;
            button_Pass.UseVisualStyleBackColor = true;
            button_Pass.Click += button_Pass_Click;
            button_Abort.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            button_Abort.Enabled = false;
            button_Abort.Location = new Point(429, 115);
            button_Abort.Name = "button_Abort";
            button_Abort.Size = new Size(150, 23);
            button_Abort.TabIndex = 7;
            button_Abort.Text = Resources.button_Abort_Text;
            button_Abort.UseVisualStyleBackColor = true;
            button_Abort.Click += button_Abort_Click;
            progressBar_Files.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar_Files.Location = new Point(205, 85);
            progressBar_Files.Name = "progressBar_Files";
            progressBar_Files.Size = new Size(374, 15);
            progressBar_Files.TabIndex = 5;
            progressBar_File.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar_File.Location = new Point(205, 55);
            progressBar_File.Name = "progressBar_File";
            progressBar_File.Size = new Size(374, 15);
            progressBar_File.TabIndex = 3;
            label_FilesProgress.Location = new Point(5, 80);
            label_FilesProgress.Name = "label_FilesProgress";
            label_FilesProgress.Size = new Size(200, 25);
            label_FilesProgress.TabIndex = 4;
            label_FilesProgress.Text = Resources.label_FilesProgress_Text;
            label_FilesProgress.TextAlign = ContentAlignment.MiddleRight;
            label_FileProgress.Location = new Point(5, 50);
            label_FileProgress.Name = "label_FileProgress";
            label_FileProgress.Size = new Size(200, 25);
            label_FileProgress.TabIndex = 2;
            label_FileProgress.Text = Resources.label_FileProgress_Text;
            label_FileProgress.TextAlign = ContentAlignment.MiddleRight;
            label_FileName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            label_FileName.Location = new Point(205, 22);
            label_FileName.Name = "label_FileName";
            label_FileName.Size = new Size(374, 20);
            label_FileName.TabIndex = 1;
            label_FileName.TextAlign = ContentAlignment.MiddleLeft;
            label_FileName.Paint += label_FileName_Paint;
            label_File.Location = new Point(5, 20);
            label_File.Name = "label_File";
            label_File.Size = new Size(200, 25);
            label_File.TabIndex = 0;
            label_File.Text = Resources.Text_ProceedingFile;
            label_File.TextAlign = ContentAlignment.MiddleRight;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel);
            Name = "Base_Proceed";
            Padding = new Padding(5);
            Size = new Size(600, 500);
            tableLayoutPanel.ResumeLayout(false);
            groupBox_Files.ResumeLayout(false);
            ((ISupportInitialize)filesGrid).EndInit();
            groupBox_Certificates.ResumeLayout(false);
            groupBox_Progress.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
