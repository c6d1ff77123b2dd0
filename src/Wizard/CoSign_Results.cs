/*
 * Shows the countersigning results, with an extra first column marking each row's signature as
 * attached (paper clip) or detached (empty icon), and stores the Detached flag in the cell Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SPS.Crypto;

namespace CryptoClient.Wizard {
	internal class CoSign_Results : Base_Results<FileData_CoSign> {
		DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage Column_Detached = new DataGridViewsRoutines.DataGridViewImageColumn_WithHeaderImage();

		#region Base_Pager_Results.Override
		/// <summary>
		/// Fills the Detached cell of one result row. It throws ArgumentNullException when the task
		/// is not a FileData_CoSign or the row is missing.
		/// </summary>
		protected override void LoadTask(FileData Task, DataGridViewRow Row) {
			FileData_CoSign CoSignTask = Task as FileData_CoSign;
			if (CoSignTask == null || Row == null) {
				throw new ArgumentNullException("task == null || Row == null");
			}

			if (CoSignTask.Detached) {
				Row.Cells["Column_Detached"].Value = Properties.Resources.EmptyIcon;
				Row.Cells["Column_Detached"].ToolTipText = Properties.Resources.Verify_Files_Detached_ToolTipText;
			} else {
				Row.Cells["Column_Detached"].Value = Properties.Resources.sc_PapaerClip;
				Row.Cells["Column_Detached"].ToolTipText = Properties.Resources.Verify_Files_Attached_ToolTipText;
			}
			Row.Cells["Column_Detached"].Tag = CoSignTask.Detached;
		}

		protected override void LoadTasks() {
			Column_Detached.DefaultCellStyle.BackColor = SystemColors.Control;
			Column_Detached.HeaderImage = Properties.Resources.sc_PapaerClip;
			Column_Detached.Image = Properties.Resources.EmptyIcon;
			Column_Detached.MinimumWidth = 25;
			Column_Detached.Name = "Column_Detached";
			Column_Detached.ReadOnly = true;
			Column_Detached.Resizable = DataGridViewTriState.False;
			Column_Detached.SortMode = DataGridViewColumnSortMode.Automatic;
			Column_Detached.ToolTipText = Properties.Resources.Verify_Files_Column_Detached_ToolTipText;
			Column_Detached.Width = 25;
			// The column is inserted at index 0 before base.LoadTasks runs, so it is already in
			// the grid then. LoadTask finds its cells by the name set above.
			dataGridView.Columns.Insert(0, Column_Detached);

			base.LoadTasks();
		}
		#endregion
	}
}
