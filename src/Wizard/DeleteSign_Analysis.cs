/*
 * Analyses each file whose digital signature is to be removed, without writing any file. The input
 * is read through a Base64BinaryStream that converts it to binary, and a detached task also has
 * its source file opened. CryptoRoutines.OpenSignedMessage then fills the task's message handle,
 * issuer serials, certificates, signatures and signature statuses. DoProceed does this per task,
 * gating each stage on Result.State being None, and reports through the base class progress and
 * finish calls. LoadTasks sets up the file grid with a leading detached-marker column and
 * subscribes filesGrid_FileAddedEvent, which fills that column for each added row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SPS.Crypto;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
	/// <summary>
	/// Implement analysis of removing of a digital signature.
	/// </summary>
	public class DeleteSign_Analysis : Base_Proceed<FileData_DeleteSign>
	{
		/// <summary>
		/// Implements the wizard analysis.
		/// </summary>
		protected override void DoProceed()
		{
			Settings.Trace(string.Format("[{0}] > [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

			// Only an early stop turns this into Abort; per-task errors are kept in each
			// task.Result.
			ProceedResult AnalysisResult = new ProceedResult(ProceedState.OK, Resources.AllDone);

			foreach (FileData_DeleteSign task in Context.Tasks)
			{
				// An abort request ends the run before this task opens anything; unlike the
				// decryption step, no ProceedTime is recorded here.
				if (Abort || !InvokeUpdateTaskProgress(task))
				{
					AnalysisResult.State = ProceedState.Abort;

					break;
				}

				Base64BinaryStream InputFile = null;

				if (task.Result.State == ProceedState.None)
				{
					try
					{
						System.IO.FileStream FileStream = new System.IO.FileStream(task.InputFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);

						InputFile = new Base64BinaryStream(FileStream, Base64BinaryStream.ConvertType.ToBinary);
					}
					catch (Exception ex)
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message = string.Format(Resources.Sign_Proceed_InputFileError, ex.Message);
					}
				}

				FileStream SourceFileStream = null;

				// The source file is opened only for detached signatures, where the signed content
				// is stored apart from the signature file; for attached ones SourceFileStream
				// stays null.
				if (task.Result.State == ProceedState.None && task.Detached)
				{
					try
					{
						SourceFileStream = new System.IO.FileStream(task.SourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					}
					catch (Exception ex)
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message = string.Format(Resources.Text_OpenSourceFileError, task.InputFile, ex.Message);
					}
				}

				if (task.Result.State == ProceedState.None)
				{
					try
					{
						SortedDictionary<SPS.Crypto.CMS.Signature, CryptoRoutines.SignatureStatus> SignaturesStatus;

						// The out arguments write straight into fields of the task, and the source
						// stream is passed only for detached tasks.
						CryptoRoutines.OpenSignedMessage(InputFile, task.Detached ? SourceFileStream : null, null, out task.HCRYPTMSG, out task.IssuerSerials, out task.Certificates, out task.Signatures, out SignaturesStatus, new SPS.Crypto.CMS.ProgressNotifier(InvokeUpdateFileProgress));

						task.SignaturesStatus = SignaturesStatus;

						// OK here means the signed message was opened and read; no file has been
						// changed at this point.
						task.Result.State = ProceedState.OK;
						task.Result.Message = string.Format(Resources.Proceed_OK);
					}
					catch (OperationCanceledException)
					{
						// An OperationCanceledException marks only this task as aborted and clears
						// Pass; the next loop iteration decides whether the run stops.
						task.Result.State = ProceedState.Abort;
						task.Result.Message = string.Format(Resources.Proceed_Pass);
						Pass = false;
					}
					catch (Exception ex)
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message = string.Format(Resources.Proceed_Error, ex.Message);
					}
				}

				// Closed for every outcome, including Error and Abort; no output file is created
				// here, so nothing needs deleting.
				if (InputFile != null) { InputFile.Close(); }
				if (SourceFileStream != null) { SourceFileStream.Close(); }

				Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}]", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString(), task.InputFile));
			}

			InvokeProceedFinished(AnalysisResult);

			Settings.Trace(string.Format("[{0}] < [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));
		}

		/// <summary>
		/// Loads the tasks.
		/// </summary>
		protected override void LoadTasks()
		{
			Settings.Trace(string.Format("[{0}] > [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

			// Layout of the grid, its containers and the page is suspended while columns change
			// and resumed with ResumeLayout(false), so no layout pass runs in between.
			filesGrid.SuspendLayout();

			tableLayoutPanel.SuspendLayout();
			groupBox_Files.SuspendLayout();
			groupBox_Certificates.SuspendLayout();
			this.SuspendLayout();

			// The detached column is a fixed 25-pixel image column whose header shows the paper
			// clip and whose default cell image is EmptyIcon.
			Column_Detached.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
			Column_Detached.HeaderImage = Resources.sc_PapaerClip;
			Column_Detached.Image = Resources.EmptyIcon;
			Column_Detached.MinimumWidth = 25;
			Column_Detached.Name = "Column_Detached";
			Column_Detached.ReadOnly = true;
			Column_Detached.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			Column_Detached.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			Column_Detached.ToolTipText = Resources.Verify_Files_Column_Detached_ToolTipText;
			Column_Detached.Width = 25;

			// The detached marker is inserted as the first column (once: Back and Next show the page
			// again); its cells are filled by filesGrid_FileAddedEvent as each row is added.
			if (Column_Detached.DataGridView == null)
				filesGrid.Columns.Insert(0, this.Column_Detached);

			filesGrid.Column_InputFile.HeaderText = Resources.Sign_File;
			filesGrid.Column_InputFile.ToolTipText = Resources.Sign_File;
			filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
			filesGrid.Column_Length.ToolTipText = Resources.Verify_Files_Column_Length_ToolTipText_Attached;
			filesGrid.Column_OutputFile.HeaderText = Resources.Text_ResultFile;
			filesGrid.Column_OutputFile.ToolTipText = Resources.Text_ResultFile;

			// Subscribed (once) before the rows are added below, so every added row gets its detached
			// icon and tag.
			filesGrid.FileAddedEvent -= filesGrid_FileAddedEvent;
			filesGrid.FileAddedEvent += new FilesGrid.FileAddedDelegate(filesGrid_FileAddedEvent);
			// The same remove-then-add pattern keeps exactly one detached sort comparer on the
			// grid's SortCompare event.
			filesGrid.SortCompare -= DataGridViewsRoutines.Column_Detached_SortCompare;
			filesGrid.SortCompare += new DataGridViewSortCompareEventHandler(DataGridViewsRoutines.Column_Detached_SortCompare);

			groupBox_Certificates.Visible = false;

			// Row 1 is collapsed and the certificates group hidden, so this page shows only the
			// file grid.
			tableLayoutPanel.RowStyles[1].SizeType = System.Windows.Forms.SizeType.Absolute;
			tableLayoutPanel.RowStyles[1].Height = 0;

			groupBox_Certificates.Visible = false;

			filesGrid.ResumeLayout(false);

			tableLayoutPanel.ResumeLayout(false);
			groupBox_Files.ResumeLayout(false);
			groupBox_Certificates.ResumeLayout(false);

			this.ResumeLayout(false);

			// Existing rows are cleared first, so a repeated load does not list a task twice.
			filesGrid.Rows.Clear();
			foreach (FileData_DeleteSign task in Context.Tasks)
			{
				filesGrid.AddFile(task.ID, task.InputFile, task.InputFileSize, new FilesGrid.CellText(false, task.OutputFile));
			}

			Settings.Trace(string.Format("[{0}] < [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));
		}

		/// <summary>
		/// Kept per page instance and inserted into the grid only while its DataGridView is null.
		/// </summary>
		private DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();

		private void filesGrid_FileAddedEvent(Object Sender, FilesGrid.FileEntry FileEntry)
		{
			// The loop assigns each task before comparing IDs, so task stays null only when
			// Context.Tasks is empty, which is the case that throws.
			FileData_DeleteSign task = null;
			for (int index = 0; index < Context.Tasks.Count; index++)
			{
				if ((task = Context.Tasks[index]).ID == FileEntry.ID)
				{
					break;
				}
			}

			if (task == null) { throw new Exception(Resources.TaskIsNull); }

			// A detached task gets the empty icon and an attached one the paper clip, and the Tag
			// keeps the flag as a bool on the cell.
			FileEntry.Row.Cells["Column_Detached"].Value = task.Detached ? Resources.EmptyIcon : Resources.sc_PapaerClip;
			FileEntry.Row.Cells["Column_Detached"].ToolTipText = task.Detached ? Resources.Verify_Files_Detached_ToolTipText : Resources.Verify_Files_Attached_ToolTipText;
			FileEntry.Row.Cells["Column_Detached"].Tag = task.Detached;
		}
	}
}
