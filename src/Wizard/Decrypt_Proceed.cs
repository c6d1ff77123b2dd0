/*
 * Decrypts each queued file of the wizard. Each task's input is read through a Base64BinaryStream
 * that converts it to binary, passed with the task's certificate to SPS.Crypto.CMS.Decrypt, and
 * written to the task's output file, with the outcome stored in task.Result. DoProceed does the
 * work and reports to the base class through InvokeUpdateTaskProgress, InvokeUpdateFileProgress
 * and InvokeProceedFinished. LoadTasks fills the file grid with one row per task, adding a
 * certificate column and hiding the certificates area. Each stage of a task runs only while its
 * Result.State is still None, so a task already marked on entry is skipped but still timed and
 * traced.
 */
using System;
using System.Windows.Forms;
using SPS.Crypto;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
	/// <summary>
	/// Implements the decryption proceed.
	/// </summary>
	public class Decrypt_Proceed : Base_Proceed<FileData_Decrypt>
	{
		/// <summary>
		/// Implements the wizard procceed.
		/// </summary>
		protected override void DoProceed()
		{
			Settings.Trace(string.Format("[{0}] > [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

			// The overall result starts as OK and changes only to Abort when the loop is stopped;
			// failures of single tasks stay in their own task.Result and do not alter it.
			ProceedResult ProceedResult = new ProceedResult(ProceedState.OK, Resources.AllDone);

			foreach (FileData_Decrypt task in Context.Tasks)
			{
				Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}]", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString(), task.InputFile));

				DateTime StartTime = DateTime.Now;

				// Checked before any file is opened: the Abort flag or a false return from
				// InvokeUpdateTaskProgress ends the whole run, the remaining tasks keep their
				// current state, and only this task gets a near-zero ProceedTime.
				if (Abort || !InvokeUpdateTaskProgress(task))
				{
					ProceedResult.State = ProceedState.Abort;

					task.ProceedTime = DateTime.Now - StartTime;

					break;
				}

				System.IO.FileStream InputFile = null;

				// The three stages each repeat this None check, so the first Error stops the later
				// stages for this task; e.g. an unreadable input leaves OutputFile null, so no
				// output is created or deleted.
				if (task.Result.State == ProceedState.None)
				{
					try
					{
						InputFile = new System.IO.FileStream(task.InputFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					}
					catch (Exception ex)
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message = string.Format(Resources.Decrypt_Proceed_InputFileError, ex.Message);
					}
				}

				System.IO.FileStream OutputFile = null;

				if (task.Result.State == ProceedState.None)
				{
					try
					{
						OutputFile = new System.IO.FileStream(task.OutputFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
					}
					catch (Exception ex)
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message = string.Format(Resources.Decrypt_Proceed_OutputFileError, task.OutputFile, ex.Message);
					}
				}

				if (task.Result.State == ProceedState.None)
				{
					try
					{
						// The input is read through a converter to binary form before CMS
						// decryption, and the progress delegate lets the decryption report
						// per-file progress.
						Base64BinaryStream base64InputFile = new Base64BinaryStream(InputFile, Base64BinaryStream.ConvertType.ToBinary);

						SPS.Crypto.CMS.Decrypt(task.Certificate, base64InputFile, OutputFile, new SPS.Crypto.CMS.ProgressNotifier(this.InvokeUpdateFileProgress));

						base64InputFile.Close();

						task.Result.State = ProceedState.OK;
						task.Result.Message = string.Format(Resources.Proceed_OK_ResultSavedInFile, task.OutputFile);
					}
					catch (OperationCanceledException)
					{
						// An OperationCanceledException marks only this task as aborted and clears
						// Pass; the loop still moves on, and the check at its top decides whether
						// the run stops.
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

				// Both streams are closed for every outcome, and only after the result is known,
				// so the output can then be deleted below.
				if (InputFile != null) { InputFile.Close(); }

				if (OutputFile != null)
				{
					OutputFile.Close();

					if (task.Result.State == ProceedState.Abort || task.Result.State == ProceedState.Error)
					{
						// If abortion was occurred we have to delete the incomplete output file.

						try { System.IO.File.Delete(task.OutputFile); }
						catch { }
					}
				}

				task.ProceedTime = DateTime.Now - StartTime;

				// For the trace only, a duration under one whole second is shown as one second,
				// e.g. 0.4 s is logged as 00:00:01; the stored ProceedTime is unchanged.
				Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}], [task.ProceedTime = {3}], [task.Result.State = {4}], [task.Result.Message = {5}]", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString(), task.InputFile, TimeSpanRoutines.ToString(((int)task.ProceedTime.TotalSeconds) == 0 ? new TimeSpan(0, 0, 1) : task.ProceedTime, @"HH:mm:ss"), EnumRoutines.GetVariantName(task.Result.State), task.Result.Message));
			}

			// Reached after a normal end and after a break alike, so the base class gets the final
			// result in both cases.
			InvokeProceedFinished(ProceedResult);

			Settings.Trace(string.Format("[{0}] < [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));
		}

		/// <summary>
		/// Loads the tasks.
		/// </summary>
		protected override void LoadTasks()
		{
			Settings.Trace(string.Format("[{0}] > [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));

			((System.ComponentModel.ISupportInitialize)filesGrid).BeginInit();

			Column_Certificate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			Column_Certificate.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
			Column_Certificate.FillWeight = 50F;
			Column_Certificate.HeaderText = Resources.Text_Certificate;
			Column_Certificate.Name = "Column_Certificate";
			Column_Certificate.ReadOnly = true;
			Column_Certificate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			Column_Certificate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			Column_Certificate.ToolTipText = Resources.Text_Certificate;

			filesGrid.Column_InputFile.HeaderText = Resources.Encrypt_File;
			filesGrid.Column_InputFile.ToolTipText = Resources.Encrypt_File;
			filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
			filesGrid.Column_Length.ToolTipText = Resources.Decrypt_Files_Column_Length_ToolTipText;
			filesGrid.Column_OutputFile.HeaderText = Resources.Decrypt_File;
			filesGrid.Column_OutputFile.ToolTipText = Resources.Decrypt_File;

			// The column is configured on every call but added to the grid only when missing, so
			// repeated loads do not duplicate it.
			if (!filesGrid.Columns.Contains(Column_Certificate))
				filesGrid.Columns.Add(Column_Certificate);

			((System.ComponentModel.ISupportInitialize)filesGrid).EndInit();

			// Row 1 of the layout is collapsed to zero height and the certificates group hidden;
			// each task's certificate is shown in the grid column instead.
			tableLayoutPanel.RowStyles[1].SizeType = System.Windows.Forms.SizeType.Absolute;
			tableLayoutPanel.RowStyles[1].Height = 0;

			groupBox_Certificates.Visible = false;

			foreach (FileData_Decrypt task in Context.Tasks)
			{
				int index = filesGrid.AddFile(task.ID, task.InputFile, new FilesGrid.CellText(false, task.OutputFile));

				// The cell is found by the Name set on the column above and shows the CN component
				// of the certificate subject, as extracted by Helper.GetNameComponent.
				filesGrid.Rows[index].Cells["Column_Certificate"].Value = Helper.GetNameComponent(task.Certificate.Subject, "CN");
			}

			Settings.Trace(string.Format("[{0}] < [{1}] - ", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(), System.Reflection.MethodBase.GetCurrentMethod().ToString()));
		}

		/// <summary>
		/// Created once per page instance and reused across LoadTasks calls, which is why it is
		/// added to the grid only when not already present.
		/// </summary>
		private System.Windows.Forms.DataGridViewTextBoxColumn Column_Certificate = new System.Windows.Forms.DataGridViewTextBoxColumn();
	}
}
