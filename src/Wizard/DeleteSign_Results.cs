/*
 * Shows the delete-signature results with an extra leading column marking each task's signature as
 * attached (paperclip icon) or detached (empty icon). LoadTasks adds that column before the base
 * class loads the tasks, and LoadTask fills its icon, tooltip and Tag for each row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace CryptoClient.Wizard
{
    class DeleteSign_Results : Base_Results<FileData_DeleteSign>
    {
        DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();

        /// <summary>
        /// Throws ArgumentNullException when the task is not a FileData_DeleteSign or the row is
        /// null. Otherwise it fills the row's Column_Detached cell the same way as the proceed
        /// page.
        /// </summary>
        protected override void LoadTask(FileData Task, DataGridViewRow Row)
        {
            FileData_DeleteSign DeleteSignTask = Task as FileData_DeleteSign;
            if ((DeleteSignTask == null) || (Row == null))
                throw new ArgumentNullException("task == null || Row == null");

            if (DeleteSignTask.Detached == true)
            {
                Row.Cells["Column_Detached"].Value = Properties.Resources.EmptyIcon;
                Row.Cells["Column_Detached"].ToolTipText = Properties.Resources.Verify_Files_Detached_ToolTipText;
            }
            else
            {
                Row.Cells["Column_Detached"].Value = Properties.Resources.sc_PapaerClip;
                Row.Cells["Column_Detached"].ToolTipText = Properties.Resources.Verify_Files_Attached_ToolTipText;
            }
            Row.Cells["Column_Detached"].Tag = DeleteSignTask.Detached;
        }

        /// <summary>
        /// The column is inserted before base.LoadTasks, so any rows created there already have a
        /// Column_Detached cell that LoadTask can reach by name.
        /// </summary>
        protected override void LoadTasks() 
        {
            this.Column_Detached.DefaultCellStyle.BackColor = SystemColors.Control;
            this.Column_Detached.HeaderImage = Properties.Resources.sc_PapaerClip;
            this.Column_Detached.Image = Properties.Resources.EmptyIcon;
            this.Column_Detached.MinimumWidth = 25;
            this.Column_Detached.Name = "Column_Detached";
            this.Column_Detached.ReadOnly = true;
            this.Column_Detached.Resizable = DataGridViewTriState.False;
            this.Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
            this.Column_Detached.ToolTipText = Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            this.Column_Detached.Width = 25;
            dataGridView.Columns.Insert(0, this.Column_Detached);

            base.LoadTasks();
        }
    }
}
