/*
 * Runs the encryption wizard's file-selection page. The constructor labels the grid columns and
 * hooks in the routines that name output files and set up the save dialog. Moving forward or back
 * turns the grid rows into FileData_Encrypt tasks in Context.Tasks, and LoadTasks rebuilds the
 * grid from those tasks. A default output path is the input path plus the default encryption
 * extension. The Base64 checkbox is copied to and from a static on FileData_Encrypt, so one
 * setting applies to every task.
 */
using System;
using System.Windows.Forms;
using SPS.Crypto;
using CryptoClient;
using CryptoClient.Wizard;
using SPS.UI;
using System.IO;
using System.Collections.Generic;

namespace CryptoClient.Wizard
{
    public class Encrypt_Files : Base_Files<FileData_Encrypt>
    {
        public Encrypt_Files()
            : base()
        {
            chooseFiles.filesGrid.Column_InputFile.HeaderText = CryptoClient.Properties.Resources.Base_Files_Column_InputFile_HeaderText;
            chooseFiles.filesGrid.Column_InputFile.ToolTipText = CryptoClient.Properties.Resources.Base_Files_Column_InputFile_HeaderText;
            chooseFiles.filesGrid.Column_Length.HeaderText = CryptoClient.Properties.Resources.Base_Files_Column_Length_HeaderText;
            chooseFiles.filesGrid.Column_Length.ToolTipText = CryptoClient.Properties.Resources.Base_Files_Column_Length_ToolTipText;
            chooseFiles.filesGrid.Column_OutputFile.HeaderText = CryptoClient.Properties.Resources.Encrypt_File;
            chooseFiles.filesGrid.Column_OutputFile.ToolTipText = CryptoClient.Properties.Resources.Encrypt_File;
            chooseFiles.filesGrid.OutputFileButtonToolTip = CryptoClient.Properties.Resources.Encrypt_Files_GetOutputFileButtonToolTip;
            chooseFiles.filesGrid.GetOutputFile = GetOutputFile;
            chooseFiles.filesGrid.SetupOutputFileDialog = SetupOutputFileDialog;
        }

        /// <summary>
        /// Runs the overwrite check first, then rebuilds the task list from scratch. It returns
        /// false at the first entry that fails CheckFileEntry, which leaves Context.Tasks holding
        /// only the entries before it.
        /// </summary>
        public override bool CanGoNextPage()
        {
            chooseFiles.filesGrid.ClearSelection();

            if (!CheckFileOverwrite())
                return false;

            // Clearing first stops tasks from an earlier visit to this page from being added
            // twice.
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry entry in chooseFiles.filesGrid.FileEntries)
            {
                if (!CheckFileEntry(entry, true))
                    return false;
                FileData_Encrypt data = new FileData_Encrypt(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text);
                Context.Tasks.Add(data);
            }
            FileData_Encrypt.Base64 = m_CheckBox_Base64.Checked;
            return CheckTasks();
        }

        public override bool CanGoPreviousPage()
        {
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry entry in chooseFiles.filesGrid.FileEntries)
            {
                // The result is ignored and false is passed, so going back keeps every row as a
                // task and never blocks navigation.
                CheckFileEntry(entry, false);
                FileData_Encrypt data = new FileData_Encrypt(entry.ID, entry.InputFile, entry.InputFileSize, entry.OutputFile.Text);
                Context.Tasks.Add(data);
            }
            FileData_Encrypt.Base64 = m_CheckBox_Base64.Checked;
            return true;
        }

        protected override void LoadTasks()
        {
            List<FilesGrid.FileEntry> fileEntries = new List<FilesGrid.FileEntry>(Context.Tasks.Count);
            foreach (FileData data in Context.Tasks)
            {
                // Rows whose input file Program.AllowAddFile refuses are dropped without notice.
                if (!Program.AllowAddFile(data.InputFile))
                    continue;
                // A saved task with no output path gets the default computed with Row null, so a
                // target that already exists shows as the file-exists message.
                if (string.IsNullOrEmpty(data.OutputFile))
                    fileEntries.Add(new FilesGrid.FileEntry(data.ID, data.InputFile, data.InputFileSize, GetOutputFile(data.InputFile, false, null)));
                else
                    fileEntries.Add(new FilesGrid.FileEntry(data.ID, data.InputFile, data.InputFileSize, new FilesGrid.CellText(false, data.OutputFile)));
            }
            chooseFiles.filesGrid.FileEntries = fileEntries;
            m_CheckBox_Base64.Checked = FileData_Encrypt.Base64;
        }

        /// <summary>
        /// With FileNameOnly, returns the input plus the extension, unflagged. With Row null, it
        /// also checks the disk: for example "a.txt" becomes "a.txt" plus the extension, and it is
        /// flagged true with the Text_FileExists message if that file exists. With a Row, the
        /// cell's current value is kept unless it is empty or equals FileRoutines.GetFilePath of
        /// the input; in those cases it falls back to the Row-null case.
        /// </summary>
        public static FilesGrid.CellText GetOutputFile(string InputFile, bool FileNameOnly, DataGridViewRow Row)
        {
            if (FileNameOnly)
            {
                string fileName = InputFile + CryptoClient.Properties.Resources.DefaultEncryptExtension;
                return new FilesGrid.CellText(false, fileName);
            }
            if (Row == null)
            {
                string outputFile = InputFile + CryptoClient.Properties.Resources.DefaultEncryptExtension;
                if (File.Exists(outputFile))
                    return new FilesGrid.CellText(true, string.Format(CryptoClient.Properties.Resources.Text_FileExists, outputFile));
                else
                    return new FilesGrid.CellText(false, outputFile);
            }
            else
            {
                string outputFile = Row.Cells["Column_OutputFile"].Value as string;
                if (string.IsNullOrEmpty(outputFile) || outputFile == FileRoutines.GetFilePath(InputFile))
                    return GetOutputFile(InputFile, FileNameOnly, null);
                else
                    return new FilesGrid.CellText(false, outputFile);
            }
        }

        void SetupOutputFileDialog(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = CryptoClient.Properties.Resources.Encrypt_Files_SetupOutputFileDialog;
            // Both checks are off so the dialog accepts a path that does not exist yet, as a new
            // output file would.
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }
    }
}
