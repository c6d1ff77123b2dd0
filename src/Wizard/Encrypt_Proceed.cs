/*
 * Runs encryption for every queued file and fills the progress page's grids. LoadTasks lists each
 * task's input and output file and shows the shared recipient certificates. DoProceed walks the
 * tasks in order: it opens the input, creates the output wrapped in Base64BinaryStream (Base64 or
 * binary per the shared FileData_Encrypt.Base64 flag), and calls CMS.Encrypt with the shared
 * certificate list. Each stage runs only while the task's result state is still None, so the first
 * failure skips the rest and records a message. Streams are closed after each task, output from
 * failed or aborted tasks is deleted, and the overall result is reported once at the end.
 */
using System;
using System.IO;
using SPS.Crypto;
using SPS.UI.WinForms;

namespace CryptoClient.Wizard
{
	public class Encrypt_Proceed : Base_Proceed<FileData_Encrypt>
	{
		protected override void LoadTasks()
		{
			// Trace lines mark entry with >, exit with <, and per-task lines with |.
			CryptoClient.Settings.Trace(
				string.Format(
					"[{0}] > [{1}] - ",
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
					System.Reflection.MethodBase.GetCurrentMethod().ToString() ) );

			this.filesGrid.Column_InputFile.HeaderText = CryptoClient.Properties.Resources.Base_Files_Column_InputFile_HeaderText;
			this.filesGrid.Column_InputFile.ToolTipText = CryptoClient.Properties.Resources.Base_Files_Column_InputFile_HeaderText;
			this.filesGrid.Column_Length.HeaderText = CryptoClient.Properties.Resources.Base_Files_Column_Length_HeaderText;
			this.filesGrid.Column_Length.ToolTipText = CryptoClient.Properties.Resources.Base_Files_Column_Length_ToolTipText;
			this.filesGrid.Column_OutputFile.HeaderText = CryptoClient.Properties.Resources.Encrypt_File;
			this.filesGrid.Column_OutputFile.ToolTipText = CryptoClient.Properties.Resources.Encrypt_File;

			foreach ( FileData_Encrypt task in this.Context.Tasks )
			{
				// Each task becomes one grid row keyed by its ID, with its output path in the
				// output column.
				this.filesGrid.AddFile( task.ID, task.InputFile, new FilesGrid.CellText( false, task.OutputFile ) );
			}

			this.certificatesGrid.Certificates = FileData_Encrypt.Certificates;

			CryptoClient.Settings.Trace(
				string.Format(
					"[{0}] < [{1}] - ",
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
					System.Reflection.MethodBase.GetCurrentMethod().ToString() ) );
		}

		protected override void DoProceed()
		{
			CryptoClient.Settings.Trace(
				string.Format(
					"[{0}] > [{1}] - ",
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
					System.Reflection.MethodBase.GetCurrentMethod().ToString() ) );

			// The overall result starts as OK and only an abort in this loop changes it; per-file
			// errors stay on each task's own result.
			ProceedResult proceedResult = new ProceedResult( ProceedState.OK, CryptoClient.Properties.Resources.AllDone );

			DateTime dateTimeStart;
			FileStream inputStream;
			Base64BinaryStream outputStream;

			foreach ( FileData_Encrypt task in this.Context.Tasks )
			{
				CryptoClient.Settings.Trace(
					string.Format(
						"[{0}] | [{1}] - [task.InputFile = {2}]",
						System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
						System.Reflection.MethodBase.GetCurrentMethod().ToString(),
						task.InputFile ) );

				dateTimeStart = DateTime.Now;

				// An abort request, or a false return from InvokeUpdateTaskProgress, ends the
				// whole loop. The current task only gets its elapsed time, and later tasks are
				// left untouched.
				if ( this.Abort || !this.InvokeUpdateTaskProgress( task ) )
				{
					proceedResult.State = ProceedState.Abort;
					task.ProceedTime = DateTime.Now - dateTimeStart;
					break;
				}

				inputStream = null;
				// A task whose state is not None on arrival is skipped at every stage, apart from
				// timing and tracing.
				if ( task.Result.State == ProceedState.None )
				{
					try
					{
						inputStream = new FileStream( task.InputFile, FileMode.Open, FileAccess.Read );
					}
					catch ( Exception ex )
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message =
							string.Format(
								CryptoClient.Properties.Resources.Encrypt_Proceed_InputFileError,
								ex.Message );
					}
				}

				outputStream = null;
				if ( task.Result.State == ProceedState.None )
				{
					try
					{
						// FileMode.Create overwrites an existing output file.
						outputStream = new Base64BinaryStream(
							new FileStream( task.OutputFile, FileMode.Create, FileAccess.Write ),
							( ( FileData_Encrypt.Base64 ) ?
								Base64BinaryStream.ConvertType.ToBase64 : Base64BinaryStream.ConvertType.ToBinary ) );
					}
					catch ( Exception ex )
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message = string.Format(
							CryptoClient.Properties.Resources.Encrypt_Proceed_OutputFileError,
							task.OutputFile,
							ex.Message );
					}
				}

