/*
 * Wizard page where the user lists files to sign. Each file is paired with a suggested signature
 * output path, and the grid rows become FileData_Sign tasks when the user moves forward or back.
 * The grid calls back into GetOutputFile for output names and into SetupOutputFileDialog before
 * showing its file dialog. Both navigation methods copy the attached, zip and base64 checkbox
 * states into static flags on FileData_Sign, and LoadTasks reads them back, so the choices survive
 * between visits. DefaultExtension is static and the zip checkbox rewrites it, so every later
 * output name depends on that checkbox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
    // Подпись файлов
    public class Sign_Files : Base_Files<FileData_Sign>
    {
        /// <summary>
        /// Static so the static GetOutputFile can read it. It is shared by every instance of the
        /// page and starts as the plain signature extension.
        /// </summary>
        private static string DefaultExtension = Resources.DefaultSignExtension;
        private CheckBox checkBox_Attached = new CheckBox();
        private CheckBox checkBox_Zip = new CheckBox();

        public Sign_Files()
            : base()
        {
            chooseFiles.filesGrid.Column_InputFile.HeaderText = Resources.Base_Files_Column_InputFile_HeaderText;
            chooseFiles.filesGrid.Column_InputFile.ToolTipText = Resources.Base_Files_Column_InputFile_HeaderText;
            chooseFiles.filesGrid.Column_Length.HeaderText = Resources.Base_Files_Column_Length_HeaderText;
            chooseFiles.filesGrid.Column_Length.ToolTipText = Resources.Base_Files_Column_Length_ToolTipText;
            chooseFiles.filesGrid.Column_OutputFile.HeaderText = Resources.Sign_File;
            chooseFiles.filesGrid.Column_OutputFile.ToolTipText = Resources.Sign_File;
            chooseFiles.filesGrid.OutputFileButtonToolTip = Resources.Sign_Files_GetOutputFileButtonToolTip;
            chooseFiles.filesGrid.GetOutputFile = GetOutputFile;
            chooseFiles.filesGrid.SetupOutputFileDialog = this.SetupOutputFileDialog;

            // Frees 50 pixels at the bottom of the file chooser for the checkboxes placed at
            // Height-45 and Height-25 and for the base64 box moved to Height-80.
            chooseFiles.Height -= 50;

            this.checkBox_Attached.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.checkBox_Attached.Checked = true;
            this.checkBox_Attached.Location = new System.Drawing.Point(5, this.Height - 45);
            this.checkBox_Attached.Name = "checkBox_Attached";
            this.checkBox_Attached.Size = new System.Drawing.Size(this.Width - 10, 25);
            this.checkBox_Attached.TabIndex = 1;
            this.checkBox_Attached.Text = Resources.Sign_Files_checkBox_Attached_Text;
            this.checkBox_Attached.UseVisualStyleBackColor = true;
            this.checkBox_Attached.CheckedChanged += new System.EventHandler(this.CheckBox_Attached_CheckedChanged);

            this.checkBox_Zip.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.checkBox_Zip.Checked = false;
            this.checkBox_Zip.Location = new System.Drawing.Point(5, this.Height - 25);
            this.checkBox_Zip.Name = "checkBox_Zip";
            this.checkBox_Zip.Size = new System.Drawing.Size(this.Width - 10, 25);
            this.checkBox_Zip.TabIndex = 2;
            this.checkBox_Zip.Text = Resources.Encrypt_Files_Zip;
            this.checkBox_Zip.UseVisualStyleBackColor = true;
            this.checkBox_Zip.CheckedChanged += new System.EventHandler(this.CheckBox_Zip_CheckedChanged);

            this.m_CheckBox_Base64.Location = new System.Drawing.Point(this.m_CheckBox_Base64.Left, this.Height - 80);

            Controls.Add(this.checkBox_Attached);
            Controls.Add(this.checkBox_Zip);
        }

        private void CheckBox_Attached_CheckedChanged(object sender, EventArgs e)
        {
            // Zipping is only offered for attached signatures, so clearing the attached box
            // disables zip and unchecks it.
            this.checkBox_Zip.Enabled = this.checkBox_Attached.Checked;
            if (!this.checkBox_Attached.Checked)
                this.checkBox_Zip.Checked = false;
        }

        private void CheckBox_Zip_CheckedChanged(object sender, EventArgs e)
        {
            // With zip checked, an input file gets the signature extension followed by the zip
            // extension appended to its full name.
            DefaultExtension = this.checkBox_Zip.Checked? Resources.DefaultSignExtension + Resources.DefaultZipExtension : Resources.DefaultSignExtension;

            // Rebuilds every row with a freshly computed default name. A null row forces the
            // existence check, and any output path the user typed is replaced.
            List<FilesGrid.FileEntry> fileEntriesNew = new List<FilesGrid.FileEntry>();
            foreach (FilesGrid.FileEntry fileEntry in chooseFiles.filesGrid.FileEntries)
            {
                fileEntriesNew.Add(new FilesGrid.FileEntry(fileEntry.ID, fileEntry.InputFile, fileEntry.InputFileSize, GetOutputFile(fileEntry.InputFile, false, null)));
            }
            chooseFiles.filesGrid.FileEntries = fileEntriesNew;
        }

        /// <summary>
        /// Вызывается при попытке перехода к следующей странице Wizard'а
        /// </summary>
        /// <returns>true, если переход возможен</returns>
        public override bool CanGoNextPage()
        {
            chooseFiles.filesGrid.ClearSelection();

            // Fails before Context.Tasks is touched, so the previous task list stays intact.
            if (!CheckFileOverwrite())
                return false;

            // Tasks are rebuilt from scratch. If an entry fails CheckFileEntry, the method returns
            // with only the entries before it in Context.Tasks.
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry fileEntry in chooseFiles.filesGrid.FileEntries)
            {
                if (!CheckFileEntry(fileEntry, true))
                    return false;
                FileData_Sign fileData = new FileData_Sign(fileEntry.ID, fileEntry.InputFile, fileEntry.InputFileSize, fileEntry.OutputFile.Text);
                Context.Tasks.Add(fileData);
            }

            // These flags are static, so one setting applies to every task.
            FileData_Sign.Detached = !this.checkBox_Attached.Checked;
            FileData_Sign.Zip = this.checkBox_Zip.Checked;
            FileData_Sign.Base64 = this.m_CheckBox_Base64.Checked;
            
            return CheckTasks();
        }

        /// <summary>
        /// Вызывается при попытке перехода к предыдущей странице Wizard'а
        /// </summary>
        /// <returns>true, если переход возможен</returns>
        public override bool CanGoPreviousPage()
        {
            Context.Tasks.Clear();
            foreach (FilesGrid.FileEntry fileEntry in chooseFiles.filesGrid.FileEntries)
            {
                // Going back never blocks: the CheckFileEntry result is ignored, every row is
                // saved, and the method always returns true.
                CheckFileEntry(fileEntry, false);

                FileData_Sign fileData = new FileData_Sign(fileEntry.ID, fileEntry.InputFile, fileEntry.InputFileSize, fileEntry.OutputFile.Text);
                Context.Tasks.Add(fileData);
            }

            FileData_Sign.Detached = !this.checkBox_Attached.Checked;
            FileData_Sign.Zip = this.checkBox_Zip.Checked;
            FileData_Sign.Base64 = this.m_CheckBox_Base64.Checked;

            return true;
        }

        protected override void LoadTasks()
        {
            // Only files that Program.AllowAddFile accepts are restored. Tasks without an output
            // path get a computed default, and the others keep their saved path as an unflagged
            // cell.
            List<FilesGrid.FileEntry> fileEntries = new List<FilesGrid.FileEntry>(Context.Tasks.Count);
            foreach (FileData fileData in Context.Tasks)
                if (Program.AllowAddFile(fileData.InputFile))
                {
                    if (string.IsNullOrEmpty(fileData.OutputFile))
                        fileEntries.Add(new FilesGrid.FileEntry(fileData.ID, fileData.InputFile, fileData.InputFileSize, GetOutputFile(fileData.InputFile, false, null)));
                    else
                        fileEntries.Add(new FilesGrid.FileEntry(fileData.ID, fileData.InputFile, fileData.InputFileSize, new FilesGrid.CellText(false, fileData.OutputFile)));
                }
            chooseFiles.filesGrid.FileEntries = fileEntries;

            // Setting Checked raises CheckedChanged only when the value changes, so zip's Enabled
            // state is set explicitly here. If the zip value changes, its handler recomputes
            // DefaultExtension and regenerates every output name loaded above.
            checkBox_Attached.Checked = !FileData_Sign.Detached;
            checkBox_Zip.Enabled = this.checkBox_Attached.Checked;
            checkBox_Zip.Checked = FileData_Sign.Zip;
            m_CheckBox_Base64.Checked = FileData_Sign.Base64;
        }

        /// <summary>
        /// Builds the output cell in three cases. FileNameOnly returns input plus DefaultExtension
        /// with no disk check. A null row returns the same name, but flags it with the
        /// Text_FileExists message when that file already exists. A given row uses the typed
        /// Column_OutputFile value unless it is empty or equals
        /// FileRoutines.GetFilePath(InputFile), in which case it falls back to the null-row case.
        /// </summary>
        public static FilesGrid.CellText GetOutputFile(string InputFile, bool FileNameOnly, DataGridViewRow Row)
        {
            if (FileNameOnly)
            {
                string Default = InputFile + DefaultExtension;
                return new FilesGrid.CellText(false, Default);
            }

            if (Row == null)
            {
                string Default = InputFile + DefaultExtension;
                // Example: for C:\d\a.txt the default is C:\d\a.txt plus the extension; if that
                // file exists, the cell is flagged true and shows the message text instead of the
                // bare path.
                if (File.Exists(Default))
                    return new FilesGrid.CellText(true, String.Format(Resources.Text_FileExists, Default));
                return new FilesGrid.CellText(false, Default);
            }
            string OutputPath = Row.Cells["Column_OutputFile"].Value as string;
            if (string.IsNullOrEmpty(OutputPath) || (OutputPath == FileRoutines.GetFilePath(InputFile)))
                return GetOutputFile(InputFile, FileNameOnly, null);
			return new FilesGrid.CellText(false, OutputPath);
        }

        private void SetupOutputFileDialog(FileDialog FileDialog, DataGridViewRow Row)
        {
            FileDialog.Title = Resources.Sign_Files_SetupOutputFileDialog;
            // The signature file is usually new, so the dialog must not require the file or its
            // folder to exist.
            FileDialog.CheckFileExists = false;
            FileDialog.CheckPathExists = false;
        }
    }
}
