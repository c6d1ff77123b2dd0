/*
 * Runs the add-signature step of the wizard over the files queued in Context.Tasks. LoadTasks
 * fills the file and certificate grids. CanGoNextPage sizes the progress total and starts
 * DoProceed on a worker thread. DoProceed handles each task in turn: it opens the input, creates
 * the output, opens the original content for detached signatures, calls CryptoRoutines.AddSign,
 * then closes the streams and either replaces or cleans up files. Progress is weighted by file
 * size and shared through AllFilesLength, AllFilesDone and CurrentFileLength. Stopping is
 * signalled through the Pass and Abort flags, which the worker reads between and during tasks.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Drawing;
using SPS.Crypto;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Wizard page that signs each queued FileData_AddSign task on a background thread and reports
    /// per-file results back into the task objects.
    /// </summary>
    public class AddSign_Proceed : Base_Proceed<FileData_AddSign>
    {
        /// <summary>
        /// Builds the grid for this page: it configures the extra attached/detached column,
        /// retitles the stock columns for signing and adds one row per task.
        /// </summary>
        protected override void LoadTasks()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            // Layout is suspended on the grid and its containers while columns change, and resumed
            // without forcing an immediate layout pass.
            filesGrid.SuspendLayout();
            tableLayoutPanel.SuspendLayout();
            this.groupBox_Files.SuspendLayout();
            this.groupBox_Certificates.SuspendLayout();
            this.SuspendLayout();

            // The detached column is read-only, fixed at 25 pixels and shows only an icon; its
            // header carries the paper-clip image.
            this.Column_Detached.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            this.Column_Detached.HeaderImage = global::CryptoClient.Properties.Resources.sc_PapaerClip;
            this.Column_Detached.Image = global::CryptoClient.Properties.Resources.EmptyIcon;
            this.Column_Detached.MinimumWidth = 25;
            this.Column_Detached.Name = "Column_Detached";
            this.Column_Detached.ReadOnly = true;
            this.Column_Detached.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column_Detached.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_Detached.ToolTipText = global::CryptoClient.Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            this.Column_Detached.Width = 25;
            // LoadTasks runs on every activation (Back, then Next): the column is inserted once.
            if (this.Column_Detached.DataGridView == null)
                this.filesGrid.Columns.Insert(0, this.Column_Detached);

            this.filesGrid.Column_InputFile.HeaderText = global::CryptoClient.Properties.Resources.Sign_File;
            this.filesGrid.Column_InputFile.ToolTipText = global::CryptoClient.Properties.Resources.Sign_File;
            this.filesGrid.Column_Length.HeaderText = global::CryptoClient.Properties.Resources.Base_Files_Column_Length_HeaderText;
            this.filesGrid.Column_Length.ToolTipText = global::CryptoClient.Properties.Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            this.filesGrid.Column_OutputFile.HeaderText = global::CryptoClient.Properties.Resources.Text_ResultFile;
            this.filesGrid.Column_OutputFile.ToolTipText = global::CryptoClient.Properties.Resources.Text_ResultFile;
            // The handler must be attached before the AddFile loop below, because it is what fills
            // each new row's detached icon, tooltip and Tag.
            this.filesGrid.FileAddedEvent += new FilesGrid.FileAddedDelegate(this.filesGrid_FileAddedEvent);
            this.filesGrid.SortCompare += DataGridViewsRoutines.Column_Detached_SortCompare;

            filesGrid.ResumeLayout(false);
            tableLayoutPanel.ResumeLayout(false);
            this.groupBox_Files.ResumeLayout(false);
            this.groupBox_Certificates.ResumeLayout(false);
            this.ResumeLayout(false);

            // Rows are keyed by Task.ID so that filesGrid_FileAddedEvent can find the matching
            // task again.
            foreach (FileData_AddSign Task in Context.Tasks)
                filesGrid.AddFile(Task.ID, Task.InputFile, Task.InputFileSize, new CryptoClient.Wizard.FilesGrid.CellText(false, Task.OutputFile));

            certificatesGrid.Certificates = FileData_AddSign.Certificates;

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        /// <summary>
        /// Starts processing on the first call while Proceeded is false. It disables Prev, Next and
        /// Finish, enables Pass and Abort, and returns Proceeded, so the wizard stays on this page
        /// during that call.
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

                // Each input file is weighted by its size, doubled when the signature is attached
                // and any of CAdES settings or a message or signature TSA is configured. For
                // example, a 1000-byte attached file with a TSA set adds 2000, and the same file
                // detached adds 1000. Empty files add nothing.
                foreach (FileData_AddSign Task in Context.Tasks)
                    if (Task.InputFileSize > 0)
                    {
                        if (Task.Detached ||
                            FileData_AddSign.CAdES_ConnectionSettings == null &&
                            FileData_AddSign.MessageTimestamp_TSA == null &&
                            FileData_AddSign.SignatureTimestamp_TSA == null)
                            AllFilesLength += Task.InputFileSize;
                        else
                            AllFilesLength += Task.InputFileSize << 1;
                    }

                // Both flags are cleared before the thread starts, so a stale request from earlier
                // does not stop the new run at its first check.
                Pass = false;
                Abort = false;

                // The worker touches the page only through the Invoke* calls in DoProceed, while
                // this method returns to the wizard at once.
                Thread WorkThread = new Thread(DoProceed);
                WorkThread.Start();
            }

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            return Proceeded;
        }

        /// <summary>
        /// Called before each task through InvokeUpdateTaskProgress. It credits the previous task's
        /// weight to AllFilesDone, then sets the current task's weight by the same rule used for
        /// AllFilesLength, so the finished total matches the overall total.
        /// </summary>
        protected override bool DoUpdateTaskProgress(FileData Task)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            FileData_AddSign AddSign_Task = Task as FileData_AddSign;

            // CurrentFileLength still holds the previous task's weight here. For example, after a
            // 1000-byte detached task, the next call adds 1000 before replacing the value.
            AllFilesDone += CurrentFileLength;

            if (AddSign_Task != null)
            {
                if (AddSign_Task.Detached ||
                    FileData_AddSign.CAdES_ConnectionSettings == null &&
                    FileData_AddSign.MessageTimestamp_TSA == null &&
                    FileData_AddSign.SignatureTimestamp_TSA == null)
                    CurrentFileLength = AddSign_Task.InputFileSize;
                else
                    CurrentFileLength = AddSign_Task.InputFileSize << 1;

                label_FileName.Text = AddSign_Task.InputFile;
            }
            else
            {
                CurrentFileLength = Task.InputFileSize;
                label_FileName.Text = Task.InputFile;
            }

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            // A false return makes DoProceed stop the whole loop.
            return !Abort;
        }

        /// <summary>
        /// Worker-thread body. It signs tasks in list order, and each stage runs only while the
        /// task's Result.State is still None, so the first failure skips the stages after it. A
        /// task that starts with any other state opens no streams and gets only its ProceedTime
        /// updated.
        /// </summary>
        protected override void DoProceed()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            // Only an abort between tasks changes the overall result. A per-file error or pass is
            // kept in that task's Result, and FinalResult stays OK.
            ProceedResult FinalResult = new ProceedResult(ProceedState.OK, Properties.Resources.AllDone);

            foreach (FileData_AddSign task in Context.Tasks)
            {
                Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), task.InputFile));

                DateTime Start = DateTime.Now;

                // On abort the loop breaks before touching this task, leaving all later tasks
                // unprocessed, and still reports completion below.
                if (Abort || !InvokeUpdateTaskProgress(task))
                {
                    FinalResult.State = ProceedState.Abort;
                    task.ProceedTime = DateTime.Now - Start;
                    break;
                }

                Base64BinaryStream SourceData = null;

                if (task.Result.State == ProceedState.None)
                {
                    try
                    {
                        // The input is opened read-only with default sharing and read through a
                        // Base64BinaryStream set to ToBinary.
                        FileStream File = new FileStream(task.InputFile, FileMode.Open, FileAccess.Read);

                        SourceData = new Base64BinaryStream(File, Base64BinaryStream.ConvertType.ToBinary);
                    }
                    catch (Exception Exception)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_InputFileError, Exception.Message);
                    }
                }

                string OutputFile = task.OutputFile;
                Base64BinaryStream SignedData = null;

                if (task.Result.State == ProceedState.None)
                {
                    try
                    {
                        // When signing in place, the output goes to a temporary file so the input
                        // stays readable during AddSign. It is copied back over the input after
                        // the streams are closed.
                        if (task.InputFile == task.OutputFile)
                            OutputFile = Path.GetTempFileName();

                        // The output encoding follows the shared Base64 setting. Error messages
                        // name task.OutputFile even when a temporary file was being created.
                        SignedData = new Base64BinaryStream(new FileStream(OutputFile, FileMode.Create, FileAccess.Write), FileData_AddSign.Base64 ? Base64BinaryStream.ConvertType.ToBase64 : Base64BinaryStream.ConvertType.ToBinary);
                    }
                    catch (Exception Exception)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_OutputFileError, task.OutputFile, Exception.Message);
                    }
                }

                HashDataStream OriginalData = null;

                // For a detached signature, the input file is the existing signature and the
                // signed content comes from SourceFile. That file is wrapped in a HashDataStream
                // together with the selected certificates.
                if (task.Result.State == ProceedState.None && task.Detached)
                {
                    try
                    {
                        FileStream File = new FileStream(task.SourceFile, FileMode.Open, FileAccess.Read);

                        OriginalData = new HashDataStream(File, FileData_AddSign.Certificates);
                    }
                    catch (Exception Exception)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = string.Format(Properties.Resources.Text_OpenSourceFileError, task.InputFile, Exception.Message);
                    }
                }

                if (task.Result.State == ProceedState.None)
                {
                    try
                    {
                        // Progress inside one file is reported through InvokeUpdateFileProgress.
                        CryptoRoutines.AddSign(SourceData, SignedData, OriginalData, FileData_AddSign.Certificates, FileData_AddSign.X509IncludeOption, FileData_AddSign.MessageTimestamp_TSA, FileData_AddSign.SignatureTimestamp_TSA, FileData_AddSign.CAdES_ConnectionSettings, InvokeUpdateFileProgress);
                        task.Result.State = ProceedState.OK;
                        task.Result.Message = string.Format(Properties.Resources.Proceed_OK_ResultSavedInFile, task.OutputFile);
                    }
                    catch (OperationCanceledException)
                    {
                        task.Result.State = ProceedState.Abort;
                        task.Result.Message = string.Format(Properties.Resources.Proceed_Pass);
                        Pass = false;
                    }
                    catch (Exception Exception)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = string.Format(Properties.Resources.Proceed_Error, Exception.Message);
                    }
                }

                // The input stream must be closed before the in-place copy below, since copying
                // over a file still held open for reading would fail.
                if (SourceData != null)
                    SourceData.Close();

                if (SignedData != null)
                {
                    // The output is closed first so its data is written out and the file can be
                    // deleted or copied.
                    SignedData.Close();

                    // On abort or error the partial output (in the in-place case the temp file) is
                    // removed and the input is never touched; an input that cannot be replaced
                    // makes the task an error.
                    if (task.Result.State == ProceedState.Abort || task.Result.State == ProceedState.Error)
                    {
                        try { File.Delete(OutputFile); }
                        catch { }
                    }
                    else if (task.InputFile == task.OutputFile)
                    {
                        // The copy overwrites the original input. If it fails, the task becomes an
                        // error, but the temporary file is still deleted.
                        try { File.Copy(OutputFile, task.InputFile, true); }
                        catch (Exception Exception)
                        {
                            task.Result.State = ProceedState.Error;
                            task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_OutputFileError, task.OutputFile, Exception.Message);
                        }
                        try { File.Delete(OutputFile); }
                        catch { }
                    }
                }

                // The detached original content is closed last, after any file replacement.
                if (OriginalData != null)
                    OriginalData.Close();

                task.ProceedTime = DateTime.Now - Start;

                // The trace shows at least one second for tasks that finish in under a second.
                Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}], [task.ProceedTime = {3}], [task.Result.State = {4}], [task.Result.Message = {5}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), task.InputFile, TimeSpanRoutines.ToString(((int)task.ProceedTime.TotalSeconds == 0) ? new TimeSpan(0, 0, 1) : task.ProceedTime, "HH:mm:ss"), EnumRoutines.GetVariantName(task.Result.State), task.Result.Message));
            }

            // Called after the loop ends, whether it finished normally or broke on abort.
            InvokeProceedFinished(FinalResult);

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        /// <summary>
        /// Runs for each row the grid adds. It finds the task with the row's ID and sets the
        /// detached cell: an empty icon for detached signatures and a paper clip for attached ones.
        /// The cell's Tag keeps the Detached flag as a bool.
        /// </summary>
        private void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            FileData_AddSign Task = null;

            for (int i = 0; i < Context.Tasks.Count; i++)
                if ((Task = Context.Tasks[i]).ID == FileEntry.ID)
                    break;

            if (Task == null)
                throw new Exception(Properties.Resources.TaskIsNull);

            FileEntry.Row.Cells["Column_Detached"].Value = Task.Detached ? Properties.Resources.EmptyIcon : Properties.Resources.sc_PapaerClip;
            FileEntry.Row.Cells["Column_Detached"].ToolTipText = Task.Detached ? Properties.Resources.Verify_Files_Detached_ToolTipText : Properties.Resources.Verify_Files_Attached_ToolTipText;
            FileEntry.Row.Cells["Column_Detached"].Tag = Task.Detached;
        }

        /// <summary>
        /// Created once per page instance. The DataGridView check in LoadTasks keeps it from being
        /// inserted twice.
        /// </summary>
        DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
    }
}
