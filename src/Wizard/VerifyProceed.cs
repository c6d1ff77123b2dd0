/*
 * Two wizard pages for checking signed files. Verify_Proceed opens each task's file, DER or
 * Base64, through CryptoRoutines.OpenSignedMessage. For a detached signature it feeds in the data
 * file; for an attached one it receives the content. It stores the message handle, issuers,
 * certificates, signature tree and a status per signature on the task. Verify_Results then shows
 * one row per task and rates each task by walking that signature tree against its status map. Both
 * pages put an attached/detached icon column in front of their grids and reload their rows each
 * time they run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Reflection;

using SPS.UI.WinForms.Wizard.Steps;
using SPS.Crypto;
using static SPS.Crypto.CMS;
using CryptoClient.Properties;
using FilesGrid = CryptoClient.Wizard.FilesGrid;
using System.Drawing;
using System.ComponentModel;

namespace CryptoClient.Wizard
{
  public class Verify_Proceed : Base_Proceed<FileData_Verify>
  {
    private DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();

    protected override void LoadTasks()
    {
      Settings.Trace(String.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

      filesGrid.SuspendLayout();
      tableLayoutPanel.SuspendLayout();  // Обязательно перед this.groupBox_Files.SuspendLayout();
      this.groupBox_Files.SuspendLayout();
      this.groupBox_Certificates.SuspendLayout();
      this.SuspendLayout();

      // Column_Detached
      this.Column_Detached.DefaultCellStyle.BackColor = Color.FromKnownColor(KnownColor.Control);
      this.Column_Detached.HeaderImage = Resources.sc_PapaerClip;
      this.Column_Detached.Image = Resources.EmptyIcon;
      this.Column_Detached.MinimumWidth = 25;
      this.Column_Detached.Name = "Column_Detached";
      this.Column_Detached.ReadOnly = true;
      this.Column_Detached.Resizable = DataGridViewTriState.False;
      this.Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
      this.Column_Detached.ToolTipText = Resources.Verify_Files_Column_Detached_ToolTipText;
      this.Column_Detached.Width = 25;
      // Inserting at index 0 shifts every other column right, so other code must look columns up
      // by name or by the column object, not by a fixed index. LoadTasks runs on every activation:
      // the column is inserted once, the handlers are detached before they are attached, and the
      // rows are loaded afresh.
      if (Column_Detached.DataGridView == null)
        filesGrid.Columns.Insert(0, Column_Detached);

      filesGrid.Column_InputFile.HeaderText = filesGrid.Column_InputFile.ToolTipText = Resources.Sign_File;
      filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
      filesGrid.Column_Length.ToolTipText = Resources.Verify_Files_Column_Length_ToolTipText_AttachedDetached; // tooltip - длина файла без учета длины подписи
      this.filesGrid.Column_OutputFile.HeaderText = filesGrid.Column_OutputFile.ToolTipText = Resources.Verify_Files_Column_OutputFile_HeaderText;
      this.filesGrid.FileAddedEvent -= filesGrid_FileAddedEvent;
      this.filesGrid.FileAddedEvent += new FilesGrid.FileAddedDelegate(filesGrid_FileAddedEvent);
      this.filesGrid.SortCompare -= DataGridViewsRoutines.Column_Detached_SortCompare;
      this.filesGrid.SortCompare += new DataGridViewSortCompareEventHandler(DataGridViewsRoutines.Column_Detached_SortCompare);

      // Row 1 is collapsed to zero absolute height and the certificate group is hidden, so the
      // files grid gets the freed space.
      tableLayoutPanel.RowStyles[1].SizeType = SizeType.Absolute;
      tableLayoutPanel.RowStyles[1].Height = 0;
      this.groupBox_Certificates.Visible = false;


      filesGrid.ResumeLayout(false);
      tableLayoutPanel.ResumeLayout(false);  // Обязательно перед this.groupBox_Files.ResumeLayout(false );
      this.groupBox_Files.ResumeLayout(false);
      this.groupBox_Certificates.ResumeLayout(false);
      this.ResumeLayout(false);

      // Rows are rebuilt from Context.Tasks on each run. Every task must be committed, and a
      // detached task must already name its data file in OutputFile; either violation throws and
      // stops the load.
      filesGrid.Rows.Clear();
      foreach (FileData_Verify task in this.Context.Tasks)
      {
        if (!task.Commited)
          throw new Exception("Verify_Proceed.LoadTasks: task.Commited = false");
        if (task.Detached && String.IsNullOrEmpty(task.OutputFile))
          throw new Exception("Verify_Proceed.LoadTasks: task.Detached && String.IsNullOrEmpty( task.OutputFile )");

        // An attached task without OutputFile leaves its content unsaved, so its output cell shows
        // a resource text instead of a path.
        if (!task.Detached && String.IsNullOrEmpty(task.OutputFile))
          this.filesGrid.AddFile(task.ID, task.InputFile, task.InputFileSize, new FilesGrid.CellText(false, Resources.Verify_Files_Column_AttachedNotSaveButton_Text));
        else
          this.filesGrid.AddFile(task.ID, task.InputFile, task.InputFileSize, new FilesGrid.CellText(false, task.OutputFile));
      }

      Settings.Trace(String.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
    }

    protected override void DoProceed()
    {
      Settings.Trace(String.Format("[{0}] > [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));

      // The overall result starts as OK and changes only when the loop is broken by an abort;
      // per-task errors stay in each task's own Result.
      ProceedResult proceedResult = new ProceedResult(ProceedState.OK, Resources.AllDone);
      DateTime start;

      foreach (FileData_Verify task in this.Context.Tasks)
      {
        Settings.Trace(String.Format("[{0}] | [{1}] - [{2}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(), "task.InputFile = " + task.InputFile));

        start = DateTime.Now;
        // Checked before each task. Abort, or a false answer from the progress update, stops the
        // whole run and leaves the later tasks in their current state.
        if (this.Abort || !InvokeUpdateTaskProgress(task))
        {
          proceedResult.State = ProceedState.Abort;
          task.ProceedTime = DateTime.Now - start;
          break;
        }

        Base64BinaryStream inputStream = null;
        // Each stage runs only while the task state is still None, so the first failure skips the
        // rest. A task that already has a state from an earlier run is skipped whole, and its
        // streams stay null.
        if (task.Result.State == ProceedState.None)
        {
          try
          {
            FileStream fs = new FileStream(task.InputFile, FileMode.Open, FileAccess.Read);
            // Base64BinaryStream with ToBinary lets DER and Base64 files be read the same way.
            inputStream = new Base64BinaryStream(fs, Base64BinaryStream.ConvertType.ToBinary);
          }
          catch (Exception exc)
          {
            task.Result.State = ProceedState.Error;
            task.Result.Message = String.Format(Resources.Sign_Proceed_InputFileError, exc.Message);
          }
        }

        FileStream outputStream = null;
        if (task.Result.State == ProceedState.None)
        {
          // OutputFile has two roles. For a detached signature it is the signed data file, opened
          // read-only. For an attached one it is where the content is written, created or
          // truncated; when it is empty, no content is saved.
          if (task.Detached)
          {
            try
            {
              outputStream = new FileStream(task.OutputFile, FileMode.Open, FileAccess.Read);
            }
            catch (Exception exc)
            {
              task.Result.State = ProceedState.Error;
              task.Result.Message = String.Format(Resources.Text_OpenSourceFileError, task.InputFile, exc.Message);
            }
          }
          else
          {
            try
            {
              if (!String.IsNullOrEmpty(task.OutputFile))
                outputStream = new FileStream(task.OutputFile, FileMode.Create, FileAccess.Write);
            }
            catch (Exception exc)
            {
              task.Result.State = ProceedState.Error;
              task.Result.Message = String.Format(Resources.Decrypt_Proceed_OutputFileError, task.OutputFile, exc.Message);
            }
          }
        }

        if (task.Result.State == ProceedState.None)
        {
          try
          {
            // The mode picks the parameter slot for outputStream: DetachedContent for detached,
            // ContentOut for attached, and null in the other slot. The out values land directly in
            // task fields, while the status map comes through a local first. Each SignatureStatus
            // is created with Status None.
            CryptoRoutines.OpenSignedMessage(inputStream, task.Detached ? outputStream : null, !task.Detached ? outputStream : null,
                                             out task.HCRYPTMSG, out task.IssuerSerials, out task.Certificates, out task.Signatures, out SortedDictionary<Signature, CryptoRoutines.SignatureStatus> signaturesStatus, new ProgressNotifier(InvokeUpdateFileProgress));
            task.SignaturesStatus = signaturesStatus;

            task.Result.State = ProceedState.OK;
            task.Result.Message = String.Format(Resources.Proceed_OK);
          }
          catch (OperationCanceledException)
          {
            task.Result.State = ProceedState.Abort;
            task.Result.Message = String.Format(Resources.Proceed_Pass);
            this.Pass = false;// Установка свойства Pass имеет смысл только в данном случае
          }
          catch (Exception exc)
          {
            // Any other failure marks only this task as Error, and the loop moves on to the next
            // task.
            task.Result.State = ProceedState.Error;
            task.Result.Message = String.Format(Resources.Proceed_Error, exc.Message);
          }
        }

        // Streams are closed after every task, whatever its outcome.
        if (inputStream != null)
          inputStream.Close();
        if (outputStream != null)
        {
          outputStream.Close();
          // On Abort or Error the attached content file is deleted, so no partial output remains.
          // A detached task's data file was only read and is kept. Delete errors are ignored.
          if (task.Result.State == ProceedState.Abort || task.Result.State == ProceedState.Error)
          {
            if (!task.Detached)
              try { File.Delete(task.OutputFile); }
              catch { ;}
          }
        }

        task.ProceedTime = DateTime.Now - start;
        // Durations under one second are traced as one second: 0.4 s truncates to 0 whole seconds
        // and is shown as 00:00:01.
        Settings.Trace(String.Format("[{0}] | [{1}] - [{2}], [{3}], [{4}], [{5}]", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString(),
                                                                                   "task.InputFile = " + task.InputFile,
                                                                                   "task.ProceedTime = " + TimeSpanRoutines.ToString((int)task.ProceedTime.TotalSeconds == 0 ? new TimeSpan(0, 0, 1) : task.ProceedTime, "HH:mm:ss"),
                                                                                   "task.Result.State = " + EnumRoutines.GetVariantName(task.Result.State),
                                                                                   "task.Result.Message = " + task.Result.Message));
      }

      InvokeProceedFinished(proceedResult);

      Settings.Trace(String.Format("[{0}] < [{1}] - ", MethodBase.GetCurrentMethod().DeclaringType.ToString(), MethodBase.GetCurrentMethod().ToString()));
    }

    /// <summary>
    /// Handler for FileAddedEvent. The task is found by the entry's ID and must be committed.
    /// </summary>
    private void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
    {
      // Find the task.
      FileData_Verify task = null;
      for (int i = 0; i < this.Context.Tasks.Count; i++)
      {
        if ((task = this.Context.Tasks[i]).ID == FileEntry.ID)
          break;
      }
      if (task == null)
        throw new Exception(Resources.TaskIsNull);

      if (!task.Commited)
        throw new Exception("Verify_Proceed.filesGrid_FileAddedEvent: task is not Commited");

      // Attached files get the paper-clip icon and detached ones an empty icon; Tag keeps the
      // Detached flag itself alongside the picture.
      FileEntry.Row.Cells["Column_Detached"].Value =  task.Detached ? Resources.EmptyIcon : Resources.sc_PapaerClip;
      FileEntry.Row.Cells["Column_Detached"].ToolTipText = task.Detached ? Resources.Verify_Files_Detached_ToolTipText : Resources.Verify_Files_Attached_ToolTipText;
      FileEntry.Row.Cells["Column_Detached"].Tag = task.Detached;
    }
  }

  /// <summary>
  /// Results page: one row per verify task with a data-file link, a folder button and an overall
  /// rating of the task's signatures.
  /// </summary>
  class Verify_Results : Base_Results<FileData_Verify>
  {
    private DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
    /// <summary>
    /// Enables Back and Finish, disables Next and shows Finish as Close. Rows are reloaded and then
    /// sorted by input file ascending, since they are added in task order.
    /// </summary>
    public override void Activate()
    {
      this.Context.Wizard.PrevButton.Enabled = true;
      this.Context.Wizard.NextButton.Enabled = false;
      this.Context.Wizard.FinishButton.Enabled = true;

      this.Context.Wizard.FinishButton.Text = Resources.Text_Close;

      this.LoadTasks();

      this.dataGridView.Sort(this.Column_InputFile, ListSortDirection.Ascending);
    }

    public override bool CanGoPreviousPage() { return true; }

    protected override void LoadTasks()
    {
      // Column_Detached
      this.Column_Detached.DefaultCellStyle.BackColor = Color.FromKnownColor(KnownColor.Control);
      this.Column_Detached.HeaderImage = Resources.sc_PapaerClip;
      this.Column_Detached.Image = Resources.EmptyIcon;
      this.Column_Detached.MinimumWidth = 25;
      this.Column_Detached.Name = "Column_Detached";
      this.Column_Detached.ReadOnly = true;
      this.Column_Detached.Resizable = DataGridViewTriState.False;
      this.Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
      this.Column_Detached.ToolTipText = Resources.Verify_Files_Column_Detached_ToolTipText;
      this.Column_Detached.Width = 25;
      if (this.Column_Detached.DataGridView == null)
        dataGridView.Columns.Insert(0, this.Column_Detached);

      // Activate calls LoadTasks every time the page is shown, so the handlers are detached before
      // they are attached and the rows are loaded afresh.
      dataGridView.CellContentClick -= dataGridView_CellContentClick;
      dataGridView.CellContentClick += new DataGridViewCellEventHandler(dataGridView_CellContentClick);
      dataGridView.CellPainting -= dataGridView_CellPainting;
      dataGridView.CellPainting += new DataGridViewCellPaintingEventHandler(dataGridView_CellPainting);
      dataGridView.Rows.Clear();

      this.Column_InputFile.HeaderText = this.Column_InputFile.ToolTipText = Resources.Sign_File;
      // Here the output column holds the source file: the data file of a detached signature, or
      // the saved content of an attached one.
      this.Column_OutputFile.HeaderText = this.Column_OutputFile.ToolTipText = Resources.Text_SourceFile;
      this.Column_OpenFolder.Visible = true;
      this.Column_OpenFolder.ToolTipText = Resources.Text_OpenSourceFileFolder;

      this.Column_ProceedTime.Visible = false;

      foreach (FileData_Verify task in this.Context.Tasks)
      {
        int index = this.dataGridView.Rows.Add();
        DataGridViewRow row = this.dataGridView.Rows[index];

        // The task ID on the row lets each row be tied back to its task after the grid is
        // re-sorted.
        row.Tag = task.ID;

        if (task.Detached)
        {
          row.Cells["Column_Detached"].Value = Resources.EmptyIcon;
          row.Cells["Column_Detached"].ToolTipText = Resources.Verify_Files_Detached_ToolTipText;
        }
        else
        {
          row.Cells["Column_Detached"].Value = Resources.sc_PapaerClip;
          row.Cells["Column_Detached"].ToolTipText = Resources.Verify_Files_Attached_ToolTipText;
        }
        row.Cells["Column_Detached"].Tag = task.Detached;
        row.Cells["Column_InputFile"].Value = task.InputFile;

        switch (task.Result.State )
        {
        case ProceedState.OK:
          DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cell = row.Cells["Column_OutputFile"] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;
          cell.Value = task.OutputFile;
          cell.LinkEnabled = true;
          // The folder tooltip is set only when there is a path to open.
          if (!String.IsNullOrEmpty(task.OutputFile))
            row.Cells["Column_OpenFolder"].ToolTipText = Resources.Text_OpenSourceFileFolder;
          
          // Task rating over the top-level signatures: 0 is OK, 1 a warning, 2 an error. A warning
          // sticks unless an error follows, and the first error ends the loop; roots rated 0, 1, 0
          // give 1, while 0, 1, 2 give 2.
          int taskState = 0; // OK
          foreach (Signature rootSignature in task.Signatures)
          {
            int t = GetTaskState(task, rootSignature);
            if (t == 1 && taskState == 0)
              taskState = 1; // warning
            else if (t == 2)
            {
              taskState = 2; // error
              break;
            }
          }

          switch (taskState)
          {
          case 0:
            row.Cells["Column_Result"].Value = Resources.Text_Success;
            break;
          case 1:
            // A warning is drawn in the error colours with a fixed text saying the certificate was
            // not checked.
            row.Cells["Column_Result"].Style.ForeColor = DataGridViewsRoutines.ErrorForeColor;
            row.Cells["Column_Result"].Style.SelectionForeColor = DataGridViewsRoutines.ErrorSelectionForeColor;
            row.Cells["Column_Result"].Value = string.Format("Сертификат не проверен");
            break;
          case 2:
            row.Cells["Column_Result"].Style.ForeColor = DataGridViewsRoutines.ErrorForeColor;
            row.Cells["Column_Result"].Style.SelectionForeColor = DataGridViewsRoutines.ErrorSelectionForeColor;
            row.Cells["Column_Result"].Value = Resources.Text_Error;
            break;
          default:
            throw new NotSupportedException();
          }
          break;
        case ProceedState.Error :
          row.Cells["Column_Result"].Style.ForeColor = DataGridViewsRoutines.ErrorForeColor;
          row.Cells["Column_Result"].Style.SelectionForeColor = DataGridViewsRoutines.ErrorSelectionForeColor;
          row.Cells["Column_Result"].Value = Resources.Text_Error;
          break;
        // An untouched task and an aborted one are both shown as aborted.
        case ProceedState.None:
        case ProceedState.Abort:
          row.Cells["Column_Result"].Style.ForeColor = DataGridViewsRoutines.ErrorForeColor;
          row.Cells["Column_Result"].Style.SelectionForeColor = DataGridViewsRoutines.ErrorSelectionForeColor;
          row.Cells["Column_Result"].Value = Resources.Text_Abort;
          break;
        default:
          throw new NotSupportedException(Resources.NotSupportedProceedState);
        }
      }
    }

    /// <summary>
    /// Return task state for sign in/sign out case
    /// </summary>
    /// <returns>0 - ok, 1 - warning (certificate is not verified, error with revocation, no revocation at all), 2 - error (can not get certificate, wrong signature data)</returns>
    private int GetTaskState(FileData_Verify Task, Signature Signature)
    {
      if (Task == null || Signature == null)
        throw new ArgumentNullException();

      // OpenSignedMessage adds an entry for every signature at every level, so a missing entry
      // means the tree and the map disagree.
      if (!Task.SignaturesStatus.TryGetValue(Signature, out CryptoRoutines.SignatureStatus signatureStatus))
        throw new Exception("Can not find SignatureStatus for signature");

      // Starting at 2 makes any signature whose Status is not OK an error, including one still at
      // None as OpenSignedMessage creates it; its children are then not visited.
      int result = 2; // error
      // Valid signature with a checked certificate: children can only lower the rating. Children
      // rated 0 and 1 give 1; a child rated 2 returns 2 at once, and later children are skipped.
      if (signatureStatus.Status == CryptoRoutines.Status.OK && signatureStatus.Certificate != null && signatureStatus.CertificateStatus == CryptoRoutines.Status.OK)
      {
        // Signature verified = OK, Signer certificate verified = OK;
        result = 0; // ok

        // Проверяем inner signatures
        foreach (Signature child in Signature.InnerSignatures)
        {
          int t = GetTaskState(Task, child);
          switch (t)
          {
          case 0: // ok
            break;
          case 1: // warning
            if (result == 0)
              result = 1;
            break;
          case 2: // error
            return 2;
          default:
            throw new NotSupportedException();
          }
        }
      }
      else if (signatureStatus.Status == CryptoRoutines.Status.OK)
      {
        // A valid signature whose certificate is missing, not checked or failed its check (revocation
        // included) gives a warning. Children can only turn the warning into an error.
        if (signatureStatus.Certificate == null || signatureStatus.CertificateStatus != CryptoRoutines.Status.OK)
        {
          // cert == null -> no revocation
          result = 1; // warning

          // Проверяем inner signatures
          foreach (Signature child in Signature.InnerSignatures)
          {
            // Under a warning, OK and warning children leave the result at 1; only an error child
            // changes it.
            int t = GetTaskState(Task, child);
            switch (t)
            {
            case 0:
              break;
            case 1: // warning
              break;
            case 2: // error
              return 2;
            default:
              throw new NotSupportedException();
            }
          }
        }
      }
      return result;
    }

    private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
    {
      // Header clicks arrive with row index -1 and are ignored.
      if (e.RowIndex < 0)
        return;

      DataGridViewRow row = dataGridView.Rows[e.RowIndex];
      FileData_Verify task = this.GetTask(row) as FileData_Verify;

      // Only successful tasks with a file path react; an attached task with unsaved content has
      // nothing to open.
      if (task.Result.State != ProceedState.OK || String.IsNullOrEmpty(task.OutputFile))
        return;

      if (e.ColumnIndex == this.Column_OutputFile.Index)
      {
        Control control = sender as Control;
        if (control != null)
        {
          // Mouse capture is taken from the grid before the shell starts another program.
          control.Capture = false;
          try
          {
            // Open output file via OS method.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = task.OutputFile;
            psi.UseShellExecute = true;
            // UseShellExecute opens the file with its associated program. If that throws, the
            // open-with dialog is tried, and its errors are ignored.
            Process.Start(psi);
          }
          catch
          {
            // There is no appropriate command for executing a file.
            // Open dialog with the list of all applications including all users applications in HKClassesRoot(all OS documents and extension information)).
            try { FileRoutines.OpenWithDialog(task.OutputFile); }
            catch { ;}
          }
        }
      }

      if (e.ColumnIndex == this.Column_OpenFolder.Index)
      {
        ProcessStartInfo info = null;
        try
        {
          try
          {
            // Explorer is run directly with /select, so its folder opens with the file
            // highlighted; start errors are ignored.
            info = new ProcessStartInfo("Explorer");
            info.UseShellExecute = false;
            info.Arguments = "/select,\"" + task.OutputFile + "\"";
            Process.Start(info);
          }
          catch
          {
          }
        }
        finally
        {
          if (info != null)
            info = null;
        }
      }
    }

    private void dataGridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
      if (e.RowIndex < 0)
        return;

      // For rows without an output path, the open-folder cell is drawn with background, selection
      // or border, and focus only, leaving out the cell content. Handled stops the default
      // painting.
      if (e.ColumnIndex == this.Column_OpenFolder.Index && String.IsNullOrEmpty(this.dataGridView.Rows[e.RowIndex].Cells["Column_OutputFile"].Value as string))
      {
        // Just draw selection border
        e.Paint(e.ClipBounds, DataGridViewPaintParts.Background |
                              ((e.State & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected ? DataGridViewPaintParts.SelectionBackground : DataGridViewPaintParts.Border) |
                              DataGridViewPaintParts.Focus |
                              DataGridViewPaintParts.Border
        );
        e.Handled = true;
      }
    }

    protected override void ShowInfo(DataGridViewRow Row)
    {
      base.ShowInfo(null);
    }
  }
}
