/*
 * Sets up the file-selection page for decryption on the shared grid of Base_Files and turns each
 * row into a FileData_Decrypt task. The output-file default comes from GetOutputFile: the grid
 * calls it for new rows, and LoadTasks passes it to TaskFileEntries when refilling from
 * Context.Tasks. LoadTasksFromGrid rebuilds Context.Tasks from the grid and stops at the first
 * failing entry only when CheckForNextPage is set.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Выбор зашифрованных файлов; расшифрованный файл по умолчанию - исходный без расширения шифрования.
    /// </summary>
    public class Decrypt_Files : Base_Files<FileData_Decrypt>
    {
        public Decrypt_Files()
            : base()
        {
            chooseFiles.filesGrid.Column_InputFile.HeaderText = CryptoClient.Properties.Resources.Encrypt_File;
            chooseFiles.filesGrid.Column_InputFile.ToolTipText = CryptoClient.Properties.Resources.Encrypt_File;
            chooseFiles.filesGrid.Column_Length.HeaderText = CryptoClient.Properties.Resources.Base_Files_Column_Length_HeaderText;
            chooseFiles.filesGrid.Column_Length.ToolTipText = CryptoClient.Properties.Resources.Decrypt_Files_Column_Length_ToolTipText;
            chooseFiles.filesGrid.Column_OutputFile.HeaderText = CryptoClient.Properties.Resources.Decrypt_File;
            chooseFiles.filesGrid.Column_OutputFile.ToolTipText = CryptoClient.Properties.Resources.Decrypt_File;
            chooseFiles.filesGrid.OutputFileButtonToolTip = CryptoClient.Properties.Resources.Decrypt_File;
            chooseFiles.filesGrid.GetOutputFile = GetOutputFile;
            chooseFiles.filesGrid.SetupOutputFileDialog = SetupOutputFileDialog;
            // Decrypted data is written as it is: there is no Base64 choice here.
            m_CheckBox_Base64.Visible = false;
        }

        protected override bool LoadTasksFromGrid(bool CheckForNextPage)
        {
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry entry in chooseFiles.filesGrid.FileEntries)
            {
                // With CheckForNextPage, the first failing entry ends the load with false. Without
                // it, every entry becomes a task.
                if (!CheckFileEntry(entry, CheckForNextPage) && CheckForNextPage)
                    return false;
                Context.Tasks.Add(new FileData_Decrypt(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text, null));
            }
            return true;
        }

        protected override void LoadTasks()
        {
            chooseFiles.filesGrid.FileEntries = TaskFileEntries(GetOutputFile);
        }

        public static FilesGrid.CellText GetOutputFile(string InputFile, bool FileNameOnly, DataGridViewRow Row)
        {
            // If TypedOutputFile returns a name the user entered for this row, that name is kept
            // as it is, with no default and no existence check.
            FilesGrid.CellText typed = TypedOutputFile(InputFile, Row);
            if (typed != null)
                return typed;

            // The default name drops the encryption extension (any last extension of a file named otherwise).
            string outputFile = InputFile.EndsWith(CryptoClient.Properties.Resources.DefaultEncryptExtension, StringComparison.OrdinalIgnoreCase)
                ? InputFile.Substring(0, InputFile.Length - CryptoClient.Properties.Resources.DefaultEncryptExtension.Length)
                : Path.Combine(Path.GetDirectoryName(InputFile), Path.GetFileNameWithoutExtension(InputFile));
            // Example: "a.txt" followed by DefaultEncryptExtension gives "a.txt", and "report.bin"
            // gives "report" in the same folder. With FileNameOnly false, an existing file at that
            // path returns an error CellText holding the Text_FileExists message instead of the
            // name.
            if (!FileNameOnly && File.Exists(outputFile))
                return new FilesGrid.CellText(true, string.Format(CryptoClient.Properties.Resources.Text_FileExists, outputFile));
            return new FilesGrid.CellText(false, outputFile);
        }

        /// <summary>
        /// Both existence checks are off, so the decrypted file may be a new file in a folder that
        /// does not exist yet.
        /// </summary>
        void SetupOutputFileDialog(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = CryptoClient.Properties.Resources.Decrypt_File;
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }
    }
}
