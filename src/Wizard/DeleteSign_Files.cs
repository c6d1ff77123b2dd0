/*
 * Sets up the file-selection page for removing signatures on the shared grid of Base_Files: a
 * detached-marker column goes in front, a link column for the data file goes at the end, and the
 * output file defaults through InPlaceOutputFile. For each added row, FileAddedEvent takes the
 * detached flag and data file from the task with the same ID. Otherwise it calls
 * CryptoRoutines.IsDetached and derives the data file with Verify_Files.GetOutputFile_Detached.
 * SetDetached then stores a bool Tag in the marker cell and a string-or-null Tag in the link cell;
 * clicking the link picks another data file. LoadTasksFromGrid reads those Tags into
 * FileData_DeleteSign tasks and refuses to go on while a detached row has no data file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Выбор подписанных файлов, из которых удаляются подписи. Результат по умолчанию записывается на место
    /// подписанного файла. Для отсоединенной подписи нужен файл данных: по умолчанию - файл подписи без
    /// расширения подписи, если он есть; щелчок по ссылке в колонке "Файл данных" выбирает другой.
    /// </summary>
    public class DeleteSign_Files : Base_Files<FileData_DeleteSign>
    {
        /// <summary>
        /// First column. Its Tag is the bool detached flag, written only by SetDetached and read
        /// elsewhere with a (bool) cast.
        /// </summary>
        DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
        /// <summary>
        /// Link column whose Tag holds the data-file path, or null while none is known. In that
        /// case the link text asks the user to choose one.
        /// </summary>
        DataGridViewLinkColumn Column_SourceFile = new DataGridViewLinkColumn();

        public DeleteSign_Files()
            : base()
        {
            FilesGrid filesGrid = chooseFiles.filesGrid;
            filesGrid.Column_InputFile.HeaderText = filesGrid.Column_InputFile.ToolTipText = Resources.Sign_File;
            filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
            filesGrid.Column_Length.ToolTipText = Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            filesGrid.Column_LastWriteTime.Visible = false;
            filesGrid.Column_OutputFile.HeaderText = filesGrid.Column_OutputFile.ToolTipText = Resources.Text_ResultFile;
            filesGrid.OutputFileButtonToolTip = Resources.Text_ResultFile;
            filesGrid.GetOutputFile = InPlaceOutputFile;
            filesGrid.SetupOutputFileDialog = SetupOutputFileDialog;
            filesGrid.CheckInputFile = CryptoRoutines.IsSignedFile;

            Column_Detached.DefaultHeaderCellType = typeof(DataGridViewsRoutines.DataGridViewColumnHeaderCell_WithImage);
            Column_Detached.DefaultCellStyle.BackColor = SystemColors.Control;
            Column_Detached.HeaderImage = Resources.sc_PapaerClip;
            Column_Detached.Image = Resources.EmptyIcon;
            Column_Detached.MinimumWidth = 25;
            Column_Detached.Name = "Column_Detached";
            Column_Detached.ReadOnly = true;
            Column_Detached.Resizable = DataGridViewTriState.False;
            Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
            Column_Detached.ToolTipText = Resources.Verify_Files_Column_Detached_ToolTipText;
            Column_Detached.Width = 25;
            // Inserting at index 0 puts the marker ahead of the base columns. Code finds it
            // through Column_Detached.Index.
            filesGrid.Columns.Insert(0, Column_Detached);

            // Added before its properties are set; it lands after all the base columns.
            filesGrid.Columns.Add(Column_SourceFile);
            Column_SourceFile.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            Column_SourceFile.FillWeight = 40F;
            Column_SourceFile.HeaderText = Column_SourceFile.ToolTipText = Resources.Verify_Files_Column_OutputFile_HeaderText;
            Column_SourceFile.Name = "Column_SourceFile";
            Column_SourceFile.ReadOnly = true;
            // With TrackVisitedState false, a clicked link does not switch to the visited colour,
            // so the colour chosen in SetDetached stays.
            Column_SourceFile.TrackVisitedState = false;

            // FileAddedEvent must run for each row, because LoadTasksFromGrid casts the marker Tag
            // it writes with (bool).
            filesGrid.FileAddedEvent += filesGrid_FileAddedEvent;
            filesGrid.CellContentClick += filesGrid_CellContentClick;
            filesGrid.SortCompare += DataGridViewsRoutines.Column_Detached_SortCompare;
        }

        /// <summary>
        /// Задачи по строкам списка; при переходе вперед - только если у каждого файла есть результат, а у
        /// отсоединенной подписи - файл данных.
        /// </summary>
        protected override bool LoadTasksFromGrid(bool CheckForNextPage)
        {
            // Base64 is set on the type FileData_DeleteSign, so the checkbox applies to all tasks
            // at once.
            FileData_DeleteSign.Base64 = m_CheckBox_Base64.Checked;
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry entry in chooseFiles.filesGrid.FileEntries)
            {
                // With CheckForNextPage, the first failing entry ends the load with false. Without
                // it, the entry still becomes a task.
                if (!CheckFileEntry(entry, CheckForNextPage) && CheckForNextPage)
                    return false;
                // Rows whose IsDetached call threw were removed in FileAddedEvent, so every
                // remaining row has the bool written by SetDetached.
                bool detached = (bool)entry.Row.Cells[Column_Detached.Index].Tag;
                // The "as" cast gives null both for an attached row and for a detached row with no
                // data file yet.
                string sourceFile = entry.Row.Cells[Column_SourceFile.Index].Tag as string;
                // Only a detached row without a data file blocks the next page. Loaded without
                // checks, such a row still becomes a task with a null source file.
                if (CheckForNextPage && detached && sourceFile == null)
                {
                    chooseFiles.SelectRow(entry.Row);
                    MessageBox.Show(string.Format(Resources.Text_SourceFileNotSet), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                Context.Tasks.Add(new FileData_DeleteSign(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, detached, sourceFile));
            }
            return true;
        }

        protected override void LoadTasks()
        {
            // The checkbox is restored from the static Base64 first, and then the grid is refilled
            // from Context.Tasks with InPlaceOutputFile supplying defaults.
            m_CheckBox_Base64.Checked = FileData_DeleteSign.Base64;
            chooseFiles.filesGrid.FileEntries = TaskFileEntries(InPlaceOutputFile);
        }

        /// <summary>
        /// Подпись файла присоединенная или отсоединенная (у задачи со страницы - как было выбрано) и файл
        /// данных отсоединенной подписи.
        /// </summary>
        void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            // A task with this ID means the row came back from Context.Tasks. Its detached flag
            // and data file are reused as they were, and the file is not read again.
            FileData_DeleteSign task = GetTaskByID(FileEntry.ID);
            bool detached;
            string sourceFile = null;
            if (task != null)
            {
                detached = task.Detached;
                sourceFile = task.SourceFile;
            }
            else
                try
                {
                    // The file is read only for a row without a task. Any exception removes the
                    // row again and reports the file name with the exception message.
                    detached = CryptoRoutines.IsDetached(FileEntry.InputFile);
                }
                catch (Exception ex)
                {
                    chooseFiles.filesGrid.Rows.Remove(FileEntry.Row);
                    MessageBox.Show(string.Format(Resources.Text_AddFileError, FileEntry.InputFile, ex.Message), Resources.Text_Error, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            // A detached row with no known data file gets the derived default. An error result is
            // dropped, leaving null so the link asks for a choice; this also applies to a saved
            // task whose source file was null.
            if (detached && sourceFile == null)
            {
                FilesGrid.CellText derived = Verify_Files.GetOutputFile_Detached(FileEntry.InputFile, false, null);
                if (!derived.Error)
                    sourceFile = derived.Text;
            }
            // SetDetached always writes both cells together, so the marker Tag and the link Tag
            // agree.
            SetDetached(FileEntry.Row, detached, sourceFile);
        }

        void SetDetached(DataGridViewRow Row, bool Detached, string SourceFile)
        {
            DataGridViewCell cell = Row.Cells[Column_Detached.Index];
            // A detached signature shows EmptyIcon and the detached tip; an attached one shows
            // sc_PapaerClip and the attached tip.
            cell.Value = Detached ? Resources.EmptyIcon : Resources.sc_PapaerClip;
            cell.ToolTipText = Detached ? Resources.Verify_Files_Detached_ToolTipText : Resources.Verify_Files_Attached_ToolTipText;
            cell.Tag = Detached;

            DataGridViewLinkCell source = (DataGridViewLinkCell)Row.Cells[Column_SourceFile.Index];
            source.Tag = SourceFile;
            // An attached row shows empty text. A detached row shows its path, or
            // Text_ChooseSourceFile when the path is null. The same string is used as the tooltip.
            source.Value = source.ToolTipText = !Detached ? "" : SourceFile ?? Resources.Text_ChooseSourceFile;
            // The error colour marks a detached row still missing its data file. All other rows
            // use blue for both normal and active links.
            source.LinkColor = source.ActiveLinkColor = (Detached && SourceFile == null) ? DataGridViewsRoutines.ErrorForeColor : Color.Blue;
        }

        /// <summary>
        /// Ссылка в колонке "Файл данных" отсоединенной подписи выбирает файл данных.
        /// </summary>
        void filesGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks have RowIndex -1, and clicks in other columns are ignored here.
            if (e.RowIndex < 0 || e.ColumnIndex != Column_SourceFile.Index)
                return;
            DataGridViewRow row = chooseFiles.filesGrid.Rows[e.RowIndex];
            // An attached row has an empty link and no data file to choose.
            if (!(bool)row.Cells[Column_Detached.Index].Tag)
                return;
            string sourceFile = row.Cells[Column_SourceFile.Index].Tag as string;
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = Resources.Text_ChooseSourceFile;
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                // The dialog opens in the folder of the current data file, or, when there is none,
                // in the folder of the row's input file. A current file name is preselected.
                dialog.InitialDirectory = Path.GetDirectoryName(sourceFile ?? chooseFiles.filesGrid.GetRowsInputFile(row));
                if (sourceFile != null)
                    dialog.FileName = Path.GetFileName(sourceFile);
                // On OK the chosen path is stored with detached kept true, which also turns the
                // link blue. Cancel leaves the row unchanged.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SetDetached(row, true, dialog.FileName);
            }
        }

        /// <summary>
        /// Both existence checks are off, so the result may be a new file or a path that does not
        /// exist yet.
        /// </summary>
        void SetupOutputFileDialog(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = Resources.Text_ResultFile;
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }
    }
}