				if ( task.Result.State == ProceedState.None )
				{
					try
					{
						// Progress goes through InvokeUpdateFileProgress. An
						// OperationCanceledException marks only this task as aborted and clears
						// Pass, and the loop continues with the next file.
						CMS.Encrypt( FileData_Encrypt.Certificates, inputStream, outputStream, this.InvokeUpdateFileProgress );

						task.Result.State = ProceedState.OK;
						task.Result.Message =
							string.Format(
								CryptoClient.Properties.Resources.Proceed_OK_ResultSavedInFile,
								task.OutputFile );
					}
					catch ( System.OperationCanceledException )
					{
						task.Result.State = ProceedState.Abort;
						task.Result.Message = string.Format( CryptoClient.Properties.Resources.Proceed_Pass );

						this.Pass = false;
					}
					catch ( Exception ex )
					{
						task.Result.State = ProceedState.Error;
						task.Result.Message =
							string.Format(
							CryptoClient.Properties.Resources.Proceed_Error,
							ex.Message );
					}
				}

				// Both streams are closed before the delete so that the output file is not held
				// open. A failed delete is ignored and leaves the partial file behind.
				if ( inputStream != null )
				{
					inputStream.Close();
				}
				if ( outputStream != null )
				{
					outputStream.Close();

					if ( task.Result.State == ProceedState.Abort ||
						task.Result.State == ProceedState.Error )
					{
						try
						{
							File.Delete( task.OutputFile );
						}
						catch
						{
						}
					}
				}

				// Elapsed time covers opening, encrypting and cleanup.
				task.ProceedTime = DateTime.Now - dateTimeStart;

				// A time under one whole second is traced as one second instead of zero.
				CryptoClient.Settings.Trace(
					string.Format(
						"[{0}] | [{1}] - [task.InputFile = {2}], [task.ProceedTime = {3}], [task.Result.State = {4}], [task.Result.Message = {5}]",
						System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
						System.Reflection.MethodBase.GetCurrentMethod().ToString(),
						task.InputFile,
						TimeSpanRoutines.ToString( ( ( int ) task.ProceedTime.TotalSeconds == 0 ) ? new TimeSpan( 0, 0, 1 ) : task.ProceedTime, "HH:mm:ss" ),
						EnumRoutines.GetVariantName( task.Result.State ),
						task.Result.Message ) );
			}

			// Called once after the loop, including after a break caused by an abort.
			this.InvokeProceedFinished( proceedResult );

			CryptoClient.Settings.Trace(
				string.Format(
					"[{0}] < [{1}] - ",
					System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString(),
					System.Reflection.MethodBase.GetCurrentMethod().ToString() ) );
		}
	}
}
