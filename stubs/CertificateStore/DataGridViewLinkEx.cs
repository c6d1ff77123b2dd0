// Stand-in for the outside library SPS.UI.WinForms: a link cell that can be switched off
// (DataGridViewLinkCellEx) and the link column whose cells are of that kind (DataGridViewLinkColumnEx).
using System.Drawing;
using System.Windows.Forms;

namespace SPS.UI.WinForms
{
    /// <summary>
    /// Link cell with LinkEnabled. A disabled link is painted as plain text in the cell style's
    /// colours, shows no hand cursor and raises no CellContentClick (it has no content bounds).
    /// </summary>
    public class DataGridViewLinkCellEx : DataGridViewLinkCell
    {
        private bool linkEnabled = true;

        public bool LinkEnabled
        {
            get { return linkEnabled; }
            set
            {
                if (linkEnabled == value) return;
                linkEnabled = value;
                if (DataGridView != null && RowIndex >= 0 && ColumnIndex >= 0)
                    DataGridView.InvalidateCell(this);
            }
        }

        public override object Clone()
        {
            DataGridViewLinkCellEx clone = (DataGridViewLinkCellEx)base.Clone();
            clone.linkEnabled = this.linkEnabled;
            return clone;
        }

        protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
        {
            return linkEnabled ? base.GetContentBounds(graphics, cellStyle, rowIndex) : Rectangle.Empty;
        }

        protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
        {
            if (linkEnabled) base.OnMouseMove(e);
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            if (linkEnabled) base.OnMouseDown(e);
        }

        protected override void OnMouseUp(DataGridViewCellMouseEventArgs e)
        {
            if (linkEnabled) base.OnMouseUp(e);
        }

        protected override void OnKeyUp(KeyEventArgs e, int rowIndex)
        {
            if (linkEnabled) base.OnKeyUp(e, rowIndex);
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            if (linkEnabled)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText,
                    cellStyle, advancedBorderStyle, paintParts);
                return;
            }

            // Everything but the text comes from the base cell; the text is drawn as a text box cell draws it.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText,
                cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);

            if ((paintParts & DataGridViewPaintParts.ContentForeground) == 0 || formattedValue == null) return;

            bool selected = (cellState & DataGridViewElementStates.Selected) != 0;
            Rectangle borders = BorderWidths(advancedBorderStyle);
            Rectangle text = new Rectangle(cellBounds.X + borders.X + cellStyle.Padding.Left + 1,
                cellBounds.Y + borders.Y + cellStyle.Padding.Top,
                cellBounds.Width - borders.X - borders.Width - cellStyle.Padding.Horizontal - 2,
                cellBounds.Height - borders.Y - borders.Height - cellStyle.Padding.Vertical);
            TextFormatFlags flags = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | AlignmentFlags(cellStyle.Alignment)
                | (cellStyle.WrapMode == DataGridViewTriState.True ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine);
            TextRenderer.DrawText(graphics, formattedValue.ToString(), cellStyle.Font, text,
                selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor, flags);
        }

        private static TextFormatFlags AlignmentFlags(DataGridViewContentAlignment alignment)
        {
            TextFormatFlags flags;
            if ((alignment & (DataGridViewContentAlignment.TopLeft | DataGridViewContentAlignment.TopCenter | DataGridViewContentAlignment.TopRight)) != 0)
                flags = TextFormatFlags.Top;
            else if ((alignment & (DataGridViewContentAlignment.BottomLeft | DataGridViewContentAlignment.BottomCenter | DataGridViewContentAlignment.BottomRight)) != 0)
                flags = TextFormatFlags.Bottom;
            else
                flags = TextFormatFlags.VerticalCenter;
            if ((alignment & (DataGridViewContentAlignment.TopCenter | DataGridViewContentAlignment.MiddleCenter | DataGridViewContentAlignment.BottomCenter)) != 0)
                flags |= TextFormatFlags.HorizontalCenter;
            else if ((alignment & (DataGridViewContentAlignment.TopRight | DataGridViewContentAlignment.MiddleRight | DataGridViewContentAlignment.BottomRight)) != 0)
                flags |= TextFormatFlags.Right;
            return flags;
        }
    }

    /// <summary>
    /// Link column whose cell template is a DataGridViewLinkCellEx (derived columns may set their
    /// own DataGridViewLinkCellEx template).
    /// </summary>
    public class DataGridViewLinkColumnEx : DataGridViewLinkColumn
    {
        public DataGridViewLinkColumnEx()
        {
            CellTemplate = new DataGridViewLinkCellEx();
        }

        public override DataGridViewCell CellTemplate
        {
            get { return base.CellTemplate; }
            set
            {
                if (value != null && !(value is DataGridViewLinkCellEx))
                    throw new System.InvalidCastException("CellTemplate must be a DataGridViewLinkCellEx");
                base.CellTemplate = value;
            }
        }
    }
}
