/*
 * Sets up the file page for adding a signature to files that are already signed, and keeps for
 * each grid row the source data file that a detached signature needs. When a file is added,
 * filesGrid_FileAddedEvent finds that source next to the signature or asks the user for it, and
 * records it in SourceFiles by row ID. LoadTasksFromGrid later turns each row plus that record
 * into a FileData_AddSign task. LoadTasks rebuilds the record from existing tasks before it
 * refills the grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Выбор подписанных файлов для добавления подписи; файл результата по умолчанию - исходный с расширением подписи.
    /// Для отсоединенной подписи исходный файл с подписанными данными - файл подписи без расширения подписи, если он есть,
    /// иначе его выбирает пользователь при добавлении файла.
    /// </summary>
    public class AddSign_Files : Base_Files<FileData_AddSign>
    {
        /// <summary>
        /// Исходные файлы по ID строки: null - присоединенная подпись.
        /// </summary>
        private Dictionary<Guid, string> SourceFiles = new Dictionary<Guid, string>();

        /// <summary>
        /// Relabels the inherited grid for signed input files and plugs in this page's default
        /// output name rule, the output dialog setup, the signed-file check for input files, and
        /// the handler that resolves source files.
        /// </summary>
        public AddSign_Files()
            : base()
        {
            chooseFiles.filesGrid.Column_InputFile.HeaderText = Resources.Sign_File;
            chooseFiles.filesGrid.Column_InputFile.ToolTipText = Resources.Sign_File;
            chooseFiles.filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
            chooseFiles.filesGrid.Column_Length.ToolTipText = Resources.Verify_Files_Column_Length_ToolTipText_Attached;
            chooseFiles.filesGrid.Column_OutputFile.HeaderText = Resources.Text_ResultFile;
            chooseFiles.filesGrid.Column_OutputFile.ToolTipText = Resources.Text_ResultFile;
            chooseFiles.filesGrid.OutputFileButtonToolTip = Resources.Sign_Files_GetOutputFileButtonToolTip;
            chooseFiles.filesGrid.GetOutputFile = GetOutputFile;
            chooseFiles.filesGrid.SetupOutputFileDialog = SetupOutputFileDialog;
            chooseFiles.filesGrid.CheckInputFile = CryptoRoutines.IsSignedFile;
            chooseFiles.filesGrid.FileAddedEvent += filesGrid_FileAddedEvent;
        }

        protected override bool LoadTasksFromGrid(bool CheckForNextPage)
        {
            // Tasks are rebuilt from scratch on each call, so rows removed from the grid drop out
            // of the context.
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry entry in chooseFiles.filesGrid.FileEntries)
            {
                // When CheckForNextPage is false, a failing entry is still turned into a task;
                // only the check for leaving the page stops early and returns false.
                if (!CheckFileEntry(entry, CheckForNextPage) && CheckForNextPage)
                    return false;
                string sourceFile = SourceFiles[entry.ID];
                // A non-null source marks the task as detached, which matches the rule that
                // SourceFiles holds null for attached signatures.
                Context.Tasks.Add(new FileData_AddSign(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, sourceFile != null, sourceFile));
            }
            // Base64 is static, so the checkbox sets one output mode for all add-sign tasks at
            // once.
            FileData_AddSign.Base64 = m_CheckBox_Base64.Checked;
            return true;
        }

        protected override void LoadTasks()
        {
            foreach (FileData_AddSign data in Context.Tasks)
                SourceFiles[data.ID] = data.Detached ? data.SourceFile : null;
            chooseFiles.filesGrid.FileEntries = TaskFileEntries(GetOutputFile);
            m_CheckBox_Base64.Checked = FileData_AddSign.Base64;
        }

        /// <summary>
        /// Новый файл: отсоединенной подписи нужен исходный файл (рядом, без расширения подписи, или выбранный
        /// пользователем); без него файл не добавляется.
        /// </summary>
        private void filesGrid_FileAddedEvent(object Sender, FilesGrid.FileEntry FileEntry)
        {
            // A row that is already known keeps its recorded source.
            if (SourceFiles.ContainsKey(FileEntry.ID))
                return;
            string sourceFile = null;
            if (CryptoRoutines.IsDetached(FileEntry.InputFile))
            {
                // For example, a signature named report.doc followed by the sign extension yields
                // report.doc as the source. A name without that extension yields an empty name,
                // which fails the existence check and leads to the dialog.
                sourceFile = FileEntry.InputFile.EndsWith(Resources.DefaultSignExtension, StringComparison.OrdinalIgnoreCase)
                    ? FileEntry.InputFile.Substring(0, FileEntry.InputFile.Length - Resources.DefaultSignExtension.Length) : "";
                if (!File.Exists(sourceFile))
                    using (OpenFileDialog dialog = new OpenFileDialog())
                    {
                        dialog.Title = Resources.Text_ChooseSourceFile;
                        dialog.CheckFileExists = true;
                        dialog.CheckPathExists = true;
                        if (dialog.ShowDialog(this) != DialogResult.OK)
                        {
                            // Cancelling drops the row, so a detached signature never stays in the
                            // grid without a source.
                            chooseFiles.filesGrid.Rows.Remove(FileEntry.Row);
                            return;
                        }
                        sourceFile = dialog.FileName;
                    }
            }
            SourceFiles[FileEntry.ID] = sourceFile;
        }

        public static FilesGrid.CellText GetOutputFile(string InputFile, bool FileNameOnly, DataGridViewRow Row)
        {
            FilesGrid.CellText typed = TypedOutputFile(InputFile, Row);
            if (typed != null)
                return typed;

            // For example, input C:\a.doc gives C:\a.doc with the sign extension appended. With
            // FileNameOnly set, the existence test is skipped.
            string outputFile = InputFile + Resources.DefaultSignExtension;
            if (!FileNameOnly && File.Exists(outputFile))
                return new FilesGrid.CellText(true, string.Format(Resources.Text_FileExists, outputFile));
            return new FilesGrid.CellText(false, outputFile);
        }

        void SetupOutputFileDialog(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = Resources.Sign_Files_SetupOutputFileDialog;
            // The operation creates the result file, so the file need not exist yet.
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }
    }
}
