/*
 * Lets the user collect signed files for verification in two FilesGrid lists. One grid holds files
 * that CryptoRoutines.IsDetached reports as not detached, the other holds detached files, and
 * files are moved between the grids when that check disagrees with where they were added. Activate
 * fills both grids from the shared Context.Tasks through LoadTasks. CanGoNextPage validates the
 * rows and writes them back into Context.Tasks, while CanGoPreviousPage writes them back without
 * validating; both match tasks to rows by ID and drop tasks that have no row. The static
 * GetOutputFile_* methods derive each row's default output path by stripping the sign extension,
 * and EnableButtons keeps the add and remove controls in step with row counts, selection and cell
 * editing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SPS.Crypto;
using SPS.UI.WinForms.Wizard;

namespace CryptoClient.Wizard
{
	/// <summary>
	/// While the page is shown, its state lives in the two grids; between pages it lives in
	/// Context.Tasks, which both navigation checks rebuild from the grid entries.
	/// </summary>
	public class Verify_Files : WizardPageBase<WizardContext<FileData_Verify>>
	{
        /// <summary>
        /// Container that owns both context menus, because they are created with it in
        /// InitializeComponent; Dispose releases it.
        /// </summary>
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private Button button_Add;
        private GroupBox groupBox_Attached;
        private FilesGrid filesGrid_Attached;
        private Button button_Attached_Remove;
        private Button button_Attached_RemoveAll;
        private GroupBox groupBox_Detached;
        private FilesGrid filesGrid_Detached;
        private Button button_Detached_Remove;
        private Button button_Detached_RemoveAll;
        private ContextMenuStrip contextMenuStrip_Attached;
        private ContextMenuStrip contextMenuStrip_Detached;
        private ToolStripMenuItem toolStripMenuItem_Attached_Add;
        private ToolStripMenuItem toolStripMenuItem_Detached_Add;
        private ToolStripMenuItem toolStripMenuItem_Attached_Remove;
        private ToolStripMenuItem toolStripMenuItem_Attached_RemoveAll;
        private ToolStripMenuItem toolStripMenuItem_Detached_Remove;
        private ToolStripMenuItem toolStripMenuItem_Detached_RemoveAll;

		public override Control InitialControl
		{
            // The wizard's Next button is reported as the page's initial control, not one of the
            // grids.
            get { return Context.Wizard.NextButton; }
		}

        /// <summary>
        /// One dialog instance serves the Add button and both Add menu items, and button_Add_Click
        /// reapplies all of its settings on every click.
        /// </summary>
        private OpenFileDialog openFileDialog = new OpenFileDialog();

        /// <summary>
        /// Extra button column that is added only to the attached grid. Clicking it replaces the
        /// row's output with the no-save marker text; see filesGrid_Attached_CellContentClick,
        /// which identifies the column by its Index.
        /// </summary>
        private DataGridViewButtonColumn Column_AttachedNotSaveButton = new DataGridViewButtonColumn();

        /// <summary>
        /// Both grids get the same input check, edit handler and selection handler. The detached
        /// grid also turns off overwrite confirmation and requires its output file to exist, and it
        /// recalculates its length column whenever the output file changes.
        /// </summary>
        public Verify_Files()
		{
            InitializeComponent();

            // Layout stays suspended while columns, delegates and handlers are attached, and
            // ResumeLayout(true) below applies it once.
            filesGrid_Attached.SuspendLayout();
            filesGrid_Detached.SuspendLayout();

            Column_AttachedNotSaveButton.HeaderText = "";
            Column_AttachedNotSaveButton.Name = "Column_AttachedNotSaveButton";
            Column_AttachedNotSaveButton.ReadOnly = true;
            Column_AttachedNotSaveButton.Resizable = DataGridViewTriState.False;
            Column_AttachedNotSaveButton.Text = Properties.Resources.Text_X;
            Column_AttachedNotSaveButton.ToolTipText = Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text;
            Column_AttachedNotSaveButton.UseColumnTextForButtonValue = true;
            Column_AttachedNotSaveButton.Width = 25;
            // Columns.Add appends, so the button column comes after any columns the grid already
            // has.
            filesGrid_Attached.Columns.Add(Column_AttachedNotSaveButton);

            filesGrid_Attached.Column_InputFile.HeaderText = Properties.Resources.Sign_File;
            filesGrid_Attached.Column_InputFile.ToolTipText = filesGrid_Attached.Column_InputFile.HeaderText;
            filesGrid_Attached.Column_Length.HeaderText = Properties.Resources.Base_Files_Column_Length_HeaderText;
            filesGrid_Attached.Column_Length.ToolTipText = Properties.Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            filesGrid_Attached.Column_OutputFile.HeaderText = Properties.Resources.Verify_Files_Column_OutputFile_HeaderText;
            filesGrid_Attached.Column_OutputFile.ToolTipText = Properties.Resources.Verify_Files_Column_OutputFile_ToolTipText_Attached;
            filesGrid_Attached.OutputFileButtonToolTip = Properties.Resources.Verify_Files_GetOutputFileButtonToolTip;
            // The grid's GetOutputFile and SetupOutputFileDialog properties take this page's
            // methods; button_Add_Click and the FileAdded handlers call GetOutputFile through the
            // grid to get a new row's default output.
            filesGrid_Attached.GetOutputFile = GetOutputFile_Attached;
            filesGrid_Attached.SetupOutputFileDialog = SetupOutputFileDialog_Attached;
            filesGrid_Attached.CellContentClick += filesGrid_Attached_CellContentClick;
            filesGrid_Attached.FileAddedEvent += filesGrid_Attached_FileAddedEvent;
            // Both grids use CryptoRoutines.IsSignedFile as their input check; which grid a file
            // lands in is decided separately by CryptoRoutines.IsDetached.
            filesGrid_Attached.CheckInputFile = CryptoRoutines.IsSignedFile;
            filesGrid_Attached.CellBeginEdit += filesGrid_CellBeginEdit;
            filesGrid_Attached.OutputFileChangedEvent += filesGrid_OutputFileChangedEvent;
            filesGrid_Attached.SelectionChanged += filesGrid_SelectionChanged;

            filesGrid_Detached.Column_InputFile.HeaderText = Properties.Resources.Sign_File;
            filesGrid_Detached.Column_InputFile.ToolTipText = filesGrid_Detached.Column_InputFile.HeaderText;
            filesGrid_Detached.Column_Length.HeaderText = Properties.Resources.Base_Files_Column_Length_HeaderText;
            filesGrid_Detached.Column_Length.ToolTipText = Properties.Resources.Verify_Files_Column_Length_ToolTipText_Detached;
            filesGrid_Detached.Column_OutputFile.HeaderText = Properties.Resources.Verify_Files_Column_OutputFile_HeaderText;
            filesGrid_Detached.Column_OutputFile.ToolTipText = filesGrid_Detached.Column_OutputFile.HeaderText;
            filesGrid_Detached.OutputFileButtonToolTip = Properties.Resources.Verify_Files_GetOutputFileButtonToolTip;
            // Unlike the attached grid, the detached output must be a file that already exists,
            // which is why SetupOutputFileDialog_Detached also requires existence and turns off
            // the overwrite prompt.
            filesGrid_Detached.ConfirmOverwriteOutputFile = false;
            filesGrid_Detached.OutputFileNotExistsError = true;
            filesGrid_Detached.GetOutputFile = GetOutputFile_Detached;
            filesGrid_Detached.SetupOutputFileDialog = SetupOutputFileDialog_Detached;
            filesGrid_Detached.FileAddedEvent += filesGrid_Detached_FileAddedEvent;
            // Routing OutputFileChangedEvent to the FileAdded handler refreshes the Length cell
            // from the newly chosen file. The second handler registered below also runs for the
            // same event and refreshes the buttons.
            filesGrid_Detached.OutputFileChangedEvent += filesGrid_Detached_FileAddedEvent;
            filesGrid_Detached.CheckInputFile = CryptoRoutines.IsSignedFile;
            filesGrid_Detached.CellBeginEdit += filesGrid_CellBeginEdit;
            filesGrid_Detached.OutputFileChangedEvent += filesGrid_OutputFileChangedEvent;
            filesGrid_Detached.SelectionChanged += filesGrid_SelectionChanged;

            filesGrid_Attached.ResumeLayout(true);
            filesGrid_Detached.ResumeLayout(true);

            // Runs once with both grids empty, so only the Add controls start enabled.
            EnableButtons();
        }

        public override void Activate()
		{
			// Both navigation buttons are enabled without conditions; whether the page may
			// actually be left is decided in CanGoNextPage and CanGoPreviousPage.
			Context.Wizard.PrevButton.Enabled = true;
			Context.Wizard.NextButton.Enabled = true;

            // The grids are filled before sorting. Rows are sorted by input path in ascending order.
            LoadTasks();

            filesGrid_Attached.Sort(filesGrid_Attached.Column_InputFile, ListSortDirection.Ascending);
            filesGrid_Detached.Sort(filesGrid_Detached.Column_InputFile, ListSortDirection.Ascending);
        }

        /// <summary>
        /// Validation runs in a fixed order: cross-row conflicts, pruning of stale tasks, per-row
        /// checks and commit for the attached grid, then for the detached grid, and finally a check
        /// that at least one task exists. The first failure selects the offending rows, shows a
        /// message and returns false. Tasks that were already updated earlier in the same call keep
        /// those updates.
        /// </summary>
        public override bool CanGoNextPage()
		{
            // Clearing the selection first means any row left selected after a failure is one that
            // the checks below marked.
            filesGrid_Attached.ClearSelection();
            filesGrid_Detached.ClearSelection();

            // This runs before Context.Tasks is touched, so a conflict between rows leaves the
            // tasks exactly as they were.
            if (!CheckFileOverwrite())
                return false;

            // Removes every task whose ID has no entry in either grid. The index restarts at 0
            // after each removal so it never points past the shortened list. For tasks [A, B, C]
            // where B has no row: A is kept and i becomes 1; B is removed and i resets to 0; A and
            // C are then both kept, and the loop ends with two tasks.
            for (int i = 0; i < Context.Tasks.Count; )
            {
                FileData_Verify task = Context.Tasks[i];

                bool exists = false;

                foreach (FilesGrid.FileEntry entry in filesGrid_Attached.FileEntries)
                    if (task.ID == entry.ID)
                    {
                        exists = true;
                        break;
                    }

                if (!exists)
                    foreach (FilesGrid.FileEntry entry in filesGrid_Detached.FileEntries)
                        if (task.ID == entry.ID)
                        {
                            exists = true;
                            break;
                        }

                if (exists)
                    i++;
                else
                {
                    Context.Tasks.Remove(task);
                    i = 0;
                }
            }

            foreach (FilesGrid.FileEntry entry in filesGrid_Attached.FileEntries)
            {
                // A null Row throws instead of returning false, because the error paths below need
                // a row to select.
                if (entry.Row == null)
                    throw new ArgumentNullException(Properties.Resources.RowIsNull);

                if (!File.Exists(entry.InputFile))
                {
                    entry.Row.Selected = true;
                    MessageBox.Show(string.Format(Properties.Resources.Base_Files_InputFileNotFound, entry.InputFile), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // Error set means the cell holds a message rather than a usable path, for example
                // when GetOutputFile_Attached found that the derived file already exists or the
                // input lacked the sign extension.
                if (entry.OutputFile.Error)
                {
                    entry.Row.Selected = true;
                    MessageBox.Show(string.Format(Properties.Resources.Base_Files_OutputFileNotSet, entry.InputFile), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // The no-save marker is stored as empty text. LoadTasks turns an empty output on a
                // committed attached task back into the marker when the page is shown again.
                if (entry.OutputFile.Text == Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text)
                    entry.OutputFile.Text = "";

                // Compares this output with every other row's output in the attached grid,
                // skipping rows whose output is in error. All matching rows are selected and
                // listed, with this entry first; two inputs a and b sharing one output produce
                // "a";\n"b";\n in the message.
                if (!string.IsNullOrEmpty(entry.OutputFile.Text))
                {
                    string error = "";

                    foreach (DataGridViewRow row in filesGrid_Attached.Rows)
                    {
                        FilesGrid.CellText outputFile = filesGrid_Attached.GetRowsOutputFile(row);

                        if ((row != entry.Row) && !outputFile.Error && (outputFile.Text == entry.OutputFile.Text))
                        {
                            row.Selected = true;
                            error += string.Format("\"{0}\";\n", filesGrid_Attached.GetRowsInputFile(row));
                        }
                    }

                    if (!string.IsNullOrEmpty(error))
                    {
                        entry.Row.Selected = true;
                        error = string.Format("\"{0}\";\n", entry.InputFile) + error;
                        MessageBox.Show(string.Format(Properties.Resources.Base_Files_CheckFileEntry_OutputFilesIdentical, error), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

				// An existing task with the same ID is updated and marked committed. Otherwise a
				// new task is appended; its last two arguments mirror the Detached and Commited
				// flags, so false, true here for an attached row.
				bool found = false;

				foreach (FileData_Verify task in Context.Tasks)
					if (entry.ID == task.ID)
					{
						task.InputFileSize = entry.InputFileSize;
                        task.OutputFile = entry.OutputFile.Text;
                        task.Commited = true;
						found = true;
						break;
					}

				if (!found)
				{
                    FileData_Verify task = new FileData_Verify(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, false, true);
					Context.Tasks.Add(task);
				}
			}

            // Detached rows are checked only for a missing input file and an output cell in error.
            // There is no duplicate-output check here, and no marker text to handle.
            foreach (FilesGrid.FileEntry entry in filesGrid_Detached.FileEntries)
            {
                if (entry.Row == null)
                    throw new ArgumentNullException(Properties.Resources.RowIsNull);

                if (!File.Exists(entry.InputFile))
                {
                    // This branch clears the grid's selection before selecting the failing row, so
                    // only that row is highlighted.
                    filesGrid_Detached.ClearSelection();
                    entry.Row.Selected = true;
                    MessageBox.Show(string.Format(Properties.Resources.Base_Files_InputFileNotFound, entry.InputFile), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                if (entry.OutputFile.Error)
                {
                    filesGrid_Detached.ClearSelection();
                    entry.Row.Selected = true;
                    MessageBox.Show(string.Format(Properties.Resources.Text_SourceFileNotSet), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                bool found = false;

                foreach (FileData_Verify task in Context.Tasks)
                    if (entry.ID == task.ID)
                    {
                        task.InputFileSize = entry.InputFileSize;
                        task.OutputFile = entry.OutputFile.Text;
                        task.Commited = true;
                        found = true;
                        break;
                    }

                if (!found)
                {
                    // The detached flag is passed as true, which LoadTasks reads back through
                    // task.Detached to choose the grid.
                    FileData_Verify task = new FileData_Verify(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, true, true);
                    Context.Tasks.Add(task);
                }
            }

            // Every task without a row was removed and every row now has a task, so the count is
            // zero only when both grids are empty.
            if (Context.Tasks.Count > 0)
                return true;

            MessageBox.Show(string.Format(Properties.Resources.Base_Files_NoFiles), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
		}

		/// <summary>
		/// Performs the same pruning and write-back as CanGoNextPage but skips all validation, so
		/// going back is only blocked by a null Row exception. Commited records whether the output
		/// cell was free of error. LoadTasks therefore later keeps a valid output as entered and
		/// recomputes one that was in error.
		/// </summary>
		public override bool CanGoPreviousPage()
		{
			for (int i = 0; i < Context.Tasks.Count; )
			{
				FileData_Verify task = Context.Tasks[i];

				bool exists = false;

				foreach (FilesGrid.FileEntry entry in filesGrid_Attached.FileEntries)
					if (task.ID == entry.ID)
					{
						exists = true;
						break;
					}

				if (!exists)
					foreach (FilesGrid.FileEntry entry in filesGrid_Detached.FileEntries)
						if (task.ID == entry.ID)
						{
							exists = true;
							break;
						}

                if (exists)
                    i++;
                else
                {
                    Context.Tasks.Remove(task);
                    i = 0;
                }
			}

            foreach (FilesGrid.FileEntry entry in filesGrid_Attached.FileEntries)
			{
                if (entry.Row == null)
                    throw new ArgumentNullException(Properties.Resources.RowIsNull);

                bool found = false;

                foreach (FileData_Verify task in Context.Tasks)
					if (entry.ID == task.ID)
					{
                        task.InputFileSize = entry.InputFileSize;
                        task.OutputFile = entry.OutputFile.Text;
                        // An output cell in error is still stored, but with Commited false
                        // LoadTasks will ignore that text and derive a fresh default.
                        task.Commited = !entry.OutputFile.Error;
                        found = true;
						break;
					}

				if (!found)
				{
                    FileData_Verify task = new FileData_Verify(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, false, false);
					Context.Tasks.Add(task);
				}
			}

            foreach (FilesGrid.FileEntry entry in filesGrid_Detached.FileEntries)
            {
                if (entry.Row == null)
                    throw new ArgumentNullException(Properties.Resources.RowIsNull);

                bool found = false;

                foreach (FileData_Verify task in Context.Tasks)
                    if (entry.ID == task.ID)
                    {
                        task.InputFileSize = entry.InputFileSize;
                        task.OutputFile = entry.OutputFile.Text;
                        task.Commited = !entry.OutputFile.Error;
                        found = true;
                        break;
                    }

                if (!found)
                {
                    // A new detached task leaves here uncommitted, so its output is rederived when
                    // the page is next loaded.
                    FileData_Verify task = new FileData_Verify(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, true, false);
                    Context.Tasks.Add(task);
                }
            }

            return true;
		}

        /// <summary>
        /// Builds one entry list per grid from Context.Tasks, skipping files that
        /// Program.AllowAddFile rejects. Skipped tasks stay in Context.Tasks until the next
        /// navigation check prunes them for having no row. Committed tasks keep their stored
        /// output. Uncommitted ones get the default from GetOutputFile_* with a null Row, which
        /// also checks whether the derived file exists.
        /// </summary>
        protected void LoadTasks()
        {
            List<FilesGrid.FileEntry> clist = new List<FilesGrid.FileEntry>();
            List<FilesGrid.FileEntry> dlist = new List<FilesGrid.FileEntry>();

            foreach (FileData_Verify task in Context.Tasks)
                if (Program.AllowAddFile(task.InputFile))
                {
                    if (task.Detached)
                    {
                        if (task.Commited)
                            dlist.Add(new FilesGrid.FileEntry(task.ID, task.InputFile, task.InputFileSize, new FilesGrid.CellText(false, task.OutputFile)));
                        else
                            dlist.Add(new FilesGrid.FileEntry(task.ID, task.InputFile, task.InputFileSize, GetOutputFile_Detached(task.InputFile, false, null)));
                    }
                    else
                    {
                        if (task.Commited)
                        {
                            // An empty output on a committed attached task means the no-save
                            // choice was taken, so the marker text is shown again instead of a
                            // blank cell.
                            if (String.IsNullOrEmpty(task.OutputFile))
                                clist.Add(new FilesGrid.FileEntry(task.ID, task.InputFile, task.InputFileSize, new FilesGrid.CellText(false, Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text)));
                            else
                                clist.Add(new FilesGrid.FileEntry(task.ID, task.InputFile, task.InputFileSize, new FilesGrid.CellText(false, task.OutputFile)));
                        }
                        else
                            clist.Add(new FilesGrid.FileEntry(task.ID, task.InputFile, task.InputFileSize, GetOutputFile_Attached(task.InputFile, false, null)));
                    }
                }

            // The grids are filled only by assigning their FileEntries, so both grids are always
            // given a list, even an empty one.
            filesGrid_Attached.FileEntries = clist;
            filesGrid_Detached.FileEntries = dlist;
        }

        /// <summary>
        /// Derives an attached file's output path by removing a trailing sign extension.
        /// Path.GetExtension includes the dot, and == compares ordinally with case, so the
        /// extension must match the resource exactly. With FileNameOnly set, the bare path is
        /// returned without any existence check. Otherwise, a derived file that already exists is
        /// reported as an error message, and an input without the extension yields an error asking
        /// for an output file.
        /// </summary>
        public static FilesGrid.CellText GetOutputFile_Attached(string InputFile, bool FileNameOnly, DataGridViewRow Row)
        {
            string extension = Path.GetExtension(InputFile);

            if (FileNameOnly)
            {
                if (extension == Properties.Resources.DefaultSignExtension)
                {
                    // GetExtension returned the last extension, and LastIndexOf finds that same
                    // trailing occurrence; Substring keeps everything before it, directory
                    // included. For report.txt followed by the sign extension, the result is
                    // report.txt in the same folder.
                    string outputFile = InputFile.Substring(0, InputFile.LastIndexOf(extension));
                    return new FilesGrid.CellText(false, outputFile);
                }
                else
                {
                    return new FilesGrid.CellText(true, "");
                }
            }
            else
            {
                if (extension == Properties.Resources.DefaultSignExtension)
                {
                    if (Row == null)
                    {
                        string outputFile = InputFile.Substring(0, InputFile.LastIndexOf(extension));

                        if (File.Exists(outputFile))
                            return new FilesGrid.CellText(true, String.Format(Properties.Resources.Text_FileExists, outputFile));
                        else
                            return new FilesGrid.CellText(false, outputFile);
                    }
                    else
					{
						// A value already in the row's output cell is kept, unless it is empty or
						// equal to FileRoutines.GetFilePath of the input. In that case the method
						// recurses with a null Row to recompute the default and check whether it
						// exists.
						string currentOutputFile = Row.Cells["Column_OutputFile"].Value as string;

						if (string.IsNullOrEmpty(currentOutputFile) || (currentOutputFile == FileRoutines.GetFilePath(InputFile)))
							return GetOutputFile_Attached(InputFile, FileNameOnly, null);
						else
                            return new FilesGrid.CellText(false, currentOutputFile);
					}
                }
                else
                    return new FilesGrid.CellText(true, string.Format(Properties.Resources.Text_ChooseOutputFile));
            }
        }

        /// <summary>
        /// Same derivation as GetOutputFile_Attached, but with the opposite existence rule. The
        /// derived file is accepted only if it already exists; otherwise the cell gets an error
        /// asking for a source file. A custom value already in the row is returned as it is,
        /// without checking that it exists.
        /// </summary>
        public static FilesGrid.CellText GetOutputFile_Detached(string InputFile, bool FileNameOnly, DataGridViewRow Row)
        {
            if (FileNameOnly)
            {
                string extension = Path.GetExtension(InputFile);

                if (extension == Properties.Resources.DefaultSignExtension)
                {
                    string outputFile = InputFile.Substring(0, InputFile.LastIndexOf(extension));
                    return new FilesGrid.CellText(false, outputFile);
                }
                else
                {
                    return new FilesGrid.CellText(true, "");
                }
            }
            else
            {
                if (Row == null)
                {
                    string extension = Path.GetExtension(InputFile);

                    if (extension == Properties.Resources.DefaultSignExtension)
                    {
                        string outputFile = InputFile.Substring(0, InputFile.LastIndexOf(extension));

                        if (File.Exists(outputFile))
                            return new FilesGrid.CellText(false, outputFile);
                        else
                            return new FilesGrid.CellText(true, string.Format(Properties.Resources.Text_ChooseSourceFile));
                    }
                    else
                        return new FilesGrid.CellText(true, string.Format(Properties.Resources.Text_ChooseSourceFile));
                }
                else
                {
                    string currentOutputFile = Row.Cells["Column_OutputFile"].Value as string;

                    // An empty cell, or one equal to FileRoutines.GetFilePath of the input, counts
                    // as not chosen, so the default is derived and checked here instead of keeping
                    // the cell value.
                    if (string.IsNullOrEmpty(currentOutputFile) || (currentOutputFile == FileRoutines.GetFilePath(InputFile)))
                    {
                        string extension = Path.GetExtension(InputFile);

                        if (extension == Properties.Resources.DefaultSignExtension)
                        {
                            currentOutputFile = InputFile.Substring(0, InputFile.LastIndexOf(extension));

                            if (File.Exists(currentOutputFile))
                                return new FilesGrid.CellText(false, currentOutputFile);
                            else
                                return new FilesGrid.CellText(true, string.Format(Properties.Resources.Text_ChooseSourceFile));
                        }
                        else
                            return new FilesGrid.CellText(true, string.Format(Properties.Resources.Text_ChooseSourceFile));
                    }
                    else
                        return new FilesGrid.CellText(false, currentOutputFile);
                }
            }
        }

        /// <summary>
        /// The attached output names a file to be created, so neither the file nor its folder has
        /// to exist when it is chosen.
        /// </summary>
        private void SetupOutputFileDialog_Attached(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = Properties.Resources.Verify_Files_SetupOutputFileDialog_Attached;
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }

        /// <summary>
        /// The chosen file and path must exist. When the dialog is a SaveFileDialog, its overwrite
        /// prompt is turned off, because otherwise every valid pick of an existing file would
        /// trigger a question.
        /// </summary>
        private void SetupOutputFileDialog_Detached(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = Properties.Resources.Verify_Files_Column_OutputFile_HeaderText;
            FileDialog.CheckFileExists = true;
            FileDialog.CheckPathExists = true;
            if (FileDialog is SaveFileDialog)
                ((SaveFileDialog)FileDialog).OverwritePrompt = false;
        }

		private void filesGrid_Attached_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// RowIndex is -1 for a click on the column header, which must not be treated as a row.
			if (e.RowIndex < 0)
				return;

            if (e.ColumnIndex == Column_AttachedNotSaveButton.Index)
			{
                DataGridViewRow row = filesGrid_Attached.Rows[e.RowIndex];

                // The CellText kept in the cell's Tag is changed in place. Value and ToolTipText
                // are then set to match it, and the fore colors are reset to the grid's row
                // defaults.
                FilesGrid.CellText outputFile = row.Cells["Column_OutputFile"].Tag as FilesGrid.CellText;
                outputFile.Error = false;
                outputFile.Text = Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text;

                row.Cells["Column_OutputFile"].Value = outputFile.Text;
                row.Cells["Column_OutputFile"].ToolTipText = Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text;
                row.Cells["Column_OutputFile"].Style.ForeColor = filesGrid_Attached.RowsDefaultCellStyle.ForeColor;
                row.Cells["Column_OutputFile"].Style.SelectionForeColor = filesGrid_Attached.RowsDefaultCellStyle.SelectionForeColor;
			}
		}

        /// <summary>
        /// Moves a file that CryptoRoutines.IsDetached reports as detached out of the attached
        /// grid. The row is removed and the file is added to the detached grid with the same ID and
        /// a freshly derived output. Files that stay get a tooltip on their X button cell and a
        /// refresh of the buttons. Any exception is reported to the user and not rethrown.
        /// </summary>
        private void filesGrid_Attached_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
		{
			// DataGridViewRow.Index is -1 when the row is not in a grid, such as after it has been
			// removed again.
			if (FileEntry.Row.Index < 0)
				return;

			try
			{
				if (CryptoRoutines.IsDetached(FileEntry.InputFile))
				{
					if (filesGrid_Attached.Rows.Contains(FileEntry.Row))
						filesGrid_Attached.Rows.Remove(FileEntry.Row);

					// After removal the row belongs to no grid, so the detached grid adds a new
					// row through AddFile rather than reusing this row object.
					if (!filesGrid_Detached.Rows.Contains(FileEntry.Row))
						filesGrid_Detached.AddFile(FileEntry.ID, FileEntry.InputFile, filesGrid_Detached.GetOutputFile(FileEntry.InputFile, false, null));
				}
				else
                {
					if (!filesGrid_Attached.Rows.Contains(FileEntry.Row))
						return;

                    FileEntry.Row.Cells["Column_AttachedNotSaveButton"].ToolTipText = Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text;

                    EnableButtons();
				}
			}
			catch (Exception ex)
			{
                System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.Text_AddFileError, FileEntry.InputFile, ex.Message), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

        /// <summary>
        /// Mirror of the attached handler. A file that is not detached is moved to the attached
        /// grid with the same ID. A detached file gets its Length cell set to the size of the file
        /// named in its output cell, not the signature file. The Length cell is blank when the
        /// output is in error or cannot be read.
        /// </summary>
        private void filesGrid_Detached_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
			if (FileEntry.Row.Index < 0)
				return;
			
			try
            {
                if (CryptoRoutines.IsDetached(FileEntry.InputFile))
                {
                    if (!filesGrid_Detached.Rows.Contains(FileEntry.Row))
                        return;

                    FilesGrid.CellText outputFile = FileEntry.Row.Cells["Column_OutputFile"].Tag as FilesGrid.CellText;

                    if (outputFile.Error)
                    {
                        FileEntry.Row.Cells["Column_Length"].Value = "";
                        FileEntry.Row.Cells["Column_Length"].ToolTipText = "";
                    }
                    else
                    {
                        try
                        {
                            FileInfo file = new FileInfo(outputFile.Text);
                            // Negative lengths are clamped to 0 before the ulong cast, because
                            // casting -1 directly would wrap to 18446744073709551615.
                            long length = (file.Length < 0) ? 0 : file.Length;
                            FileEntry.Row.Cells["Column_Length"].Value = length;
                            FileEntry.Row.Cells["Column_Length"].ToolTipText = ByteConverter.Convert((ulong)length, ByteConverter.Target.Shlwapi);
                        }
                        catch
                        {
                            FileEntry.Row.Cells["Column_Length"].Value = "";
                            FileEntry.Row.Cells["Column_Length"].ToolTipText = "";
                        }
                    }

                    EnableButtons();
                }
                else
                {
                    if (filesGrid_Detached.Rows.Contains(FileEntry.Row))
                        filesGrid_Detached.Rows.Remove(FileEntry.Row);

                    if (!filesGrid_Attached.Rows.Contains(FileEntry.Row))
                        filesGrid_Attached.AddFile(FileEntry.ID, FileEntry.InputFile, filesGrid_Attached.GetOutputFile(FileEntry.InputFile, false, null));
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.Text_AddFileError, FileEntry.InputFile, ex.Message), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Shared by the Add button and both Add menu items, so files always go to the grid chosen
        /// by CryptoRoutines.IsDetached, whichever menu was used. Each file gets a new Guid ID.
        /// Files that Program.AllowAddFile rejects are skipped without a message, and an error on
        /// one file is shown without stopping the rest.
        /// </summary>
        private void button_Add_Click(object sender, System.EventArgs e)
		{
            openFileDialog.Title = Properties.Resources.ChooseFiles_OpenFileDialog_Title;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = Properties.Resources.Verify_Files_FileDialog_Filter;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
                filesGrid_Attached.SuspendLayout();
                filesGrid_Detached.SuspendLayout();

                foreach (string fileName in openFileDialog.FileNames)
					if (Program.AllowAddFile(fileName))
						try
						{
                            if (CryptoRoutines.IsDetached(fileName))
                                filesGrid_Detached.AddFile(Guid.NewGuid(), fileName, filesGrid_Detached.GetOutputFile(fileName, false, null));
                            else
                                filesGrid_Attached.AddFile(Guid.NewGuid(), fileName, filesGrid_Attached.GetOutputFile(fileName, false, null));
                        }
						catch (Exception ex)
						{
							System.Windows.Forms.MessageBox.Show(string.Format(Properties.Resources.Text_AddFileError, fileName, ex.Message), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}

                // Both grids are re-sorted after the batch, because a file may have landed in
                // either grid.
                filesGrid_Attached.Sort();
                filesGrid_Detached.Sort();

                filesGrid_Attached.ResumeLayout();
                filesGrid_Detached.ResumeLayout();
			}
		}

        private void button_Attached_Remove_Click(object sender, System.EventArgs e)
        {
            // Button2 of a YesNo box is No, so pressing Enter keeps the rows.
            if (MessageBox.Show(string.Format(Properties.Resources.ChooseFiles_ConfirmRemove), Properties.Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                foreach (DataGridViewRow row in filesGrid_Attached.SelectedRows)
                    filesGrid_Attached.Rows.Remove(row);

                EnableButtons();
            }
        }

		private void button_Attached_RemoveAll_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(string.Format(Properties.Resources.ChooseFiles_ConfirmRemoveAll), Properties.Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // The output column is made read-only while Clear runs, and its previous ReadOnly
                // setting is put back afterwards.
                bool outputFileReadOnly = filesGrid_Attached.Columns["Column_OutputFile"].ReadOnly;
                filesGrid_Attached.Columns["Column_OutputFile"].ReadOnly = true;
				filesGrid_Attached.Rows.Clear();
                filesGrid_Attached.Columns["Column_OutputFile"].ReadOnly = outputFileReadOnly;

                EnableButtons();
            }
		}

        private void button_Detached_Remove_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show(string.Format(Properties.Resources.ChooseFiles_ConfirmRemove), Properties.Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                foreach (DataGridViewRow row in filesGrid_Detached.SelectedRows)
                    filesGrid_Detached.Rows.Remove(row);

                EnableButtons();
            }
        }

        private void button_Detached_RemoveAll_Click(object sender, System.EventArgs e)
        {
            if (MessageBox.Show(string.Format(Properties.Resources.ChooseFiles_ConfirmRemoveAll), Properties.Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                bool outputFileReadOnly = filesGrid_Detached.Columns["Column_OutputFile"].ReadOnly;
                filesGrid_Detached.Columns["Column_OutputFile"].ReadOnly = true;
                filesGrid_Detached.Rows.Clear();
                filesGrid_Detached.Columns["Column_OutputFile"].ReadOnly = outputFileReadOnly;

                EnableButtons();
            }
        }

        /// <summary>
        /// While any cell is being edited, every add and remove control is disabled. They come back
        /// through EnableButtons when the output changes, or when the selection changes with no
        /// cell in edit mode.
        /// </summary>
        private void filesGrid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            button_Add.Enabled = false;
            toolStripMenuItem_Attached_Add.Enabled = false;
            toolStripMenuItem_Detached_Add.Enabled = false;

            button_Attached_Remove.Enabled = false;
            toolStripMenuItem_Attached_Remove.Enabled = false;
            button_Attached_RemoveAll.Enabled = false;
            toolStripMenuItem_Attached_RemoveAll.Enabled = false;

            button_Detached_Remove.Enabled = false;
            toolStripMenuItem_Detached_Remove.Enabled = false;
            button_Detached_RemoveAll.Enabled = false;
            toolStripMenuItem_Detached_RemoveAll.Enabled = false;
        }

        private void filesGrid_OutputFileChangedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            EnableButtons();
        }

        private void filesGrid_SelectionChanged(object sender, EventArgs e)
        {
            // The handler is registered only on the two FilesGrid instances, so any other sender
            // throws.
            FilesGrid filesGrid = sender as FilesGrid;

            if (filesGrid == null)
                throw new Exception("Verify_Files.filesGrid_SelectionChanged: sender is not FilesGrid");

            // Selection changes during an edit are ignored, so the controls stay disabled as
            // filesGrid_CellBeginEdit left them.
            if (!filesGrid.IsCurrentCellInEditMode)
                EnableButtons();
        }

        /// <summary>
        /// Add controls are always enabled. Remove All needs at least one row in its grid, and
        /// Remove needs at least one selected row. For example, an attached grid with 2 rows and
        /// none selected enables Remove All but not Remove.
        /// </summary>
        private void EnableButtons()
        {
            button_Add.Enabled = true;
            toolStripMenuItem_Attached_Add.Enabled = true;
            toolStripMenuItem_Detached_Add.Enabled = true;

            button_Attached_Remove.Enabled = false;
            toolStripMenuItem_Attached_Remove.Enabled = false;
            button_Attached_RemoveAll.Enabled = false;
            toolStripMenuItem_Attached_RemoveAll.Enabled = false;

            button_Detached_Remove.Enabled = false;
            toolStripMenuItem_Detached_Remove.Enabled = false;
            button_Detached_RemoveAll.Enabled = false;
            toolStripMenuItem_Detached_RemoveAll.Enabled = false;

            if (filesGrid_Attached.Rows.Count > 0)
            {
                button_Attached_RemoveAll.Enabled = true;
                toolStripMenuItem_Attached_RemoveAll.Enabled = true;
            }

            if (filesGrid_Attached.SelectedRows.Count > 0)
            {
                button_Attached_Remove.Enabled = true;
                toolStripMenuItem_Attached_Remove.Enabled = true;
            }

            if (filesGrid_Detached.Rows.Count > 0)
            {
                button_Detached_RemoveAll.Enabled = true;
                toolStripMenuItem_Detached_RemoveAll.Enabled = true;
            }

            if (filesGrid_Detached.SelectedRows.Count > 0)
            {
                button_Detached_Remove.Enabled = true;
                toolStripMenuItem_Detached_Remove.Enabled = true;
            }
        }

        /// <summary>
        /// Compares every ordered pair of distinct attached rows for three conflicts: kind 1 is the
        /// same input file twice, kind 2 is the same real output twice, and kind 3 is one row's
        /// output equal to another row's input. The detached grid is not checked. Outputs that are
        /// in error, empty or equal to the marker text never take part in kinds 2 and 3.
        /// </summary>
        private bool CheckFileOverwrite()
        {
            int res = 0;
            
            foreach (DataGridViewRow row in filesGrid_Attached.Rows)
			{
                string row_inputFile = filesGrid_Attached.GetRowsInputFile(row);
                FilesGrid.CellText row_outputFile = filesGrid_Attached.GetRowsOutputFile(row);

                foreach (DataGridViewRow _row in filesGrid_Attached.Rows)
				{
                    string _row_inputFile = filesGrid_Attached.GetRowsInputFile(_row);
                    FilesGrid.CellText _row_outputFile = filesGrid_Attached.GetRowsOutputFile(_row);

					if (row != _row)
					{
                        // Once res is set, only checks of that same kind keep running. All rows
                        // with the first conflict kind found are selected, and other kinds are
                        // ignored. Within one pair the checks run in order 1, 2, 3, so a pair that
                        // matches several kinds first reports kind 1.
                        if ((res == 0) || (res == 1))
                            if (row_inputFile == _row_inputFile)
                            {
                                res = 1;
                                row.Selected = true;
                            }

                        if ((res == 0) || (res == 2))
                            if (!row_outputFile.Error && !_row_outputFile.Error && !String.IsNullOrEmpty(row_outputFile.Text) && (row_outputFile.Text != Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text) && (row_outputFile.Text == _row_outputFile.Text))
                            {
                                res = 2;
                                row.Selected = true;
                            }

                        // For rows A (input a, output x) and B (input b, output a), the pair A,B
                        // matches nothing, while B,A matches because B's output equals A's input.
                        // That sets res to 3 and selects both rows.
                        if ((res == 0) || (res == 3))
                            if (!row_outputFile.Error && !String.IsNullOrEmpty(row_outputFile.Text) && (row_outputFile.Text != Properties.Resources.Verify_Files_Column_AttachedNotSaveButton_Text) && (row_outputFile.Text == _row_inputFile))
                            {
                                res = 3;
                                row.Selected = true;
                                _row.Selected = true;
                            }
					}
				}
			}

			// res 0 falls through the switch, meaning no conflict was found and navigation may
			// continue.
			switch (res)
			{
                case 1:
                    MessageBox.Show(string.Format(Properties.Resources.Text_IdenticalSignedFiles), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                case 2:
                    MessageBox.Show(string.Format(Properties.Resources.Text_IdenticalSourceFiles), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                case 3:
                    MessageBox.Show(string.Format(Properties.Resources.Text_IdenticalSignedSourceFiles), Properties.Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
            }

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is non-null once InitializeComponent has run, and disposing it also
            // disposes the two context menus created with it.
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls: the two group boxes are stacked in a single-column table at 50%
        /// height each, and each box holds its grid and its two remove buttons. Each grid gets its
        /// own context menu, and both menus' Add items share button_Add_Click with the Add button.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            tableLayoutPanel = new TableLayoutPanel();
            groupBox_Attached = new GroupBox();
            filesGrid_Attached = new FilesGrid();
            button_Attached_Remove = new Button();
            button_Attached_RemoveAll = new Button();
            groupBox_Detached = new GroupBox();
            button_Detached_RemoveAll = new Button();
            button_Detached_Remove = new Button();
            filesGrid_Detached = new FilesGrid();
            button_Add = new Button();
            contextMenuStrip_Attached = new ContextMenuStrip(components);
            contextMenuStrip_Detached = new ContextMenuStrip(components);
            toolStripMenuItem_Attached_Add = new ToolStripMenuItem();
            toolStripMenuItem_Detached_Add = new ToolStripMenuItem();
            toolStripMenuItem_Attached_Remove = new ToolStripMenuItem();
            toolStripMenuItem_Attached_RemoveAll = new ToolStripMenuItem();
            toolStripMenuItem_Detached_Remove = new ToolStripMenuItem();
            toolStripMenuItem_Detached_RemoveAll = new ToolStripMenuItem();
            tableLayoutPanel.SuspendLayout();
            groupBox_Attached.SuspendLayout();
            groupBox_Detached.SuspendLayout();
            contextMenuStrip_Attached.SuspendLayout();
            contextMenuStrip_Detached.SuspendLayout();
            ((ISupportInitialize)filesGrid_Attached).BeginInit();
            ((ISupportInitialize)filesGrid_Detached).BeginInit();
            SuspendLayout();

            // contextMenuStrip_Attached
            contextMenuStrip_Attached.Items.AddRange(new ToolStripItem[] {
                toolStripMenuItem_Attached_Add,
                toolStripMenuItem_Attached_Remove,
                toolStripMenuItem_Attached_RemoveAll });
            contextMenuStrip_Attached.Name = "contextMenuStrip_Attached";
            contextMenuStrip_Attached.Size = new Size(153, 70);

            // contextMenuStrip_Detached
            contextMenuStrip_Detached.Items.AddRange(new ToolStripItem[] {
                toolStripMenuItem_Detached_Add,
                toolStripMenuItem_Detached_Remove,
                toolStripMenuItem_Detached_RemoveAll });
            contextMenuStrip_Detached.Name = "contextMenuStrip_Detached";
            contextMenuStrip_Detached.Size = new Size(153, 70);

            // toolStripMenuItem_Attached_Add
            toolStripMenuItem_Attached_Add.Name = "toolStripMenuItem_Attached_Add";
            toolStripMenuItem_Attached_Add.Size = new Size(152, 22);
            toolStripMenuItem_Attached_Add.Text = Properties.Resources.Text_Add;
            toolStripMenuItem_Attached_Add.Click += button_Add_Click;

            // toolStripMenuItem_Detached_Add
            toolStripMenuItem_Detached_Add.Name = "toolStripMenuItem_Detached_Add";
            toolStripMenuItem_Detached_Add.Size = new Size(152, 22);
            toolStripMenuItem_Detached_Add.Text = Properties.Resources.Text_Add;
            toolStripMenuItem_Detached_Add.Click += button_Add_Click;

            // toolStripMenuItem_Attached_Remove
            toolStripMenuItem_Attached_Remove.Name = "toolStripMenuItem_Attached_Remove";
            toolStripMenuItem_Attached_Remove.Size = new Size(152, 22);
            toolStripMenuItem_Attached_Remove.Text = Properties.Resources.Text_Remove;
            toolStripMenuItem_Attached_Remove.Click += button_Attached_Remove_Click;

            // toolStripMenuItem_Attached_RemoveAll
            toolStripMenuItem_Attached_RemoveAll.Name = "toolStripMenuItem_Attached_RemoveAll";
            toolStripMenuItem_Attached_RemoveAll.Size = new Size(152, 22);
            toolStripMenuItem_Attached_RemoveAll.Text = Properties.Resources.Text_RemoveAll;
            toolStripMenuItem_Attached_RemoveAll.Click += button_Attached_RemoveAll_Click;

            // toolStripMenuItem_Detached_Remove
            toolStripMenuItem_Detached_Remove.Name = "toolStripMenuItem_Detached_Remove";
            toolStripMenuItem_Detached_Remove.Size = new Size(152, 22);
            toolStripMenuItem_Detached_Remove.Text = Properties.Resources.Text_Remove;
            toolStripMenuItem_Detached_Remove.Click += button_Detached_Remove_Click;

            // toolStripMenuItem_Detached_RemoveAll
            toolStripMenuItem_Detached_RemoveAll.Name = "toolStripMenuItem_Detached_RemoveAll";
            toolStripMenuItem_Detached_RemoveAll.Size = new Size(152, 22);
            toolStripMenuItem_Detached_RemoveAll.Text = Properties.Resources.Text_RemoveAll;
            toolStripMenuItem_Detached_RemoveAll.Click += button_Detached_RemoveAll_Click;

            // tableLayoutPanel
            tableLayoutPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel.Controls.Add(groupBox_Detached, 0, 1);
            tableLayoutPanel.Controls.Add(groupBox_Attached, 0, 0);
            tableLayoutPanel.Location = new Point(5, 5);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 2;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel.Size = new Size(390, 255);
            tableLayoutPanel.TabIndex = 0;

            // groupBox_Attached
            groupBox_Attached.Controls.Add(button_Attached_RemoveAll);
            groupBox_Attached.Controls.Add(button_Attached_Remove);
            groupBox_Attached.Controls.Add(filesGrid_Attached);
            groupBox_Attached.Dock = DockStyle.Fill;
            groupBox_Attached.Location = new Point(3, 3);
            groupBox_Attached.Name = "groupBox_Attached";
            groupBox_Attached.Size = new Size(384, 121);
            groupBox_Attached.TabIndex = 0;
            groupBox_Attached.TabStop = false;
            groupBox_Attached.Text = Properties.Resources.Verify_Files_groupBox_Attached_Text;

            // filesGrid_Attached
            filesGrid_Attached.AllowDrop = true;
            filesGrid_Attached.AllowUserToAddRows = false;
            filesGrid_Attached.AllowUserToDeleteRows = false;
            filesGrid_Attached.AllowUserToResizeRows = false;
            filesGrid_Attached.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            filesGrid_Attached.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            filesGrid_Attached.BackgroundColor = SystemColors.Window;
            filesGrid_Attached.BorderStyle = BorderStyle.Fixed3D;
            filesGrid_Attached.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            filesGrid_Attached.ContextMenuStrip = contextMenuStrip_Attached;
            filesGrid_Attached.EditMode = DataGridViewEditMode.EditOnEnter;
            filesGrid_Attached.Location = new Point(5, 20);
            filesGrid_Attached.Name = "filesGrid_Attached";
            filesGrid_Attached.RowHeadersVisible = false;
            filesGrid_Attached.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            filesGrid_Attached.ShowCellErrors = false;
            filesGrid_Attached.ShowEditingIcon = false;
            filesGrid_Attached.ShowRowErrors = false;
            filesGrid_Attached.Size = new Size(374, 65);
            filesGrid_Attached.TabIndex = 0;

            // button_Attached_Remove
            button_Attached_Remove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Attached_Remove.Location = new Point(174, 93);
            button_Attached_Remove.Name = "button_Attached_Remove";
            button_Attached_Remove.Size = new Size(100, 23);
            button_Attached_Remove.TabIndex = 1;
            button_Attached_Remove.Text = Properties.Resources.Text_Remove;
            button_Attached_Remove.UseVisualStyleBackColor = true;
            button_Attached_Remove.Click += button_Attached_Remove_Click;

            // button_Attached_RemoveAll
            button_Attached_RemoveAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Attached_RemoveAll.Location = new Point(279, 93);
            button_Attached_RemoveAll.Name = "button_Attached_RemoveAll";
            button_Attached_RemoveAll.Size = new Size(100, 23);
            button_Attached_RemoveAll.TabIndex = 2;
            button_Attached_RemoveAll.Text = Properties.Resources.Text_RemoveAll;
            button_Attached_RemoveAll.UseVisualStyleBackColor = true;
            button_Attached_RemoveAll.Click += button_Attached_RemoveAll_Click;

            // groupBox_Detached
            groupBox_Detached.Controls.Add(button_Detached_RemoveAll);
            groupBox_Detached.Controls.Add(button_Detached_Remove);
            groupBox_Detached.Controls.Add(filesGrid_Detached);
            groupBox_Detached.Dock = DockStyle.Fill;
            groupBox_Detached.Location = new Point(3, 130);
            groupBox_Detached.Name = "groupBox_Detached";
            groupBox_Detached.Size = new Size(384, 122);
            groupBox_Detached.TabIndex = 1;
            groupBox_Detached.TabStop = false;
            groupBox_Detached.Text = Properties.Resources.Verify_Files_groupBox_Detached_Text;

            // button_Detached_RemoveAll
            button_Detached_RemoveAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Detached_RemoveAll.Location = new Point(279, 93);
            button_Detached_RemoveAll.Name = "button_Detached_RemoveAll";
            button_Detached_RemoveAll.Size = new Size(100, 23);
            button_Detached_RemoveAll.TabIndex = 2;
            button_Detached_RemoveAll.Text = Properties.Resources.Text_RemoveAll;
            button_Detached_RemoveAll.UseVisualStyleBackColor = true;
            button_Detached_RemoveAll.Click += button_Detached_RemoveAll_Click;

            // button_Detached_Remove
            button_Detached_Remove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_Detached_Remove.Location = new Point(174, 93);
            button_Detached_Remove.Name = "button_Detached_Remove";
            button_Detached_Remove.Size = new Size(100, 23);
            button_Detached_Remove.TabIndex = 1;
            button_Detached_Remove.Text = Properties.Resources.Text_Remove;
            button_Detached_Remove.UseVisualStyleBackColor = true;
            button_Detached_Remove.Click += button_Detached_Remove_Click;

            // filesGrid_Detached
            filesGrid_Detached.AllowDrop = true;
            filesGrid_Detached.AllowUserToAddRows = false;
            filesGrid_Detached.AllowUserToDeleteRows = false;
            filesGrid_Detached.AllowUserToResizeRows = false;
            filesGrid_Detached.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            filesGrid_Detached.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            filesGrid_Detached.BackgroundColor = SystemColors.Window;
            filesGrid_Detached.BorderStyle = BorderStyle.Fixed3D;
            filesGrid_Detached.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            filesGrid_Detached.ContextMenuStrip = contextMenuStrip_Detached;
            filesGrid_Detached.EditMode = DataGridViewEditMode.EditOnEnter;
            filesGrid_Detached.Location = new Point(5, 20);
            filesGrid_Detached.Name = "filesGrid_Detached";
            filesGrid_Detached.RowHeadersVisible = false;
            filesGrid_Detached.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            filesGrid_Detached.ShowCellErrors = false;
            filesGrid_Detached.ShowEditingIcon = false;
            filesGrid_Detached.ShowRowErrors = false;
            filesGrid_Detached.Size = new Size(374, 65);
            filesGrid_Detached.TabIndex = 0;

            // button_Add
            button_Add.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_Add.Location = new Point(5, 270);
            button_Add.Name = "button_Add";
            button_Add.Size = new Size(100, 23);
            button_Add.TabIndex = 1;
            button_Add.Text = Properties.Resources.Text_Add;
            button_Add.UseVisualStyleBackColor = true;
            button_Add.Click += button_Add_Click;

            // Verify_Files
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(button_Add);
            Controls.Add(tableLayoutPanel);
            Name = "Verify_Files";
            Padding = new Padding(5);
            Size = new Size(400, 300);

            tableLayoutPanel.ResumeLayout(false);
            groupBox_Attached.ResumeLayout(false);
            groupBox_Detached.ResumeLayout(false);
            contextMenuStrip_Attached.ResumeLayout(false);
            contextMenuStrip_Detached.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
