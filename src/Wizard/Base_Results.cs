/*
 * Shows the final outcome of a wizard run: one read-only grid row per task in the wizard context,
 * with its status, its run time and, for successful tasks, a clickable link to the result file. A
 * text box under the grid holds the selected task's message. Activate locks navigation to Close,
 * fills the rows through LoadTasks and its LoadTask hook for derived pages, sorts them by input
 * file and shows the current selection. Rows carry the task ID in Tag, and GetTask maps a row back
 * to its task for the info box and for link clicks.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using CryptoClient.Properties;
using SPS.UI.WinForms.Wizard;

namespace CryptoClient.Wizard
{
    /// <summary>
    /// Последняя страница мастера: по строке на задачу с результатом, временем обработки и ссылкой
    /// на файл результата; под списком - сообщение по выбранному файлу.
    /// </summary>
    public class Base_Results<T> : WizardPageBase<WizardContext<T>> where T : FileData
    {
        private System.ComponentModel.IContainer components;

        protected DataGridView dataGridView;
        protected DataGridViewsRoutines.DataGridViewTextBoxColumn_FileEllipsis Column_InputFile;
        protected DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix Column_OutputFile;
        protected DataGridViewsRoutines.DataGridViewButtonColumn_WithImage Column_OpenFolder;
        protected DataGridViewTextBoxColumn Column_Result;
        protected DataGridViewTextBoxColumn Column_ProceedTime;
        protected GroupBox groupBox_Info;
        protected TextBox textBox_Info;

        /// <summary>
        /// Работа закончена: фокус на кнопке закрытия мастера.
        /// </summary>
        public override Control InitialControl { get { return Context.Wizard.FinishButton; } }

        public Base_Results()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Back is off: the proceed page before this one has finished its run and would only
        /// forward again.
        /// </summary>
        public override void Activate()
        {
            Context.Wizard.PrevButton.Enabled = false;
            Context.Wizard.NextButton.Enabled = false;
            Context.Wizard.FinishButton.Enabled = true;
            Context.Wizard.FinishButton.Text = Resources.Text_Close;

            LoadTasks();
            // Sorting runs after all rows exist, and the selection after the sort decides which
            // message ShowInfo shows first.
            dataGridView.Sort(Column_InputFile, ListSortDirection.Ascending);
            ShowInfo((dataGridView.SelectedRows.Count > 0) ? dataGridView.SelectedRows[0] : null);
        }

        public override bool CanGoPreviousPage()
        {
            return false;
        }

        /// <summary>
        /// Строка на задачу: Tag - ID задачи, ячейки заполняются по имени колонки, затем LoadTask.
        /// </summary>
        protected virtual void LoadTasks()
        {
            dataGridView.Rows.Clear();
            // Attached here, as Verify_Results attaches its own in its LoadTasks: a page that fills
            // its rows itself handles their clicks itself.
            dataGridView.CellContentClick -= dataGridView_CellContentClick;
            // Removing the handler before adding it keeps a single subscription when the page is
            // activated more than once.
            dataGridView.CellContentClick += dataGridView_CellContentClick;

            foreach (T task in Context.Tasks)
            {
                // Cells are reached by column Name, so these strings must match the Names set in
                // InitializeComponent.
                DataGridViewRow row = dataGridView.Rows[dataGridView.Rows.Add()];
                row.Tag = task.ID;
                row.Cells["Column_InputFile"].Value = task.InputFile;
                row.Cells["Column_InputFile"].ToolTipText = task.InputFile;

                DataGridViewCell result = row.Cells["Column_Result"];
                switch (task.Result.State)
                {
                    case ProceedState.OK:
                        result.Value = Resources.Text_Success;
                        // A successful task without an output file gets no link, which leaves the
                        // cell unclickable.
                        if (!String.IsNullOrEmpty(task.OutputFile))
                        {
                            DataGridViewsRoutines.DataGridViewLinkCell_ColorFix cell = row.Cells["Column_OutputFile"] as DataGridViewsRoutines.DataGridViewLinkCell_ColorFix;
                            cell.Value = task.OutputFile;
                            cell.ToolTipText = task.OutputFile;
                            cell.LinkEnabled = true;
                        }
                        break;
                    case ProceedState.Error:
                        result.Value = Resources.Text_Error;
                        break;
                    // A task left at None was never reached: the run was aborted before it.
                    case ProceedState.None:
                    case ProceedState.Abort:
                        result.Value = Resources.Text_Abort;
                        break;
                    default:
                        throw new NotSupportedException(Resources.NotSupportedProceedState);
                }
                // Every state that is not OK, including None and Abort, is drawn in the error
                // colors.
                if (task.Result.State != ProceedState.OK)
                {
                    result.Style.ForeColor = DataGridViewsRoutines.ErrorForeColor;
                    result.Style.SelectionForeColor = DataGridViewsRoutines.ErrorSelectionForeColor;
                }
                result.ToolTipText = task.Result.Message;
                // Hours, minutes and seconds, two digits each: for example, 1 h 2 min 3 s shows as
                // 01:02:03.
                row.Cells["Column_ProceedTime"].Value = task.ProceedTime.ToString(@"hh\:mm\:ss");

                // LoadTask runs last, so a derived page can overwrite any cell set above.
                LoadTask(task, row);
            }
        }

        /// <summary>
        /// Заполнение собственных колонок наследника для строки задачи.
        /// </summary>
        protected virtual void LoadTask(FileData Task, DataGridViewRow Row)
        {
        }

        /// <summary>
        /// Сообщение о результате обработки файла строки; без строки - пустое поле сообщения.
        /// </summary>
        protected virtual void ShowInfo(DataGridViewRow Row)
        {
            FileData task = GetTask(Row);
            // The grid is stretched to end 5 pixels above the info box. With the designer values,
            // 295 - 5 - 5 gives 285, which is its designed height.
            dataGridView.Height = groupBox_Info.Top - 5 - dataGridView.Top;
            groupBox_Info.Visible = true;
            textBox_Info.Text = (task != null) ? task.Result.Message : "";
        }

        /// <summary>
        /// Задача, ID которой в Tag строки; null, если такой нет.
        /// </summary>
        protected FileData GetTask(DataGridViewRow Row)
        {
            // A row without a Guid tag, such as a row still being added, has no task.
            if (Row == null || !(Row.Tag is Guid))
                return null;
            // This is a linear search over the tasks, and the first task with a matching ID wins.
            foreach (T task in Context.Tasks)
                if (task.ID == (Guid)Row.Tag)
                    return task;
            return null;
        }

        private void dataGridView_SelectionChanged(object sender, EventArgs e)
        {
            DataGridViewRow row = (dataGridView.SelectedRows.Count > 0) ? dataGridView.SelectedRows[0] : null;
            // A row being added has no task ID yet.
            if (row == null || row.Tag is Guid)
                ShowInfo(row);
        }

        /// <summary>
        /// A page that moves the info box (Sign_Results) gets the grid fitted again.
        /// </summary>
        private void groupBox_Info_LocationChanged(object sender, EventArgs e)
        {
            dataGridView_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Ссылка на файл результата открывает его приложением системы.
        /// </summary>
        private void dataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only clicks on data rows in the output-file column count, because header clicks have
            // RowIndex -1.
            if (e.RowIndex < 0 || e.ColumnIndex != Column_OutputFile.Index)
                return;
            FileData task = GetTask(dataGridView.Rows[e.RowIndex]);
            // The task is checked, not the cell, so only OK results that have an output name are
            // opened.
            if (task == null || task.Result.State != ProceedState.OK || String.IsNullOrEmpty(task.OutputFile))
                return;

            // The grid's mouse capture is released first, because the click may open another
            // application or a dialog window.
            dataGridView.Capture = false;
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = task.OutputFile;
                // UseShellExecute lets the system pick the application associated with the file
                // type.
                psi.UseShellExecute = true;
                Process.Start(psi);
            }
            catch
            {
                // No application is registered for the file.
                try { FileRoutines.OpenWithDialog(task.OutputFile); }
                catch { ; }
            }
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
        /// Designer layout: a read-only, single-select, full-row grid anchored on all sides above a
        /// bottom-anchored info box. The open-folder button column is created but hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.Column_InputFile = new CryptoClient.DataGridViewsRoutines.DataGridViewTextBoxColumn_FileEllipsis();
            this.Column_OutputFile = new CryptoClient.DataGridViewsRoutines.DataGridViewLinkColumn_ColorFix();
            this.Column_OpenFolder = new CryptoClient.DataGridViewsRoutines.DataGridViewButtonColumn_WithImage();
            this.Column_Result = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_ProceedTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBox_Info = new System.Windows.Forms.GroupBox();
            this.textBox_Info = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.groupBox_Info.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                this.Column_InputFile,
                this.Column_OutputFile,
                this.Column_OpenFolder,
                this.Column_Result,
                this.Column_ProceedTime});
            this.dataGridView.Location = new System.Drawing.Point(5, 5);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.RowsDefaultCellStyle = DataGridViewsRoutines.RowsDefaultCellStyle;
            this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.ShowCellErrors = false;
            this.dataGridView.ShowEditingIcon = false;
            this.dataGridView.ShowRowErrors = false;
            this.dataGridView.Size = new System.Drawing.Size(590, 285);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
            // 
            // Column_InputFile
            // 
            this.Column_InputFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_InputFile.FillWeight = 50F;
            this.Column_InputFile.HeaderText = global::CryptoClient.Properties.Resources.Base_Files_Column_InputFile_HeaderText;
            this.Column_InputFile.MinimumWidth = 50;
            this.Column_InputFile.Name = "Column_InputFile";
            this.Column_InputFile.ReadOnly = true;
            this.Column_InputFile.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_InputFile.ToolTipText = global::CryptoClient.Properties.Resources.Base_Files_Column_InputFile_HeaderText;
            // 
            // Column_OutputFile
            // 
            this.Column_OutputFile.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Column_OutputFile.FillWeight = 50F;
            this.Column_OutputFile.HeaderText = global::CryptoClient.Properties.Resources.Text_ResultFile;
            this.Column_OutputFile.MinimumWidth = 50;
            this.Column_OutputFile.Name = "Column_OutputFile";
            this.Column_OutputFile.ReadOnly = true;
            this.Column_OutputFile.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_OutputFile.ToolTipText = global::CryptoClient.Properties.Resources.Text_ResultFile;
            this.Column_OutputFile.TrackVisitedState = false;
            // 
            // Column_OpenFolder
            // 
            this.Column_OpenFolder.HeaderText = "";
            this.Column_OpenFolder.Name = "Column_OpenFolder";
            this.Column_OpenFolder.ReadOnly = true;
            this.Column_OpenFolder.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Column_OpenFolder.Text = global::CryptoClient.Properties.Resources.Text_Ellipsis;
            this.Column_OpenFolder.UseColumnTextForButtonValue = true;
            this.Column_OpenFolder.Visible = false;
            this.Column_OpenFolder.Width = 25;
            // 
            // Column_Result
            // 
            this.Column_Result.HeaderText = "Результат";
            this.Column_Result.Name = "Column_Result";
            this.Column_Result.ReadOnly = true;
            this.Column_Result.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_Result.ToolTipText = "Результат обработки файла";
            this.Column_Result.Width = 90;
            // 
            // Column_ProceedTime
            // 
            this.Column_ProceedTime.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.Column_ProceedTime.HeaderText = "Время";
            this.Column_ProceedTime.Name = "Column_ProceedTime";
            this.Column_ProceedTime.ReadOnly = true;
            this.Column_ProceedTime.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Column_ProceedTime.ToolTipText = "Время обработки файла";
            this.Column_ProceedTime.Width = 60;
            // 
            // groupBox_Info
            // 
            this.groupBox_Info.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox_Info.Controls.Add(this.textBox_Info);
            this.groupBox_Info.Location = new System.Drawing.Point(5, 295);
            this.groupBox_Info.Name = "groupBox_Info";
            this.groupBox_Info.Size = new System.Drawing.Size(590, 100);
            this.groupBox_Info.TabIndex = 1;
            this.groupBox_Info.TabStop = false;
            this.groupBox_Info.Text = global::CryptoClient.Properties.Resources.Text_Information;
            this.groupBox_Info.LocationChanged += new System.EventHandler(this.groupBox_Info_LocationChanged);
            // 
            // textBox_Info
            // 
            this.textBox_Info.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox_Info.BackColor = System.Drawing.SystemColors.Window;
            this.textBox_Info.Location = new System.Drawing.Point(5, 18);
            this.textBox_Info.Multiline = true;
            this.textBox_Info.Name = "textBox_Info";
            this.textBox_Info.ReadOnly = true;
            this.textBox_Info.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Info.Size = new System.Drawing.Size(580, 77);
            this.textBox_Info.TabIndex = 0;
            // 
            // Base_Results
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox_Info);
            this.Controls.Add(this.dataGridView);
            this.Name = "Base_Results";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.Size = new System.Drawing.Size(600, 400);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.groupBox_Info.ResumeLayout(false);
            this.groupBox_Info.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
