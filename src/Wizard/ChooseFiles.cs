/*
 * Provides the reusable file picker for wizard pages: a FilesGrid plus buttons that add files
 * through a multi-select open dialog and remove selected or all rows after a confirmation. A
 * selection change, a row addition or a row removal in the grid runs EnableButtons, so the remove
 * buttons follow the grid's state.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CryptoClient.Properties;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Выбор файлов на страницах мастеров: список файлов и кнопки "Добавить", "Удалить", "Удалить все".
    /// Файлы добавляются и перетаскиванием в список.
    /// </summary>
    public class ChooseFiles : UserControl
    {
        private System.ComponentModel.IContainer components;

        public FilesGrid filesGrid;
        private Button button_Add;
        private Button button_Remove;
        private Button button_RemoveAll;
        private OpenFileDialog openFileDialog;

        public ChooseFiles()
        {
            InitializeComponent();
            // The grid starts empty, so both remove buttons begin disabled.
            EnableButtons();
        }

        /// <summary>
        /// Выделяет только эту строку.
        /// </summary>
        public void SelectRow(DataGridViewRow Row)
        {
            // Clearing first keeps an earlier multi-row selection from remaining next to the given
            // row.
            filesGrid.ClearSelection();
            Row.Selected = true;
        }

        private void button_Add_Click(object sender, EventArgs e)
        {
            openFileDialog.Title = Resources.ChooseFiles_OpenFileDialog_Title;
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.Multiselect = true;

            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
                filesGrid.AddFiles(openFileDialog.FileNames);
        }

        private void button_Remove_Click(object sender, EventArgs e)
        {
            // No is the default button, so Enter does not remove files.
            if (MessageBox.Show(string.Format(Resources.ChooseFiles_ConfirmRemove), Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // Selected rows are copied to a list first, because removing rows changes
                // SelectedRows while it is being enumerated.
                List<DataGridViewRow> rows = new List<DataGridViewRow>();
                foreach (DataGridViewRow row in filesGrid.SelectedRows)
                    rows.Add(row);
                foreach (DataGridViewRow row in rows)
                    filesGrid.Rows.Remove(row);
            }
        }

        private void button_RemoveAll_Click(object sender, EventArgs e)
        {
            // As with single removal, No is the default answer.
            if (MessageBox.Show(string.Format(Resources.ChooseFiles_ConfirmRemoveAll), Resources.MessageBox_Caption_Confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                filesGrid.Rows.Clear();
        }

        /// <summary>
        /// "Удалить" - при выделенных строках, "Удалить все" - при непустом списке.
        /// </summary>
        private void EnableButtons()
        {
            button_Remove.Enabled = filesGrid.SelectedRows.Count > 0;
            button_RemoveAll.Enabled = filesGrid.Rows.Count > 0;
        }

        /// <summary>
        /// One handler serves SelectionChanged, RowsAdded and RowsRemoved, and its EventArgs
        /// parameter accepts each event's argument type.
        /// </summary>
        private void filesGrid_Changed(object sender, EventArgs e)
        {
            EnableButtons();
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the drop-enabled grid fills the top, with the three 100-pixel buttons
        /// anchored bottom-left and spaced 5 pixels apart.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.filesGrid = new CryptoClient.Wizard.FilesGrid();
            this.button_Add = new System.Windows.Forms.Button();
            this.button_Remove = new System.Windows.Forms.Button();
            this.button_RemoveAll = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.filesGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // filesGrid
            // 
            this.filesGrid.AllowDrop = true;
            this.filesGrid.AllowUserToAddRows = false;
            this.filesGrid.AllowUserToDeleteRows = false;
            this.filesGrid.AllowUserToResizeRows = false;
            this.filesGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.filesGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.filesGrid.BackgroundColor = System.Drawing.SystemColors.Window;
            this.filesGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.filesGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.filesGrid.Location = new System.Drawing.Point(0, 0);
            this.filesGrid.Name = "filesGrid";
            this.filesGrid.RowHeadersVisible = false;
            this.filesGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.filesGrid.ShowCellErrors = false;
            this.filesGrid.ShowEditingIcon = false;
            this.filesGrid.ShowRowErrors = false;
            this.filesGrid.Size = new System.Drawing.Size(590, 357);
            this.filesGrid.TabIndex = 0;
            this.filesGrid.SelectionChanged += new System.EventHandler(this.filesGrid_Changed);
            this.filesGrid.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.filesGrid_Changed);
            this.filesGrid.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.filesGrid_Changed);
            // 
            // button_Add
            // 
            this.button_Add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Add.Location = new System.Drawing.Point(0, 364);
            this.button_Add.Name = "button_Add";
            this.button_Add.Size = new System.Drawing.Size(100, 23);
            this.button_Add.TabIndex = 1;
            this.button_Add.Text = global::CryptoClient.Properties.Resources.Text_Add;
            this.button_Add.UseVisualStyleBackColor = true;
            this.button_Add.Click += new System.EventHandler(this.button_Add_Click);
            // 
            // button_Remove
            // 
            this.button_Remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_Remove.Location = new System.Drawing.Point(105, 364);
            this.button_Remove.Name = "button_Remove";
            this.button_Remove.Size = new System.Drawing.Size(100, 23);
            this.button_Remove.TabIndex = 2;
            this.button_Remove.Text = global::CryptoClient.Properties.Resources.Text_Remove;
            this.button_Remove.UseVisualStyleBackColor = true;
            this.button_Remove.Click += new System.EventHandler(this.button_Remove_Click);
            // 
            // button_RemoveAll
            // 
            this.button_RemoveAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button_RemoveAll.Location = new System.Drawing.Point(210, 364);
            this.button_RemoveAll.Name = "button_RemoveAll";
            this.button_RemoveAll.Size = new System.Drawing.Size(100, 23);
            this.button_RemoveAll.TabIndex = 3;
            this.button_RemoveAll.Text = global::CryptoClient.Properties.Resources.Text_RemoveAll;
            this.button_RemoveAll.UseVisualStyleBackColor = true;
            this.button_RemoveAll.Click += new System.EventHandler(this.button_RemoveAll_Click);
            // 
            // ChooseFiles
            // 
            this.Controls.Add(this.button_RemoveAll);
            this.Controls.Add(this.button_Remove);
            this.Controls.Add(this.button_Add);
            this.Controls.Add(this.filesGrid);
            this.Name = "ChooseFiles";
            this.Size = new System.Drawing.Size(590, 390);
            ((System.ComponentModel.ISupportInitialize)(this.filesGrid)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
