/*
 * Runs the delete-signature step of the wizard. It lists the queued tasks in a grid with a leading
 * column marking attached or detached signatures, and on Next starts a worker thread running
 * DoProceed. For each task, DoProceed opens the input, creates the output and, for detached tasks,
 * opens the source file, then calls CryptoRoutines.DeleteSign. Progress uses one weighting in both
 * CanGoNextPage and DoUpdateTaskProgress: a detached task counts its size once and an attached
 * task counts it twice. When input and output are the same path, the result goes to a temp file
 * that is copied over the input afterwards. The overall result is handed back through
 * InvokeProceedFinished.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;

using SPS.Crypto;
using static SPS.Crypto.CMS;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// A wizard page for FileData_DeleteSign tasks; the shared flow of proceeding comes from
    /// Base_Proceed.
    /// </summary>
    public class DeleteSign_Proceed : Base_Proceed<FileData_DeleteSign>
    {
        #region Columns

        /// <summary>
        /// The extra image column showing a paperclip for attached signatures or an empty icon for
        /// detached ones. It is configured in LoadTasks and filled per row by
        /// filesGrid_FileAddedEvent.
        /// </summary>
        DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();

        #endregion

        #region Events

        /// <summary>
        /// Layout is suspended while columns, handlers and panel sizes change, and resumed before
        /// any rows are added. The grid is filled from Context.Tasks last, after the handlers are
        /// attached.
        /// </summary>
        protected override void LoadTasks()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            this.filesGrid.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.groupBox_Files.SuspendLayout();
            this.groupBox_Certificates.SuspendLayout();
            this.SuspendLayout();

            this.Column_Detached.DefaultCellStyle.BackColor = SystemColors.Control;
            this.Column_Detached.HeaderImage = Properties.Resources.sc_PapaerClip;
            this.Column_Detached.Image = Properties.Resources.EmptyIcon;
            this.Column_Detached.MinimumWidth = 25;
            this.Column_Detached.Name = "Column_Detached";
            this.Column_Detached.ReadOnly = true;
            this.Column_Detached.Resizable = DataGridViewTriState.False;
            this.Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
            this.Column_Detached.ToolTipText = Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            this.Column_Detached.Width = 25;
            // Inserted at index 0 (once: Back and Next show the page again), so it becomes the first
            // grid column; cells are looked up by the name "Column_Detached".
            if (this.Column_Detached.DataGridView == null)
                filesGrid.Columns.Insert(0, this.Column_Detached);

            filesGrid.Column_InputFile.HeaderText = Properties.Resources.Sign_File;
            filesGrid.Column_InputFile.ToolTipText = Properties.Resources.Sign_File;
            filesGrid.Column_Length.HeaderText = Properties.Resources.Base_Files_Column_Length_HeaderText;
            filesGrid.Column_Length.ToolTipText = Properties.Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            filesGrid.Column_OutputFile.HeaderText = Properties.Resources.Text_ResultFile;
            filesGrid.Column_OutputFile.ToolTipText = Properties.Resources.Text_ResultFile;

            // Removing the handler before adding it keeps exactly one subscription when LoadTasks
            // runs again. Otherwise each visit would add another copy and the handler would run
            // several times per file.
            filesGrid.FileAddedEvent -= filesGrid_FileAddedEvent;
            filesGrid.FileAddedEvent += new FilesGrid.FileAddedDelegate(filesGrid_FileAddedEvent);

            // Same single-subscription pattern for the sort comparer that orders rows by the
            // detached column.
            filesGrid.SortCompare -= DataGridViewsRoutines.Column_Detached_SortCompare;
            filesGrid.SortCompare += new DataGridViewSortCompareEventHandler(DataGridViewsRoutines.Column_Detached_SortCompare);

            // Row 1 of the layout gets an absolute height of zero and the certificates group is
            // hidden, because this step takes no certificate choice.
            this.tableLayoutPanel.RowStyles[1].SizeType = SizeType.Absolute;
            this.tableLayoutPanel.RowStyles[1].Height = 0;

            this.groupBox_Certificates.Visible = false;

            this.filesGrid.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.groupBox_Files.ResumeLayout(false);
            this.groupBox_Certificates.ResumeLayout(false);
            this.ResumeLayout(false);

            // Rows are added only after FileAddedEvent is subscribed, so any event raised for
            // these rows reaches filesGrid_FileAddedEvent.
            foreach (FileData_DeleteSign Task in Context.Tasks)
                this.filesGrid.AddFile(Task.ID, Task.InputFile, Task.InputFileSize, new FilesGrid.CellText(false, Task.OutputFile));

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// On the first call this locks the wizard's Prev, Next and Finish buttons, enables Pass
        /// and Abort, totals the progress weight and starts DoProceed on a new thread. It returns
        /// Proceeded as it stands, so Next moves on only once that flag is true.
        /// </summary>
        public override bool CanGoNextPage()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            if (this.Proceeded == false)
            {
                Context.Wizard.PrevButton.Enabled = false;
                Context.Wizard.NextButton.Enabled = false;
                Context.Wizard.FinishButton.Enabled = false;

                this.button_Pass.Enabled = true;
                this.button_Abort.Enabled = true;

                foreach (FileData_DeleteSign Task in Context.Tasks)
                {
                    // Zero-size files add nothing. For example, a 100-byte attached file and a
                    // 50-byte detached file add 100*2 + 50 = 250 to AllFilesLength.
                    if (Task.InputFileSize > 0)
                    {
                        if (Task.Detached == true)
                            AllFilesLength += Task.InputFileSize;
                        else
                            AllFilesLength += Task.InputFileSize * 2;
                    }
                }

                // Both flags are cleared before the worker starts, so a Pass or Abort left from an
                // earlier run cannot affect this one.
                this.Pass = false;
                this.Abort = false;

                // The work runs off the UI thread so the Pass and Abort buttons stay usable while
                // files are processed.
                Thread ProceedThread = new Thread(new ThreadStart(this.DoProceed));
                ProceedThread.Start();
            }

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
            return this.Proceeded;
        }

        /// <summary>
        /// Finds the task whose ID matches the new grid entry and sets that row's detached icon,
        /// tooltip and Tag. Task stays null only when Context.Tasks is empty, and in that case the
        /// handler throws.
        /// </summary>
        private void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            FileData_DeleteSign Task = null;
            for (int i = 0; i < Context.Tasks.Count; i++)
            {
                Task = Context.Tasks[i];
                if (Task.ID == FileEntry.ID)
                    break;
            }

            if (Task == null)
                throw new Exception(Properties.Resources.TaskIsNull);

            if (Task.Detached == true)
            {
                FileEntry.Row.Cells["Column_Detached"].Value = Properties.Resources.EmptyIcon;
                FileEntry.Row.Cells["Column_Detached"].ToolTipText = Properties.Resources.Verify_Files_Detached_ToolTipText;
            }
            else
            {
                FileEntry.Row.Cells["Column_Detached"].Value = Properties.Resources.sc_PapaerClip;
                FileEntry.Row.Cells["Column_Detached"].ToolTipText = Properties.Resources.Verify_Files_Attached_ToolTipText;
            }
            // The Tag keeps the Detached flag itself, because the cell Value holds only an image.
            FileEntry.Row.Cells["Column_Detached"].Tag = Task.Detached;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called at the start of each task. It adds the previous task's weight to AllFilesDone,
        /// then sets CurrentFileLength to this task's weight, using the same rule as CanGoNextPage.
        /// For example, after a 100-byte attached task, the next call adds 200. It returns false
        /// once Abort is set, which makes DoProceed stop.
        /// </summary>
        protected override bool DoUpdateTaskProgress(FileData Task)
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            FileData_DeleteSign DeleteSignTask = Task as FileData_DeleteSign;
            if (DeleteSignTask != null)
            {
                if (DeleteSignTask.Detached == true)
                {
                    AllFilesDone += CurrentFileLength;
                    CurrentFileLength = DeleteSignTask.InputFileSize;
                    label_FileName.Text = DeleteSignTask.InputFile;
                }
                else
                {
                    AllFilesDone += CurrentFileLength;
                    CurrentFileLength = DeleteSignTask.InputFileSize * 2;
                    label_FileName.Text = DeleteSignTask.InputFile;
                }
            }
            else
            {
                // A task of another FileData type is weighted by its size once.
                AllFilesDone += CurrentFileLength;
                CurrentFileLength = Task.InputFileSize;
                label_FileName.Text = Task.InputFile;
            }

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
            return !this.Abort;
        }

        /// <summary>
        /// Runs on the worker thread. Only tasks the analysis left OK are processed, and each is
        /// reset to None first. Each step runs only while the state is still None, so the first
        /// failure skips the rest of that task's steps but still reaches the close step.
        /// </summary>
        protected override void DoProceed()
        {
            Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            // The overall result starts as OK and changes only when the loop breaks on Abort.
            // Errors of single tasks are kept in each task's own Result.
            ProceedResult ProceedingResult = new ProceedResult(ProceedState.OK, Properties.Resources.AllDone);

            foreach (FileData_DeleteSign task in Context.Tasks)
            {
                #region Delete signature

                Settings.Trace(string.Format("[{0}] | [{1}] - [{2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), string.Format("task.InputFile = {0}", task.InputFile)));

                DateTime StartTime = DateTime.Now;

                // Tasks not left OK are skipped entirely, so they get no ProceedTime and no trace
                // line.
                if (task.Result.State == ProceedState.OK)
                {
                    task.Result.State = ProceedState.None;

                    #region Update file progress

                    // The abort check comes before any file is opened, so breaking out here leaves
                    // no stream open. This task stays in the None state and later tasks are not
                    // touched.
                    if ((this.Abort == true) || (this.InvokeUpdateTaskProgress(task) == false))
                    {
                        ProceedingResult.State = ProceedState.Abort;

                        task.ProceedTime = DateTime.Now - StartTime;
                        break;
                    }

                    #endregion

                    #region Open input file

                    Base64BinaryStream bsIn = null;
                    if (task.Result.State == ProceedState.None)
                    {
                        try
                        {
                            FileStream fsIn = new FileStream(task.InputFile, FileMode.Open, FileAccess.Read);
                            bsIn = new Base64BinaryStream(fsIn, Base64BinaryStream.ConvertType.ToBinary);
                        }
                        catch (Exception ex)
                        {
                            task.Result.State = ProceedState.Error;
                            task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_InputFileError, ex.Message);
                        }
                    }

                    #endregion

                    #region Create output file

                    string fileOut = task.OutputFile;

                    Base64BinaryStream bsOut = null;
                    if (task.Result.State == ProceedState.None)
                    {
                        try
                        {
                            // When input and output share a path, the output goes to a temp file,
                            // because FileMode.Create on the input path would empty the input
                            // before it is read.
                            if (task.InputFile == task.OutputFile)
                                fileOut = Path.GetTempFileName();

                            FileStream fsOut = new FileStream(fileOut, FileMode.Create, FileAccess.Write);
                            // FileData_DeleteSign.Base64 is a static setting, so every task in the
                            // run writes in the same output format.
                            bsOut = new Base64BinaryStream(fsOut, FileData_DeleteSign.Base64 ? Base64BinaryStream.ConvertType.ToBase64 : Base64BinaryStream.ConvertType.ToBinary);
                        }
                        catch (Exception ex)
                        {
                            task.Result.State = ProceedState.Error;
                            // The message names task.OutputFile even when a temp path was used, so
                            // the user sees the path they chose.
                            task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_OutputFileError, task.OutputFile, ex.Message);
                        }
                    }

                    #endregion

                    #region Open source file

                    FileStream fsSrc = null;
                    // Only a detached signature needs its separate source file. For attached tasks
                    // fsSrc stays null when DeleteSign is called.
                    if ((task.Result.State == ProceedState.None) && (task.Detached == true))
                    {
                        try
                        {
                            fsSrc = new FileStream(task.SourceFile, FileMode.Open, FileAccess.Read);
                        }
                        catch (Exception ex)
                        {
                            task.Result.State = ProceedState.Error;
                            task.Result.Message = string.Format(Properties.Resources.Text_OpenSourceFileError, task.InputFile, ex.Message);
                        }
                    }

                    #endregion

                    #region Delete signatures

                    if (task.Result.State == ProceedState.None)
                    {
                        try
                        {
                            // Passes the analysis data kept on the task (the message handle,
                            // issuer serials, certificates, signatures and the checked ones)
                            // together with InvokeUpdateFileProgress as a progress callback. An
                            // OperationCanceledException from this call is handled separately from
                            // other failures.
                            CryptoRoutines.DeleteSign
                                (
                                      bsIn
                                    , bsOut
                                    , fsSrc

                                    , task.HCRYPTMSG

                                    , task.IssuerSerials
                                    , task.Certificates

                                    , task.Signatures
                                    , task.CheckedSignatures

                                    , InvokeUpdateFileProgress
                                );

                            task.Result.State = ProceedState.OK;
                            task.Result.Message = string.Format(Properties.Resources.Proceed_OK_ResultSavedInFile, task.OutputFile);
                        }
                        catch (OperationCanceledException)
                        {
                            // A cancelled task is recorded as Abort with the Pass message, and the
                            // loop goes on. Unlike the abort check above, this does not stop the
                            // remaining tasks or change ProceedingResult.
                            task.Result.State = ProceedState.Abort;
                            task.Result.Message = string.Format(Properties.Resources.Proceed_Pass);

                            this.Pass = false;
                        }
                        catch (Exception ex)
                        {
                            task.Result.State = ProceedState.Error;
                            task.Result.Message = string.Format(Properties.Resources.Proceed_Error, ex.Message);
                        }
                    }

                    #endregion

                    #region Close files

                    // The streams are closed before the output is deleted or copied, since those
                    // file operations need the handles released.
                    if (bsIn != null)
                        bsIn.Close();

                    if (bsOut != null)
                    {
                        bsOut.Close();

                        // A partial output is removed after Abort or Error, and a failed delete is
                        // ignored. In the same-path case fileOut is the temp file, so the input is
                        // left untouched.
                        if ((task.Result.State == ProceedState.Abort) || (task.Result.State == ProceedState.Error))
                        {
                            try
                            {
                                File.Delete(fileOut);
                            }
                            catch { }
                        }
                        else 
                        {
                            if (task.InputFile == task.OutputFile)
                            {
                                // The input is replaced by a copy of the temp file, so an input
                                // that cannot be replaced stays as it was and makes the task an
                                // error; the temp file is removed either way.
                                try
                                {
                                    File.Copy(fileOut, task.InputFile, true);
                                }
                                catch (Exception ex)
                                {
                                    task.Result.State = ProceedState.Error;
                                    task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_OutputFileError, task.OutputFile, ex.Message);
                                }
                                try
                                {
                                    File.Delete(fileOut);
                                }
                                catch { }
                            }
                        }
                    }

                    if (fsSrc != null)
                        fsSrc.Close();

                    #endregion

                    // ProceedTime covers the whole task, including the copy back. The trace shows
                    // at least one second: for example, a 0.4-second task is logged as 00:00:01,
                    // while task.ProceedTime itself is unchanged.
                    task.ProceedTime = DateTime.Now - StartTime;
                    Settings.Trace(string.Format("[{0}] | [{1}] - [{2}], [{3}], [{4}], [{5}]",
                        MethodBase.GetCurrentMethod().DeclaringType.ToString(),
                        MethodBase.GetCurrentMethod().ToString(),
                      string.Format("task.InputFile = {0}", task.InputFile),
                      string.Format("task.ProceedTime = {0}", TimeSpanRoutines.ToString((int)task.ProceedTime.TotalSeconds == 0 ? new TimeSpan(0, 0, 1) : task.ProceedTime, "HH:mm:ss")),
                      string.Format("task.Result.State = {0}", EnumRoutines.GetVariantName(task.Result.State)),
                      string.Format("task.Result.Message = {0}", task.Result.Message)));
                }

                #endregion
            }

            // This is reached after all tasks or after an abort break. ProceedingResult is Abort
            // only in the break case.
            this.InvokeProceedFinished(ProceedingResult);

            Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        #endregion
    }
}
