/*
 * Runs the signing step of a wizard. It fills the files and certificates grids, then on the first
 * CanGoNextPage call disables navigation and starts a background thread that signs each queued
 * file. For each task, DoProceed opens the input through a hashing stream, builds an output chain
 * (file, optional zip entry, base64 or binary conversion) and passes both to CryptoRoutines.Sign,
 * with progress and PIN callbacks. A file counts double in the progress totals when an attached
 * signature also uses timestamps or CAdES settings. Each task keeps its own result, and outputs of
 * failed or aborted tasks are deleted.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

using ICSharpCode.SharpZipLib.Zip;

using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;

using SPS.Crypto;
using SPS.UI.WinForms.Wizard;
using SPS.UI.WinForms;
using SPS.Cards;

using CryptoClient.Properties;


namespace CryptoClient.Wizard
{
  public class Sign_Proceed : Base_Proceed<FileData_Sign>
  {
    /// <summary>
    /// Adds one grid row per task with its planned output file, then shows the static signing
    /// certificates shared by all tasks.
    /// </summary>
    protected override void LoadTasks()
    {
      Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

      filesGrid.Column_InputFile.HeaderText = Resources.Base_Files_Column_InputFile_HeaderText;
      filesGrid.Column_InputFile.ToolTipText = Resources.Base_Files_Column_InputFile_HeaderText;

      filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
      filesGrid.Column_Length.ToolTipText = Resources.Base_Files_Column_Length_ToolTipText;

      filesGrid.Column_OutputFile.HeaderText = Resources.Sign_File;
      filesGrid.Column_OutputFile.ToolTipText = Resources.Sign_File;

      foreach (FileData_Sign file in Context.Tasks)
        filesGrid.AddFile(file.ID, file.InputFile, new FilesGrid.CellText(false, file.OutputFile));

      certificatesGrid.Certificates = FileData_Sign.Certificates;

      Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));
    }

    public override bool CanGoNextPage()
    {
      Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

      // Work starts only while Proceeded is false; the method returns Proceeded, so the page does
      // not advance until it becomes true.
      if (!Proceeded)
      {
        Context.Wizard.PrevButton.Enabled = false;
        Context.Wizard.NextButton.Enabled = false;
        Context.Wizard.FinishButton.Enabled = false;

        button_Pass.Enabled = true;
        button_Abort.Enabled = true;

        // Example: a detached 10 MB file adds 10 MB, while an attached one with a TSA set adds 20
        // MB; empty files add nothing. DoUpdateTaskProgress must use the same rule, or progress
        // will not end at AllFilesLength.
        foreach (FileData_Sign task in Context.Tasks)
          if (task.InputFileSize > 0)
            if (FileData_Sign.Detached || (FileData_Sign.CAdES_ConnectionSettings == null && FileData_Sign.MessageTimestamp_TSA == null && FileData_Sign.SignatureTimestamp_TSA == null))
              AllFilesLength += task.InputFileSize;
            else
              AllFilesLength += task.InputFileSize * 2;

        // Both flags are cleared before the thread starts, so flags left from an earlier run
        // cannot stop the new one.
        Pass = false;
        Abort = false;

        // DoProceed runs off the UI thread, so it reaches the UI only through the Invoke helpers.
        System.Threading.Thread threadProceed = new System.Threading.Thread(DoProceed);
        threadProceed.Start();
      }

      Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));
      return Proceeded;
    }

    /// <summary>
    /// Called before each task starts. It first adds the previous task's length to AllFilesDone,
    /// then sets CurrentFileLength for this task with the doubling rule from CanGoNextPage.
    /// Example: after a doubled 5 MB file, AllFilesDone grows by 10 MB. A false return means abort.
    /// </summary>
    protected override bool DoUpdateTaskProgress(FileData Task)
    {
      Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

      FileData_Sign file = Task as FileData_Sign;

      AllFilesDone += CurrentFileLength;

      if (file != null)
      {
        if (FileData_Sign.Detached || (FileData_Sign.CAdES_ConnectionSettings == null && FileData_Sign.MessageTimestamp_TSA == null && FileData_Sign.SignatureTimestamp_TSA == null))
          CurrentFileLength = file.InputFileSize;
        else
          CurrentFileLength = file.InputFileSize * 2;

        label_FileName.Text = file.InputFile;
      }
      else
      {
        CurrentFileLength = Task.InputFileSize;
        label_FileName.Text = Task.InputFile;
      }

      Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

      return !Abort;
    }


    protected override void DoProceed()
    {
      Settings.Trace(string.Format("[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));

      // ResultTotal changes only when the loop is aborted; per-file errors are kept only in each
      // task's Result.
      ProceedResult ResultTotal = new ProceedResult(ProceedState.OK, "All Done");

      foreach (FileData_Sign task in Context.Tasks)
      {

        Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}]", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString(), task.InputFile));

        DateTime StartTime = DateTime.Now;

        // On abort the loop breaks, so the remaining tasks keep their current state.
        if (Abort || !InvokeUpdateTaskProgress(task))
        {
          ResultTotal.State = ProceedState.Abort;
          task.ProceedTime = DateTime.Now - StartTime;
          break;
        }

        HashDataStream inputStream = null;
        // Each stage runs only while the state is still None. A failed input open skips output
        // creation and signing, and a task that already has a result is skipped entirely.
        if (task.Result.State == ProceedState.None)
          try
          {
            // In TokenGostMode the hashing stream gets an empty certificate collection instead of
            // the configured certificates.
            if (FileData_Sign.TokenGostMode)
              inputStream = new HashDataStream(new FileStream(task.InputFile, FileMode.Open, FileAccess.Read), new X509Certificate2Collection());
            else
              inputStream = new HashDataStream(new FileStream(task.InputFile, FileMode.Open, FileAccess.Read), FileData_Sign.Certificates);
          }
          catch (Exception ex)
          {
            task.Result.State = ProceedState.Error;
            task.Result.Message = string.Format(Resources.Sign_Proceed_InputFileError, ex.Message);
          }

        Stream outputStream = null;
        if (task.Result.State == ProceedState.None)
          try
          {
            outputStream = new FileStream(task.OutputFile, FileMode.Create, FileAccess.Write);

            // Only attached signatures are zipped. The single entry is named after the output file
            // without its extension, and Zip64 is off.
            if (!FileData_Sign.Detached && FileData_Sign.Zip)
            {
              ZipOutputStream zipStream = new ZipOutputStream(outputStream);
              zipStream.UseZip64 = UseZip64.Off;
              zipStream.PutNextEntry(new ZipEntry(Path.GetFileNameWithoutExtension(task.OutputFile)));
              outputStream = zipStream;
            }

            // The converter is the outermost stream, so signature bytes are converted before they
            // reach the zip or the file.
            outputStream = new Base64BinaryStream(outputStream, FileData_Sign.Base64 ? Base64BinaryStream.ConvertType.ToBase64 : Base64BinaryStream.ConvertType.ToBinary);
          }
          catch (Exception ex)
          {
            task.Result.State = ProceedState.Error;
            task.Result.Message = string.Format(Resources.Sign_Proceed_OutputFileError, task.OutputFile, ex.Message);
          }

        if (task.Result.State == ProceedState.None)
        {
          try
          {
            // The hook is a static CMS member, so it is cleared in finally even when Sign throws.
            if (FileData_Sign.SignerLocation)
              CMS.SignedAttibutesPreprocess = AddSignerLocation;

            CryptoRoutines.Sign(inputStream, outputStream, FileData_Sign.Detached, FileData_Sign.Certificates, FileData_Sign.X509IncludeOption, FileData_Sign.MessageTimestamp_TSA, FileData_Sign.SignatureTimestamp_TSA, FileData_Sign.CAdES_ConnectionSettings, InvokeUpdateFileProgress, FileData_Sign.TokenGostMode, InvokeEnterPin);

            task.Result.State = ProceedState.OK;

            task.Result.Message = string.Format(Resources.Proceed_OK_ResultSavedInFile, task.OutputFile);
          }
          catch (OperationCanceledException)
          {
            // Raised when the PIN dialog is cancelled: only this task is marked Abort, the loop
            // goes on with the next task, and Pass is cleared.
            task.Result.State = ProceedState.Abort;
            task.Result.Message = string.Format(Resources.Proceed_Pass);
            Pass = false;
          }
          catch (Exception ex)
          {
            task.Result.State = ProceedState.Error;
            task.Result.Message = string.Format(Resources.Proceed_Error, ex.Message);
          }
          finally
          {
            if (FileData_Sign.SignerLocation)
              CMS.SignedAttibutesPreprocess = null;
          }
        }

        if (inputStream != null)
          inputStream.Close();

        if (outputStream != null)
        {
          // The output is closed before the delete below, so the file is not still held open.
          outputStream.Close();

          if (task.Result.State == ProceedState.Abort || task.Result.State == ProceedState.Error)
            try
            {
              File.Delete(task.OutputFile); // Обрезанные / поврежденные данные нам не нужны
            }
            catch { }
        }

        task.ProceedTime = DateTime.Now - StartTime;


        // Runs shorter than one second are logged as one second.
        Settings.Trace(string.Format("[{0}] | [{1}] - [task.InputFile = {2}], [task.ProceedTime = {3}], [task.Result.State = {4}], [task.Result.Message = {5}]", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString(), task.InputFile, TimeSpanRoutines.ToString((int)(task.ProceedTime.TotalSeconds) == 0 ? new TimeSpan(0, 0, 1) : task.ProceedTime, "HH:mm:ss"), EnumRoutines.GetVariantName(task.Result.State), task.Result.Message));
      }

      InvokeProceedFinished(ResultTotal);

      Settings.Trace(string.Format("[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod().DeclaringType.ToString(), MethodInfo.GetCurrentMethod().ToString()));
    }

    /// <summary>
    /// Installed as CMS.SignedAttibutesPreprocess. It takes the encoded signed attributes and
    /// returns them with the signer location from the static FileData_Sign settings added.
    /// </summary>
    public static byte[] AddSignerLocation(byte[] Attibutes)
    {
      return CMS.AddSignerLocation(Attibutes
        , FileData_Sign.SignerLocation_Country
        , FileData_Sign.SignerLocation_Locality
        , FileData_Sign.SignerLocation_PostalAddress);
    }

    /// <summary>
    /// Shows the EnterPin dialog on the UI thread, owned by this page, and returns the typed PIN.
    /// Cancelling becomes OperationCanceledException, which DoProceed records as Abort for the
    /// current task.
    /// </summary>
    private string InvokeEnterPin(string serial, bool repeat)
    {
      // Mono's Invoke wraps what the delegate throws, so the cancel is thrown here, out of Invoke.
      string pin = (string)Invoke((CryptoRoutines.EnterPinDelegate)delegate(string s, bool r)
      {
        EnterPin enterPin = new EnterPin(s, r);
        if (enterPin.ShowDialog(this) == DialogResult.OK)
          return enterPin.Pin;
        else
          return null;
      }, serial, repeat);
      // Null means the dialog did not close with OK.
      if (pin == null)
        throw new OperationCanceledException();
      return pin;
    }

  }
}
