/*
 * Extends DataGridView so that combo box cells accept free text. When a combo editing control is
 * shown, it becomes an editable drop-down with suggestions and gets the key handler. On Enter, the
 * handler runs the grid's CellValidating logic on the typed text, adds the text to the column's
 * items and stores it in the cell. ProcessCmdKey keeps caret keys inside the editor text rather
 * than letting the grid change cells.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace CryptoClient
{
    public class DataGridView_ForDataGridViewComboBoxEditingControl : DataGridView
    {
        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            base.OnEditingControlShowing(e);
            DataGridViewComboBoxEditingControl cbo = e.Control as DataGridViewComboBoxEditingControl;
            if (cbo != null)
            {
                cbo.AutoCompleteMode = AutoCompleteMode.Suggest;
                cbo.AutoCompleteSource = AutoCompleteSource.ListItems;
                // DropDown style lets the user type text that isn't in the list; suggestions come
                // from the existing items.
                cbo.DropDownStyle = ComboBoxStyle.DropDown;
                // The grid can reuse one editing control across edits, so removing before adding
                // keeps the handler attached once.
                cbo.PreviewKeyDown -= new PreviewKeyDownEventHandler(dataGridViewComboBoxEditingControl_PreviewKeyDown);
                cbo.PreviewKeyDown += new PreviewKeyDownEventHandler(dataGridViewComboBoxEditingControl_PreviewKeyDown);
            }
        }

        void dataGridViewComboBoxEditingControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            DataGridViewComboBoxEditingControl cb = sender as DataGridViewComboBoxEditingControl;
            if (cb == null)
            {
                return;
            }

            DataGridView dataGridView = cb.EditingControlDataGridView;
            if (dataGridView == null)
            {
                return;
            }

            // Only cells in a combo box column are handled.
            DataGridViewComboBoxColumn sc = dataGridView.Columns[dataGridView.CurrentCell.ColumnIndex] as DataGridViewComboBoxColumn;
            if (sc == null)
            {
                return;
            }

            if (e.KeyData == Keys.Return)
            {
                // DataGridViewCellValidatingEventArgs has no public constructor. Its non-public
                // (columnIndex, rowIndex, formattedValue) constructor is found by reflection so
                // the typed text goes through the grid's own validation.
                Type[] types = { typeof(int), typeof(int), typeof(string) };
                ConstructorInfo constInfo = typeof(DataGridViewCellValidatingEventArgs).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, types, null);
                object[] args = { dataGridView.CurrentCell.ColumnIndex, cb.EditingControlRowIndex, cb.Text };
                DataGridViewCellValidatingEventArgs val = (DataGridViewCellValidatingEventArgs)constInfo.Invoke(BindingFlags.NonPublic, null, args, Application.CurrentCulture);
                OnCellValidating(val);
                // If a CellValidating handler sets Cancel, the text is neither added nor stored.
                if (!val.Cancel)
                {
                    // The text is added before it is assigned, because a combo box cell's value
                    // must match one of its items.
                    if (!sc.Items.Contains(cb.Text))
                    {
                        sc.Items.Add(cb.Text);
                    }

                    dataGridView.CurrentCell.Value = cb.Text;

                }
            }
        }


        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Keys are only intercepted while a combo box editing control is active.
            if (EditingControl == null)
                return base.ProcessCmdKey(ref msg, keyData);

            DataGridViewComboBoxEditingControl editingControl = EditingControl as DataGridViewComboBoxEditingControl;
            if (editingControl == null)
                return base.ProcessCmdKey(ref msg, keyData);

            // Returning true marks the key as handled, so arrows, Home and End do not move the
            // grid to another cell.
            switch (keyData)
            {
                case Keys.Left:
                    editingControl.SelectionStart = editingControl.SelectionStart > 0 ? editingControl.SelectionStart - 1 : 0; // move cursor left
                    editingControl.SelectionLength = 0; // deselect
                    return true;
                case Keys.Right:
                    editingControl.SelectionStart = editingControl.SelectionStart < editingControl.Text.Length ? editingControl.SelectionStart + 1 : editingControl.Text.Length; // move cursor right
                    editingControl.SelectionLength = 0; // deselect
                    return true;
                case Keys.Home:
                    editingControl.SelectionStart = 0; // move cursor left
                    editingControl.SelectionLength = 0; // deselect
                    return true;
                case Keys.End:
                    editingControl.SelectionStart = editingControl.Text.Length; // move cursor right
                    editingControl.SelectionLength = 0; // deselect
                    return true;
                // Selects from the start of the text up to the old caret: with the caret at 4,
                // characters 0 to 3 are selected.
                case Keys.Shift | Keys.Home:
                    {
                        int selstart = editingControl.SelectionStart; // extend selection to the start
                        editingControl.SelectionStart = 0;
                        editingControl.SelectionLength = selstart;
                        return true;
                    }
                // Keeps the current selection start and sets the length to the whole text length.
                case Keys.Shift | Keys.End:
                    {
                        editingControl.SelectionLength = editingControl.Text.Length; // extend selection right
                        return true;
                    }
                // These Ctrl combinations are swallowed, so they neither move the caret nor change
                // the grid's cell.
                case Keys.Control | Keys.End:
                case Keys.Control | Keys.Home:
                case Keys.Control | Keys.Left:
                case Keys.Control | Keys.Right:
                    return true; // do nothing
                default:
                    return base.ProcessCmdKey(ref msg, keyData);
            }
        }
    }
}
