/*
 * Shows the results grid for adding signatures, with an extra image column that marks whether each
 * task's signature is detached or attached. LoadTasks builds that column and makes it the first
 * column before the base class loads the rows, and LoadTask fills the column's cell in a given row
 * from a FileData_AddSign task.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

using SPS.UI;

namespace CryptoClient.Wizard
{

	internal class AddSign_Results: Base_Results<FileData_AddSign>
	{
        #region Columns
        private DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();
        #endregion
        public AddSign_Results()
		{
		}

        protected override void LoadTask(FileData Task, DataGridViewRow Row)
        {
            // The cast yields null for any task that is not a FileData_AddSign, and that case
            // throws just as a null row does.
            FileData_AddSign fa_task = Task as FileData_AddSign;

            if (fa_task == null || Row == null)
            {
                throw new ArgumentNullException("task == null || Row == null");
            }

            // A detached signature gets the empty icon and an attached one gets the paperclip, so
            // the paperclip shown in the header appears in a row only for attached signatures.
            if (fa_task.Detached)
            {
                Row.Cells["Column_Detached"].Value = CryptoClient.Properties.Resources.EmptyIcon;
                Row.Cells["Column_Detached"].ToolTipText = CryptoClient.Properties.Resources.Verify_Files_Detached_ToolTipText;
            }
            else
            {
                Row.Cells["Column_Detached"].Value = CryptoClient.Properties.Resources.sc_PapaerClip;
                Row.Cells["Column_Detached"].ToolTipText = CryptoClient.Properties.Resources.Verify_Files_Attached_ToolTipText;
            }

            // The cell value is an image, so Tag keeps the flag itself as a bool.
            Row.Cells["Column_Detached"].Tag = fa_task.Detached;
        }

		protected override void LoadTasks()
		{
            Column_Detached.DefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
            Column_Detached.HeaderImage = CryptoClient.Properties.Resources.sc_PapaerClip;
            Column_Detached.Image = CryptoClient.Properties.Resources.EmptyIcon;
            Column_Detached.MinimumWidth = 25;
            Column_Detached.Name = "Column_Detached";
            Column_Detached.ReadOnly = true;
            Column_Detached.Resizable = DataGridViewTriState.False;
            Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
            Column_Detached.ToolTipText = CryptoClient.Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
            Column_Detached.Width = 25;

            // Inserted before base.LoadTasks runs, so the column already exists when the rows are
            // loaded.
            dataGridView.Columns.Insert(0, Column_Detached);

			base.LoadTasks();
		}
	}
}
