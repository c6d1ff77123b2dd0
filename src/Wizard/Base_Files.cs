/*
 * Supplies the shared file-list page of a wizard whose tasks are file records of type T, shown in
 * the grid of a ChooseFiles control. Each time the page is shown, a derived page loads its tasks
 * and the grid is sorted by input file. On Next, the grid is checked for clashing paths, turned
 * back into Context.Tasks row by row, and must then hold at least one task. Going back rebuilds
 * the tasks without blocking, and helpers build grid entries, pick output paths and find tasks by
 * ID.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CryptoClient.Properties;
using SPS.UI.WinForms.Wizard;

namespace CryptoClient.Wizard {
  public abstract class Base_Files<T> : WizardPageBase<WizardContext<T>> where T : FileData {

    private System.ComponentModel.IContainer components;
    
    public ChooseFiles chooseFiles;
    public System.Windows.Forms.CheckBox m_CheckBox_Base64;

    /// <summary>
    /// Called on every Activate before the grid is sorted, so whatever it loads ends up ordered by
    /// input file.
    /// </summary>
    protected abstract void LoadTasks();

    public override Control InitialControl { get { return Context.Wizard.NextButton; } }

    public Base_Files() {
      InitializeComponent();
    }

    /// <summary>
    /// Both buttons are enabled each time the page is shown; bad input is caught only when the
    /// wizard asks CanGoNextPage.
    /// </summary>
    public override void Activate() {
      Context.Wizard.PrevButton.Enabled = true;
      Context.Wizard.NextButton.Enabled = true;
      LoadTasks();
      chooseFiles.filesGrid.Sort(chooseFiles.filesGrid.Column_InputFile, ListSortDirection.Ascending);
    }
    
    /// <summary>
    /// With CheckForNextPage, the row's input file must exist on disk and its output must not be in
    /// error; the first failure selects the row and shows a message. Without the flag nothing is
    /// rejected: an output in error just has its text emptied.
    /// </summary>
    protected bool CheckFileEntry(FilesGrid.FileEntry FileEntry, bool CheckForNextPage) {
      if (FileEntry.Row == null) {
        throw new ArgumentNullException(Resources.RowIsNull);
      }
      if (CheckForNextPage) {
        if (!File.Exists(FileEntry.InputFile)) {
          chooseFiles.SelectRow(FileEntry.Row);
          MessageBox.Show(
            string.Format(Resources.Base_Files_InputFileNotFound, FileEntry.InputFile),
            Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
        if (FileEntry.OutputFile.Error) {
          chooseFiles.SelectRow(FileEntry.Row);
          MessageBox.Show(
            string.Format(Resources.Base_Files_OutputFileNotSet, FileEntry.InputFile),
            Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        }
      } else {
        //
        // not CheckForNextPage, i.e. only remove error if there's one set
        //
        if (FileEntry.OutputFile.Error) {
          FileEntry.OutputFile.Text = "";
        }
      }
      return true;
    }

    protected bool CheckTasks() {
      if (Context.Tasks.Count <= 0) {
        MessageBox.Show(
          string.Format(Resources.Base_Files_NoFiles, new object []{}),
          Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Compares every ordered pair of distinct rows, and the first kind of clash found decides the
    /// rest: 1 for duplicate inputs, 2 for duplicate outputs, 3 for one row's output equal to
    /// another row's input. Once a kind is set, only that kind is tested, so all its rows get
    /// selected for one message. Strings must match exactly, and outputs in error never count.
    /// Example: A (in x, out y) and B (in y, out z) give kind 3 and select both.
    /// </summary>
    protected bool CheckFileOverwrite() {
      int IdenticalError = 0;
      foreach (DataGridViewRow Row in chooseFiles.filesGrid.Rows) {
        string inputfile = chooseFiles.filesGrid.GetRowsInputFile(Row);
        FilesGrid.CellText OutputFile = chooseFiles.filesGrid.GetRowsOutputFile(Row);
        foreach (DataGridViewRow Row2 in chooseFiles.filesGrid.Rows) {
          string inputfile2 = chooseFiles.filesGrid.GetRowsInputFile(Row2);
          FilesGrid.CellText OutputFile2 = chooseFiles.filesGrid.GetRowsOutputFile(Row2); ;
          if (Row != Row2) {
            if (IdenticalError == 0 || IdenticalError == 1) {
              if (inputfile == inputfile2) {
                IdenticalError = 1;
                Row.Selected = true;
              }
            }
            if (IdenticalError == 0 || IdenticalError == 2) {
              if (!OutputFile.Error && !OutputFile2.Error &&
                  OutputFile.Text == OutputFile2.Text) {
                IdenticalError = 2;
                Row.Selected = true;
              }
            }
            if (IdenticalError == 0 || IdenticalError == 3) {
              if (!OutputFile.Error && OutputFile.Text == inputfile2) {
                IdenticalError = 3;
                Row.Selected = true;
                Row2.Selected = true;
              }
            }
          }
        }
      }
      switch (IdenticalError) {
        case 1:
          MessageBox.Show(
            string.Format(Resources.Text_IdenticalInputFiles, new object[] { }),
            Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        case 2:
          MessageBox.Show(
            string.Format(Resources.Text_IdenticalOutputFiles, new object[] { }),
            Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
        case 3:
          MessageBox.Show(
            string.Format(Resources.Text_IdenticalInputOutputFiles, new object[] { }),
            Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
          return false;
      }
      return true;
    }

    /// <summary>
    /// Builds Context.Tasks from the grid's rows; with CheckForNextPage the first bad row stops it and
    /// false is returned. Pages that build their tasks this way use the Next and Back below.
    /// </summary>
    protected virtual bool LoadTasksFromGrid(bool CheckForNextPage) {
      // The base throws, so any page whose Next or Back is reached must override this.
      throw new NotSupportedException();
    }

    public override bool CanGoNextPage() {
      // Clearing first leaves selected only the rows marked in this call. The && chain stops at
      // the first false, so tasks are rebuilt only when no paths clash.
      chooseFiles.filesGrid.ClearSelection();
      // Overwrite confirmation runs before the task list is rebuilt.
      return CheckFileOverwrite() && LoadTasksFromGrid(true) && CheckTasks();
    }

    public override bool CanGoPreviousPage() {
      // Going back keeps the current list as tasks whatever the checks say.
      LoadTasksFromGrid(false);
      return true;
    }

    /// <summary>
    /// Grid entries for the tasks whose input is still accepted; a task with no output gets the default
    /// that GetOutputFile suggests.
    /// </summary>
    protected System.Collections.Generic.List<FilesGrid.FileEntry> TaskFileEntries(FilesGrid.GetOutputFileDelegate GetOutputFile) {
      // The result can be shorter than Context.Tasks, since inputs that Program.AllowAddFile
      // rejects are skipped.
      System.Collections.Generic.List<FilesGrid.FileEntry> fileEntries = new System.Collections.Generic.List<FilesGrid.FileEntry>(Context.Tasks.Count);
      foreach (T data in Context.Tasks) {
        if (!Program.AllowAddFile(data.InputFile))
          continue;
        // A stored output is kept with no error flag, and only an empty one asks the delegate,
        // with a null row. Given InPlaceOutputFile, that yields the input path itself, because a
        // null row makes TypedOutputFile return null.
        fileEntries.Add(new FilesGrid.FileEntry(data.ID, data.InputFile, data.InputFileSize,
          string.IsNullOrEmpty(data.OutputFile) ? GetOutputFile(data.InputFile, false, null) : new FilesGrid.CellText(false, data.OutputFile)));
      }
      return fileEntries;
    }

    /// <summary>
    /// The output the user typed or chose in the row, or null when the cell is empty or holds only the
    /// input's folder.
    /// </summary>
    protected static FilesGrid.CellText TypedOutputFile(string InputFile, DataGridViewRow Row) {
      string outputFile = Row == null ? null : Row.Cells["Column_OutputFile"].Value as string;
      // A cell holding only the input's folder, as FileRoutines.GetFilePath gives it, counts as
      // not chosen.
      if (!string.IsNullOrEmpty(outputFile) && outputFile != FileRoutines.GetFilePath(InputFile))
        return new FilesGrid.CellText(false, outputFile);
      return null;
    }

    /// <summary>
    /// The output of pages that rewrite the signed file: the one the user typed or chose, by default the
    /// input itself.
    /// </summary>
    protected static FilesGrid.CellText InPlaceOutputFile(string InputFile, bool FileNameOnly, DataGridViewRow Row) {
      return TypedOutputFile(InputFile, Row) ?? new FilesGrid.CellText(false, InputFile);
    }

    /// <summary>
    /// Linear scan that returns the first task with this ID, or null if none matches.
    /// </summary>
    protected T GetTaskByID(Guid ID) {
      foreach (T t in Context.Tasks) {
        if (t.ID == ID) {
          return t;
        }
      }
      return null;
    }
    
    #region Component Designer generated code
    
    protected override void Dispose(bool disposing) {
      if (disposing) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Fills the page with the file chooser inside 5 pixels of padding and pins the Base64 checkbox
    /// to the bottom right, so both follow resizing.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.chooseFiles = new CryptoClient.Wizard.ChooseFiles();
      this.m_CheckBox_Base64 = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // chooseFiles
      // 
      this.chooseFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.chooseFiles.Location = new System.Drawing.Point(5, 5);
      this.chooseFiles.Name = "chooseFiles";
      this.chooseFiles.Size = new System.Drawing.Size(590, 390);
      this.chooseFiles.TabIndex = 0;
      // 
      // m_CheckBox_Base64
      // 
      this.m_CheckBox_Base64.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.m_CheckBox_Base64.Location = new System.Drawing.Point(440, 370);
      this.m_CheckBox_Base64.Name = "m_CheckBox_Base64";
      this.m_CheckBox_Base64.Size = new System.Drawing.Size(160, 23);
      this.m_CheckBox_Base64.TabIndex = 1;
      this.m_CheckBox_Base64.Text = global::CryptoClient.Properties.Resources.Text_SaveAsBase64;
      this.m_CheckBox_Base64.UseVisualStyleBackColor = true;
      // 
      // Base_Files
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.m_CheckBox_Base64);
      this.Controls.Add(this.chooseFiles);
      this.Name = "Base_Files";
      this.Padding = new System.Windows.Forms.Padding(5);
      this.Size = new System.Drawing.Size(600, 400);
      this.ResumeLayout(false);

    }
    #endregion

  }
}
