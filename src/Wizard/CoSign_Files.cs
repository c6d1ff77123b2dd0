/*
 * Sets up the file-selection page for co-signing on the shared grid of Base_Files: the output file
 * defaults through InPlaceOutputFile, a detached-marker column is inserted in front, and a
 * source-file column with a "..." button is added at the end. For each added row, FileAddedEvent
 * asks CryptoRoutines.IsDetached whether the signature is detached and drops the row if that call
 * throws. It then fills the source-file cell from the task with the same ID, or else from
 * Verify_Files.GetOutputFile_Detached. Row state lives in cell Tags: a bool in the marker cell and
 * a FilesGrid.CellText in the source-file cell. LoadTasksFromGrid turns those Tags into
 * FileData_CoSign tasks in Context.Tasks, and LoadTasks refills the grid from those tasks.
 */
using System;
using System.Windows.Forms;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Выбор подписанных файлов, подписи которых нужно заверить. Файл результата по умолчанию - сам подписанный файл
    /// (заверяющие подписи добавляются в него); для отсоединенной подписи указывается исходный файл с подписанными
    /// данными (по умолчанию - подписанный файл без расширения подписи, если он есть).
    /// </summary>
    public class CoSign_Files : Base_Files<FileData_CoSign>
    {
        /// <summary>
        /// First column of the grid. Each cell's Tag holds a bool telling whether the row's
        /// signature is detached, and its Value holds only the icon shown for that.
        /// </summary>
        DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
        /// <summary>
        /// Read-only text column for the data file of a detached signature. Its cell Tag holds the
        /// FilesGrid.CellText written by SetSourceFile, which LoadTasksFromGrid casts back.
        /// </summary>
        DataGridViewTextBoxColumn Column_SourceFile = new DataGridViewTextBoxColumn();
        /// <summary>
        /// Button column placed after Column_SourceFile. Its clicks go to
        /// filesGrid_CellContentClick, which opens a file dialog only for detached rows.
        /// </summary>
        DataGridViewButtonColumn Column_SourceFileButton = new DataGridViewButtonColumn();

        public CoSign_Files()
            : base()
        {
            // Every setting below goes to the grid of the chooseFiles control from the base page,
            // so it must come after base().
            FilesGrid filesGrid = chooseFiles.filesGrid;
            filesGrid.Column_InputFile.HeaderText = filesGrid.Column_InputFile.ToolTipText = Resources.Sign_File;
            filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
            filesGrid.Column_Length.ToolTipText = Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            filesGrid.Column_LastWriteTime.Visible = false;
            filesGrid.Column_OutputFile.HeaderText = filesGrid.Column_OutputFile.ToolTipText = Resources.Text_ResultFile;
            filesGrid.OutputFileButtonToolTip = Resources.Text_ResultFile;
            // New rows get their output file from InPlaceOutputFile. LoadTasks hands the same
            // method to TaskFileEntries, so a refilled list uses the same defaults.
            filesGrid.GetOutputFile = InPlaceOutputFile;
            filesGrid.SetupOutputFileDialog = SetupOutputFileDialog;
            // Input files are checked with CryptoRoutines.IsSignedFile.
            filesGrid.CheckInputFile = CryptoRoutines.IsSignedFile;
            // Overwriting is the normal case here: by default the signed file itself is the result.
            filesGrid.ConfirmOverwriteOutputFile = false;

            Column_Detached.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            Column_Detached.HeaderImage = Resources.sc_PapaerClip;
            Column_Detached.Image = Resources.EmptyIcon;
            Column_Detached.MinimumWidth = 25;
            Column_Detached.Name = "Column_Detached";
            Column_Detached.ReadOnly = true;
            Column_Detached.Resizable = DataGridViewTriState.False;
            Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
            Column_Detached.ToolTipText = Resources.Verify_Files_Column_Detached_ToolTipText;
            Column_Detached.Width = 25;
            // Inserting at index 0 puts the marker ahead of the base columns. The handlers look
            // the column up by Column_Detached.Index, so its position does not matter to them.
            filesGrid.Columns.Insert(0, Column_Detached);

            Column_SourceFile.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            Column_SourceFile.FillWeight = 50F;
            Column_SourceFile.HeaderText = Column_SourceFile.ToolTipText = Resources.Text_SourceFile;
            Column_SourceFile.MinimumWidth = 50;
            Column_SourceFile.Name = "Column_SourceFile";
            Column_SourceFile.ReadOnly = true;
            Column_SourceFileButton.HeaderText = "";
            Column_SourceFileButton.Name = "Column_SourceFileButton";
            Column_SourceFileButton.Resizable = DataGridViewTriState.False;
            Column_SourceFileButton.Text = Resources.Text_Ellipsis;
            Column_SourceFileButton.ToolTipText = Resources.Text_ChooseSourceFile;
            Column_SourceFileButton.UseColumnTextForButtonValue = true;
            Column_SourceFileButton.Width = 25;
            // Added after the base columns, so the source file and its button are the last two
            // columns.
            filesGrid.Columns.AddRange(Column_SourceFile, Column_SourceFileButton);

            // FileAddedEvent writes the marker and source-file Tags that LoadTasksFromGrid and the
            // click handler read back.
            filesGrid.FileAddedEvent += filesGrid_FileAddedEvent;
            filesGrid.CellContentClick += filesGrid_CellContentClick;
            // Column_Detached sorts automatically and holds images, so the grid's SortCompare is
            // handled by DataGridViewsRoutines.Column_Detached_SortCompare.
            filesGrid.SortCompare += DataGridViewsRoutines.Column_Detached_SortCompare;
        }

        /// <summary>
        /// Задания по строкам списка. CheckForNextPage - с проверками (первая ошибка выделяет строку и прерывает);
        /// иначе ошибочные файл результата и исходный файл не сохраняются и при возврате выбираются заново.
        /// </summary>
        protected override bool LoadTasksFromGrid(bool CheckForNextPage)
        {
            // Tasks are rebuilt from scratch on every call, so a row removed from the grid leaves
            // no task behind.
            Context.Tasks.Clear();
            // Base64 is set on the type FileData_CoSign, not on a task, so the checkbox applies to
            // all tasks at once.
            FileData_CoSign.Base64 = m_CheckBox_Base64.Checked;
            foreach (FilesGrid.FileEntry entry in chooseFiles.filesGrid.FileEntries)
            {
                // With CheckForNextPage, the first failing entry stops the load and returns false.
                // Without it, a failing entry is still turned into a task.
                if (!CheckFileEntry(entry, CheckForNextPage) && CheckForNextPage)
                    return false;
                // true.Equals gives false for a null or non-bool Tag, so a row without a marker
                // counts as attached.
                bool detached = true.Equals(entry.Row.Cells[Column_Detached.Index].Tag);
                // The cast relies on SetSourceFile having stored a CellText in this Tag, which
                // FileAddedEvent does for every row it keeps.
                FilesGrid.CellText sourceFile = (FilesGrid.CellText)entry.Row.Cells[Column_SourceFile.Index].Tag;
                // Only a detached row whose source CellText is in error blocks the next page; that
                // row is selected and an error is shown. Attached rows never trip this check,
                // because FileAddedEvent gives them an empty CellText with Error false.
                if (CheckForNextPage && detached && sourceFile.Error)
                {
                    chooseFiles.SelectRow(entry.Row);
                    MessageBox.Show(string.Format(Resources.Text_SourceFileNotSet), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The source file reaches the task only for a detached row without an error; every
                // other row gets null. Example: an attached row gives detached false and source
                // null. A detached row whose default name was an error, loaded without checks,
                // gives detached true and source null.
                Context.Tasks.Add(new FileData_CoSign(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, detached, (detached && !sourceFile.Error) ? sourceFile.Text : null));
            }
            return true;
        }

        protected override void LoadTasks()
        {
            // The grid is refilled from Context.Tasks through TaskFileEntries, with
            // InPlaceOutputFile supplying defaults.
            chooseFiles.filesGrid.FileEntries = TaskFileEntries(InPlaceOutputFile);
            // The checkbox is restored from the static value that LoadTasksFromGrid stored.
            m_CheckBox_Base64.Checked = FileData_CoSign.Base64;
        }

        /// <summary>
        /// Prepares the grid's output-file dialog. Both existence checks are off, so the result may
        /// be a new file or a path that does not exist yet.
        /// </summary>
        void SetupOutputFileDialog(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = Resources.Sign_Files_SetupOutputFileDialog;
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }

        /// <summary>
        /// Новая строка: вид подписи (присоединенная или отсоединенная) и исходный файл отсоединенной подписи - из
        /// задания с тем же ID, иначе по имени подписанного файла. Файл, не являющийся подписанным сообщением, убирается.
        /// </summary>
        void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            bool detached;
            try
            {
                // IsDetached reads the added file. Any exception it throws removes the row again
                // and reports the file name with the exception message.
                detached = CryptoRoutines.IsDetached(FileEntry.InputFile);
            }
            catch (Exception ex)
            {
                chooseFiles.filesGrid.Rows.Remove(FileEntry.Row);
                MessageBox.Show(string.Format(Resources.Text_AddFileError, FileEntry.InputFile, ex.Message), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The Tag carries the bool tested by LoadTasksFromGrid and the click handler; Value
            // and ToolTipText only show it. A detached signature gets EmptyIcon and the detached
            // tip, an attached one gets sc_PapaerClip and the attached tip.
            DataGridViewCell cell = FileEntry.Row.Cells[Column_Detached.Index];
            cell.Value = detached ? Resources.EmptyIcon : Resources.sc_PapaerClip;
            cell.ToolTipText = detached ? Resources.Verify_Files_Detached_ToolTipText : Resources.Verify_Files_Attached_ToolTipText;
            cell.Tag = detached;

            // A task with the same ID exists when the grid is refilled from Context.Tasks; its
            // non-empty source file then takes precedence over the default name.
            FileData_CoSign task = GetTaskByID(FileEntry.ID);
            // An attached row gets an empty CellText with Error false. A detached row gets the
            // task's source file if there is one, otherwise whatever CellText
            // GetOutputFile_Detached returns, which may carry Error.
            if (!detached)
                SetSourceFile(FileEntry.Row, new FilesGrid.CellText(false, ""));
            else if (task != null && !string.IsNullOrEmpty(task.SourceFile))
                SetSourceFile(FileEntry.Row, new FilesGrid.CellText(false, task.SourceFile));
            else
                SetSourceFile(FileEntry.Row, Verify_Files.GetOutputFile_Detached(FileEntry.InputFile, false, null));
        }

        /// <summary>
        /// Кнопка "..." отсоединенной подписи: выбор исходного файла.
        /// </summary>
        void filesGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks have RowIndex -1. Clicks in any column other than the "..." button,
            // including the base grid's output-file button, are left to other handlers.
            if (e.RowIndex < 0 || e.ColumnIndex != Column_SourceFileButton.Index)
                return;
            DataGridViewRow row = chooseFiles.filesGrid.Rows[e.RowIndex];
            // An attached signature carries its data.
            if (!true.Equals(row.Cells[Column_Detached.Index].Tag))
                return;
            // The dialog demands an existing file and path. On OK the chosen path replaces the
            // source cell as a CellText without error; Cancel leaves the cell unchanged.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Resources.Text_ChooseSourceFile;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SetSourceFile(row, new FilesGrid.CellText(false, dialog.FileName));
            }
        }

        /// <summary>
        /// Кладет CellText в Tag ячейки исходного файла и показывает его; ошибка выделяется цветом.
        /// </summary>
        void SetSourceFile(DataGridViewRow Row, FilesGrid.CellText SourceFile)
        {
            DataGridViewCell cell = Row.Cells[Column_SourceFile.Index];
            cell.Tag = SourceFile;
            // The same text goes to Value and to the tooltip, so a long path can be read in full
            // by hovering over it.
            cell.Value = cell.ToolTipText = SourceFile.Text;
            // Error cells use the DataGridViewsRoutines error colours for both normal and selected
            // state. Otherwise the grid's row defaults are written back, which clears any red left
            // from an earlier error.
            cell.Style.ForeColor = SourceFile.Error ? DataGridViewsRoutines.ErrorForeColor : chooseFiles.filesGrid.RowsDefaultCellStyle.ForeColor;
            cell.Style.SelectionForeColor = SourceFile.Error ? DataGridViewsRoutines.ErrorSelectionForeColor : chooseFiles.filesGrid.RowsDefaultCellStyle.SelectionForeColor;
        }
    }
}
