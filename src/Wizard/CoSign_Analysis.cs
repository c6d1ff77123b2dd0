/*
 * Analyses co-sign tasks. It shows each task's file in a grid with an attached/detached marker,
 * then opens each signed message and records the signatures and their verification status on the
 * task. LoadTasks configures the grid, hooks the row-added and sort handlers, and loads one row
 * per entry of Context.Tasks. filesGrid_FileAddedEvent fills the marker cell of each added row by
 * finding the task with the same ID. DoProceed walks the same task list in order and passes each
 * task through three steps: open the file, open the detached content, and open the container. Each
 * step runs only while the task's state is still None, and DoProceed reports one overall result at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using SPS.Crypto;

namespace CryptoClient.Wizard
{
    public class CoSign_Analysis : Base_Proceed<FileData_CoSign>
    {
        #region Columns
        private DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
        #endregion

        protected override void LoadTasks()
        {
            Settings.Trace(String.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            // Layout is suspended on the grid, the table and both group boxes, so the column,
            // header and row-size changes below take effect together at the ResumeLayout calls.
            this.filesGrid.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();
            this.groupBox_Files.SuspendLayout();
            this.groupBox_Certificates.SuspendLayout();
            this.SuspendLayout();

            Column_Detached.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            Column_Detached.HeaderImage = CryptoClient.Properties.Resources.sc_PapaerClip;
            Column_Detached.Image = CryptoClient.Properties.Resources.EmptyIcon;
            Column_Detached.MinimumWidth = 25;
            Column_Detached.Name = "Column_Detached";
            Column_Detached.ReadOnly = true;
            Column_Detached.Resizable = DataGridViewTriState.False;
            Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
            Column_Detached.ToolTipText = CryptoClient.Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            Column_Detached.Width = 25;

            // Inserted at index 0 before any AddFile call, so the FileAddedEvent handler can fill
            // this cell on every new row. LoadTasks runs on every activation (Back to the files
            // page and Next again): the column is inserted once, the handlers are detached before
            // they are attached, and the rows are loaded afresh.
            if (Column_Detached.DataGridView == null)
                filesGrid.Columns.Insert(0, Column_Detached);

            filesGrid.Column_InputFile.HeaderText = CryptoClient.Properties.Resources.Sign_File;
            filesGrid.Column_InputFile.ToolTipText = CryptoClient.Properties.Resources.Sign_File;
            filesGrid.Column_Length.HeaderText = CryptoClient.Properties.Resources.Base_Files_Column_Length_HeaderText;
            filesGrid.Column_Length.ToolTipText = CryptoClient.Properties.Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            filesGrid.Column_OutputFile.HeaderText = CryptoClient.Properties.Resources.Text_ResultFile;
            filesGrid.Column_OutputFile.ToolTipText = CryptoClient.Properties.Resources.Text_ResultFile;
            filesGrid.FileAddedEvent -= filesGrid_FileAddedEvent;
            filesGrid.FileAddedEvent += new FilesGrid.FileAddedDelegate(filesGrid_FileAddedEvent);
            filesGrid.SortCompare -= DataGridViewsRoutines.Column_Detached_SortCompare;
            // With Automatic sort mode the image column's header can start a sort, and SortCompare
            // hands each comparison to the shared handler.
            filesGrid.SortCompare += new DataGridViewSortCompareEventHandler(DataGridViewsRoutines.Column_Detached_SortCompare);

            // The certificate box is hidden and its table row is set to an absolute height of 0,
            // so that row takes no space.
            this.groupBox_Certificates.Visible = false;
            this.tableLayoutPanel.RowStyles[1].SizeType = System.Windows.Forms.SizeType.Absolute;
            this.tableLayoutPanel.RowStyles[1].Height = 0F;

            this.filesGrid.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);
            this.groupBox_Files.ResumeLayout(false);
            this.groupBox_Certificates.ResumeLayout(false);
            this.ResumeLayout(false);


            // Clearing first keeps a repeated activation from listing the tasks twice. The rows
            // follow the order of Context.Tasks.
            filesGrid.Rows.Clear();
            foreach (FileData_CoSign Task in Context.Tasks)
            {
                filesGrid.AddFile(Task.ID, Task.InputFile, Task.InputFileSize, new FilesGrid.CellText(false, Task.OutputFile));
            }

            Settings.Trace(String.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        protected override void DoProceed()
        {
            Settings.Trace(String.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

            // The overall result starts as OK with the all-done message and only ever changes to
            // Abort. Per-task errors are recorded on the tasks, not here.
            ProceedResult pr = new ProceedResult(ProceedState.OK, CryptoClient.Properties.Resources.AllDone);

            foreach (FileData_CoSign task in Context.Tasks)
            {
                // Checked before each task: either the Abort flag or a false return from
                // InvokeUpdateTaskProgress ends the loop, and later tasks keep whatever state they
                // had.
                if (this.Abort || !InvokeUpdateTaskProgress(task)) 
                {
                    pr.State = ProceedState.Abort;
                    break;
                }

                #region открытие файла

                Base64BinaryStream message = null;

                // The first failing step sets Error and the remaining steps are skipped. A task
                // that arrives with any state other than None is not processed again.
                if (task.Result.State == ProceedState.None)
                {
                    try
                    {
                        FileStream inputFileStream = new FileStream(task.InputFile, FileMode.Open, FileAccess.Read);

                        // The input is wrapped in Base64BinaryStream with ToBinary conversion
                        // before the container is parsed from it.
                        message = new Base64BinaryStream(inputFileStream,Base64BinaryStream.ConvertType.ToBinary);
                    }
                    catch (Exception e)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = String.Format(CryptoClient.Properties.Resources.Sign_Proceed_InputFileError, e.Message);
                    }
                }

                #endregion
                #region открытие файла отсоединенной подписи

                FileStream detached = null;

                // Only a detached signature needs its content: task.SourceFile is opened and
                // passed to OpenSignedMessage as the detached stream.
                if (task.Result.State == ProceedState.None && task.Detached)
                {
                    try
                    {
                        detached = new FileStream(task.SourceFile, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception e)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = String.Format(CryptoClient.Properties.Resources.Text_OpenSourceFileError, task.InputFile, e.Message);
                    }
                } 

                #endregion
                #region открытие контейнера

                if (task.Result.State == ProceedState.None)
                {
                    try
                    {
                        SortedDictionary<SPS.Crypto.CMS.Signature, CryptoRoutines.SignatureStatus> verify;

                        // The handle, issuer serials, certificates and signatures are written
                        // straight into the task's fields. The verification map goes into a local
                        // and is assigned after the call returns. File progress is reported
                        // through InvokeUpdateFileProgress.
                        CryptoRoutines.OpenSignedMessage(message,
                                                     task.Detached ? detached : null,
                                                     null,
                                                     out task.HCRYPTMSG,
                                                     out task.IssuerSerials,
                                                     out task.Certificates,
                                                     out task.Signatures,
                                                     out verify,
                                                     new SPS.Crypto.CMS.ProgressNotifier(InvokeUpdateFileProgress));

                        task.SignaturesStatus = verify;

                        task.Result.State = ProceedState.OK;
                        task.Result.Message = String.Format(CryptoClient.Properties.Resources.Proceed_OK);
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancelled open marks only this task as Abort and clears Pass. There is
                        // no break, so the loop goes on unless the abort check at the top stops
                        // it.
                        task.Result.State = ProceedState.Abort;
                        task.Result.Message = String.Format(CryptoClient.Properties.Resources.Proceed_Pass);
                        Pass = false;
                    }
                    catch (Exception e)
                    {
                        task.Result.State = ProceedState.Error;
                        task.Result.Message = String.Format(CryptoClient.Properties.Resources.Proceed_Error, e.Message);
                    }
                }

                #endregion

                // Both streams are closed after every task whatever its outcome, including when
                // the input opened but a later step failed.
                if (message != null) message.Close();
                if (detached != null) detached.Close();

                Settings.Trace(String.Format("[{0}] | [{1}] - [task.InputFile = {2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(),task.InputFile));
            }

                // Runs once after the loop, also after an abort break, with the overall result.
                InvokeProceedFinished(pr);

            Settings.Trace(String.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
        }

        /// <summary>
        /// Sets the marker cell of each row added through AddFile. A detached task gets the empty
        /// icon and an attached one gets the paperclip, with the flag kept in Tag.
        /// </summary>
        void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            FileData_CoSign task = null;

            // The linear search stops at the first task whose ID equals the entry's. task stays
            // null only when Context.Tasks is empty.
            for (int i = 0; i < Context.Tasks.Count; ++i)
            {
                task = Context.Tasks[i];

                if (task.ID == FileEntry.ID)
                {
                    break;
                }
            }

            if (task == null)
            {
                throw new Exception(CryptoClient.Properties.Resources.TaskIsNull);
            }

            FileEntry.Row.Cells["Column_Detached"].Value = task.Detached ? CryptoClient.Properties.Resources.EmptyIcon : CryptoClient.Properties.Resources.sc_PapaerClip;
            FileEntry.Row.Cells["Column_Detached"].ToolTipText = task.Detached ? CryptoClient.Properties.Resources.Verify_Files_Detached_ToolTipText : CryptoClient.Properties.Resources.Verify_Files_Attached_ToolTipText;
            FileEntry.Row.Cells["Column_Detached"].Tag = task.Detached;
        }

        public CoSign_Analysis()
        {
        }
    }
}
