/*
 * Countersigns the file of each wizard task on a background thread and reports progress and a
 * result for every file back to the wizard page. LoadTasks fills the files grid with one row per
 * task, plus an extra first column that shows whether the signature is detached. When the run has
 * not happened yet, CanGoNextPage disables navigation, sums the expected work in bytes, resets
 * Pass and Abort and starts DoProceed on a new thread. DoProceed handles the tasks in order and
 * calls InvokeUpdateTaskProgress before each file, so DoUpdateTaskProgress can advance the byte
 * counters and check Abort. It opens the streams, hands them to CryptoRoutines.CoSign and ends
 * with InvokeProceedFinished.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using CryptoClient.Wizard;

namespace CryptoClient.Wizard {
	public class CoSign_Proceed : Base_Proceed<FileData_CoSign> {
		/// <summary>
		/// One column instance per page, so the DataGridView check below can tell whether it is
		/// already in the grid.
		/// </summary>
		DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();

		#region Override
		protected override void LoadTasks() {
			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] > [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE

			filesGrid.SuspendLayout();
			tableLayoutPanel.SuspendLayout();
			groupBox_Files.SuspendLayout();
			groupBox_Certificates.SuspendLayout();
			SuspendLayout();

			Column_Detached.DefaultCellStyle.BackColor = SystemColors.Control;
			Column_Detached.HeaderImage = Properties.Resources.sc_PapaerClip;
			Column_Detached.Image = Properties.Resources.EmptyIcon;
			Column_Detached.MinimumWidth = 25;
			Column_Detached.Name = "Column_Detached";
			Column_Detached.ReadOnly = true;
			Column_Detached.Resizable = DataGridViewTriState.False;
			Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
			Column_Detached.ToolTipText = Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
			Column_Detached.Width = 25;
			// The extra column goes first, before the grid rows are added, because
			// filesGrid_FileAddedEvent fills its cells by name. LoadTasks runs on every activation
			// (Back and Next again): the column is inserted once, the handlers are detached before
			// they are attached, and the rows are loaded afresh.
			if (Column_Detached.DataGridView == null)
				filesGrid.Columns.Insert(0, Column_Detached);

			filesGrid.Column_InputFile.HeaderText = Properties.Resources.Sign_File;
			filesGrid.Column_InputFile.ToolTipText = Properties.Resources.Sign_File;
			filesGrid.Column_Length.HeaderText = Properties.Resources.Base_Files_Column_Length_HeaderText;
			filesGrid.Column_Length.ToolTipText = Properties.Resources.Verify_Files_Column_Length_ToolTipText_Attached;
			filesGrid.Column_OutputFile.HeaderText = Properties.Resources.Text_ResultFile;
			filesGrid.Column_OutputFile.ToolTipText = Properties.Resources.Text_ResultFile;
			filesGrid.FileAddedEvent -= filesGrid_FileAddedEvent;
			filesGrid.FileAddedEvent += filesGrid_FileAddedEvent;
			filesGrid.SortCompare -= DataGridViewsRoutines.Column_Detached_SortCompare;
			filesGrid.SortCompare += DataGridViewsRoutines.Column_Detached_SortCompare;

			filesGrid.ResumeLayout(false);
			tableLayoutPanel.ResumeLayout(false);
			groupBox_Files.ResumeLayout(false);
			groupBox_Certificates.ResumeLayout(false);
			ResumeLayout(false);

			// Each AddFile raises FileAddedEvent, which fills the Column_Detached cell of the new
			// row.
			filesGrid.Rows.Clear();
			foreach (FileData_CoSign Task in Context.Tasks) {
				filesGrid.AddFile(Task.ID, Task.InputFile, Task.InputFileSize, new FilesGrid.CellText(false, Task.OutputFile));
			}
			// The certificate list is the static set on FileData_CoSign that is shared by all
			// tasks, not one per file.
			certificatesGrid.Certificates = FileData_CoSign.CoSignCertificates;

			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] < [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE
		}

		/// <summary>
		/// Returns Proceeded, which stays false until the run is done, so the first Next click
		/// starts the countersigning instead of leaving the page.
		/// </summary>
		public override bool CanGoNextPage() {
			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] > [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE

			if (!Proceeded) {
				Context.Wizard.PrevButton.Enabled = false;
				Context.Wizard.NextButton.Enabled = false;
				Context.Wizard.FinishButton.Enabled = false;

				button_Pass.Enabled = true;
				button_Abort.Enabled = true;

				foreach (FileData_CoSign Task in Context.Tasks) {
					// Empty files add nothing. An attached file counts twice when CAdES settings
					// or either TSA is set, so 1000 bytes with a signature TSA adds 2000, but 1000
					// if it is detached. DoUpdateTaskProgress uses the same rule, so the totals
					// match.
					if (Task.InputFileSize > 0) {
						if (Task.Detached || (FileData_CoSign.CAdES_ConnectionSettings == null && FileData_CoSign.MessageTimestamp_TSA == null && FileData_CoSign.SignatureTimestamp_TSA == null)) {
							AllFilesLength += Task.InputFileSize;
						} else {
							AllFilesLength += 2 * Task.InputFileSize;
						}
					}
				}

				Pass = false;
				Abort = false;
				Thread thread = new Thread(DoProceed);
				thread.Start();
			}

			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] < [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE

			return Proceeded;
		}

		protected override bool DoUpdateTaskProgress(FileData Task) {
			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] > [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE

			FileData_CoSign CoSignTask = Task as FileData_CoSign;
			// The length set for the previous file is counted as done before the new one replaces
			// it, so each call moves the finished-bytes counter one file forward.
			AllFilesDone += CurrentFileLength;
			if (CoSignTask != null) {
				if (CoSignTask.Detached || (FileData_CoSign.CAdES_ConnectionSettings == null && FileData_CoSign.MessageTimestamp_TSA == null && FileData_CoSign.SignatureTimestamp_TSA == null)) {
					CurrentFileLength = CoSignTask.InputFileSize;
				} else {
					CurrentFileLength = 2 * CoSignTask.InputFileSize;
				}
				
				label_FileName.Text = CoSignTask.InputFile;
			} else {
				CurrentFileLength = Task.InputFileSize;
				label_FileName.Text = Task.InputFile;
			}

			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] < [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE

			// Returning false tells DoProceed to mark the run aborted and skip this file.
			return !Abort;
		}

		/// <summary>
		/// Runs on the worker thread started by CanGoNextPage and reaches the UI only through the
		/// Invoke helpers.
		/// </summary>
		protected override void DoProceed() {
			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] > [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE

			// The overall result stays OK unless an abort is met. Per-file errors are kept only in
			// each task's own Result.
			ProceedResult Result = new ProceedResult(ProceedState.OK, Properties.Resources.AllDone);
			foreach (FileData_CoSign Task in Context.Tasks) {
				Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] | [" + MethodBase.GetCurrentMethod().ToString() + "] - " + "[task.InputFile = " + Task.InputFile + "]"); //TRACE

				DateTime StartTime = DateTime.Now;
				// Only files that CoSign_Analysis opened (state OK) are countersigned; each is
				// reset to None first, files that failed there keep their error.
				if (Task.Result.State == ProceedState.OK) {
					Task.Result.State = ProceedState.None;
					// An abort marks the overall result; this file and the ones after it (Abort
					// stays set) are left in state None, not reached.
					if (Abort || !InvokeUpdateTaskProgress(Task)) {
						Result.State = ProceedState.Abort;
						Task.ProceedTime = DateTime.Now - StartTime;
						continue;
					}

					Base64BinaryStream inputStream = null;
					if (Task.Result.State == ProceedState.None) {
						try {
							// Any failure to open a stream puts the task in Error with its
							// message, and the later steps are skipped because they require state
							// None.
							FileStream f = new FileStream(Task.InputFile, FileMode.Open, FileAccess.Read);
							inputStream = new Base64BinaryStream(f, Base64BinaryStream.ConvertType.ToBinary);
						} catch (Exception Ex) {
							Task.Result.State = ProceedState.Error;
							Task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_InputFileError, Ex.Message);
						}
					}

					string outputFile = Task.OutputFile;
					Base64BinaryStream outputStream = null;
					if (Task.Result.State == ProceedState.None) {
						try {
							// For an in-place run the signature is written to a temporary file, so
							// the input can still be read while signing.
							if (Task.InputFile == Task.OutputFile) {
								outputFile = Path.GetTempFileName();
							}
							// The output is written in ToBase64 mode when FileData_CoSign.Base64
							// is set, otherwise in ToBinary mode.
							outputStream = new Base64BinaryStream(new FileStream(outputFile, FileMode.Create, FileAccess.Write), FileData_CoSign.Base64 ? Base64BinaryStream.ConvertType.ToBase64 : Base64BinaryStream.ConvertType.ToBinary);
						} catch (Exception Ex) {
							Task.Result.State = ProceedState.Error;
							Task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_OutputFileError, Task.OutputFile, Ex.Message);
						}
					}

					FileStream sourceStream = null;
					// A source file is opened only for detached signatures, because only then is
					// the signed content outside the input file.
					if (Task.Result.State == ProceedState.None && Task.Detached) {
						try {
							sourceStream = new FileStream(Task.SourceFile, FileMode.Open, FileAccess.Read);
						} catch (Exception Ex) {
							Task.Result.State = ProceedState.Error;
							Task.Result.Message = string.Format(Properties.Resources.Text_OpenSourceFileError, Task.InputFile, Ex.Message);
						}
					}

					if (Task.Result.State == ProceedState.None) {
						try {
							// CoSign reports its progress through InvokeUpdateFileProgress, and a
							// cancellation comes back as OperationCanceledException.
							CryptoRoutines.CoSign(inputStream, outputStream, sourceStream, Task.HCRYPTMSG,
													Task.Certificates, FileData_CoSign.CoSignCertificates, FileData_CoSign.X509IncludeOption, Task.Signatures, Task.CheckedSignatures,
													FileData_CoSign.MessageTimestamp_TSA, FileData_CoSign.SignatureTimestamp_TSA, FileData_CoSign.CAdES_ConnectionSettings, new ProgressNotifier(InvokeUpdateFileProgress));
							Task.Result.State = ProceedState.OK;
							Task.Result.Message = string.Format(Properties.Resources.Proceed_OK_ResultSavedInFile, Task.OutputFile);
						} catch (OperationCanceledException) {
							// A cancelled file is recorded as Abort with the pass message, and
							// Pass is cleared. Abort itself is not set here, so the next files are
							// still processed.
							Task.Result.State = ProceedState.Abort;
							Task.Result.Message = string.Format(Properties.Resources.Proceed_Pass);
							Pass = false;
						} catch (Exception Ex) {
							Task.Result.State = ProceedState.Error;
							Task.Result.Message = string.Format(Properties.Resources.Proceed_Error, Ex.Message);
						}
					}

					// The streams are closed before the output file is deleted or copied over the
					// input.
					if (inputStream != null) {
						inputStream.Close();
					}

					if (outputStream != null) {
						outputStream.Close();

						// A failed or aborted result deletes the output file (the temporary one
						// of an in-place run) so no partial signature is left behind; deletion
						// errors are ignored so the run goes on.
						if (Task.Result.State == ProceedState.Abort || Task.Result.State == ProceedState.Error) {
							//outputStream != null
							if (outputFile != Task.InputFile) {
								try {
									File.Delete(outputFile);
								} catch { }
							}
						} else if (Task.InputFile == Task.OutputFile) {
							// The input is replaced by a copy, so an input that cannot be replaced
							// stays as it was and makes the task an error.
							try {
								// The copy overwrites the input, and the temporary file is then
								// removed whether or not the copy succeeded.
								File.Copy(outputFile, Task.InputFile, true);
							} catch (Exception Ex) {
								Task.Result.State = ProceedState.Error;
								Task.Result.Message = string.Format(Properties.Resources.Sign_Proceed_OutputFileError, Task.OutputFile, Ex.Message);
							}
							try {
								File.Delete(outputFile);
							} catch { }
						}
					}

					if (sourceStream != null) {
						sourceStream.Close();
					}

					Task.ProceedTime = DateTime.Now - StartTime;

					Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] | [" + MethodBase.GetCurrentMethod().ToString() + "] - " + //TRACE
																"[task.InputFile = " + Task.InputFile + "]" + ", " +
																"[task.ProceedTime = " + TimeSpanRoutines.ToString((int)(Task.ProceedTime.TotalSeconds) == 0 ? new TimeSpan(0, 0, 1) : Task.ProceedTime, "HH:mm:ss") + "]" + ", " +
																"[task.Result.State = " + EnumRoutines.GetVariantName(Task.Result.State) + "]" + ", " +
																"[task.Result.Message = " + Task.Result.Message + "]");
				}
			}
			// Called once after all tasks, so the page gets the overall result only when the loop
			// is finished.
			InvokeProceedFinished(Result);

			Settings.Trace("[" + MethodBase.GetCurrentMethod().DeclaringType.ToString() + "] < [" + MethodBase.GetCurrentMethod().ToString() + "] - "); //TRACE
		}

		/// <summary>
		/// Finds the task with the row's ID and sets the row's Detached cell: an empty icon for a
		/// detached signature, a paper clip for an attached one. The Tag keeps the Detached flag as
		/// a bool. Throws when no task is found.
		/// </summary>
		private void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry) {
			FileData_CoSign Task = null;
			for (int i = 0; i < Context.Tasks.Count; i++) {
				Task = Context.Tasks[i];
				if (Task.ID == FileEntry.ID) {
					break;
				}
			}

			if (Task == null) {
				throw new Exception(Properties.Resources.TaskIsNull);
			}

			FileEntry.Row.Cells["Column_Detached"].Value = Task.Detached ? Properties.Resources.EmptyIcon : Properties.Resources.sc_PapaerClip;
			FileEntry.Row.Cells["Column_Detached"].ToolTipText = Task.Detached ? Properties.Resources.Verify_Files_Detached_ToolTipText : Properties.Resources.Verify_Files_Attached_ToolTipText;
			FileEntry.Row.Cells["Column_Detached"].Tag = Task.Detached;
		}
		#endregion
	}
}
