/*
 * Supplies custom DataGridView cell and column types plus a few static helpers they share. Each
 * column type only installs its cell as CellTemplate or its header cell type, and the cell's Paint
 * override does the drawing, mostly mapping the style's alignment to TextRenderer flags through
 * GetTextFormatFlagsFromDataGridViewCellStyle. The spanable text and image cells share one scheme:
 * an owner cell stores ColumnSpan and RowSpan, every covered cell points back to it through
 * OwnerCell, and painting, values, editing placement and border widths are all redirected to that
 * owner. The tree cell keeps a list of child cells and hides or shows their rows to collapse and
 * expand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.ComponentModel;
using CryptoClient.Wizard;


namespace CryptoClient
{
    /// <summary>
    /// Static container for the nested cell and column types below, so they are named
    /// DataGridViewsRoutines.TypeName from outside. Its static members (the alignment helper, the
    /// sort-direction converters, the error colors and the default style) hold no per-grid state.
    /// </summary>
    public class DataGridViewsRoutines
    {
        /// <summary>
        /// Turns a cell style into TextRenderer flags so hand-drawn text sits where a standard cell
        /// would put it. Top and Left need no flag because they are what TextFormatFlags.Default
        /// means; for example MiddleRight becomes Right | VerticalCenter and BottomCenter becomes
        /// Bottom | HorizontalCenter. Any alignment outside the nine cases, such as NotSet, keeps
        /// Default and so draws top-left. Callers OR extra flags such as PathEllipsis or
        /// WordEllipsis onto the result.
        /// </summary>
        public static TextFormatFlags GetTextFormatFlagsFromDataGridViewCellStyle (DataGridViewCellStyle Style)
        {
            TextFormatFlags Flags = TextFormatFlags.Default;
            switch (Style.Alignment)
            {
                case DataGridViewContentAlignment.TopLeft:
                    Flags = TextFormatFlags.Default;
                    break;

                case DataGridViewContentAlignment.TopCenter:
                    Flags = TextFormatFlags.HorizontalCenter;
                    break;

                case DataGridViewContentAlignment.TopRight:
                    Flags = TextFormatFlags.Right;
                    break;


                case DataGridViewContentAlignment.MiddleLeft:
                    Flags = TextFormatFlags.VerticalCenter;
                    break;

                case DataGridViewContentAlignment.MiddleCenter:
                    Flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                    break;

                case DataGridViewContentAlignment.MiddleRight:
                    Flags = TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                    break;


                case DataGridViewContentAlignment.BottomLeft:
                    Flags = TextFormatFlags.Bottom;
                    break;

                case DataGridViewContentAlignment.BottomCenter:
                    Flags = TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                    break;

                case DataGridViewContentAlignment.BottomRight:
                    Flags = TextFormatFlags.Bottom | TextFormatFlags.Right;
                    break;
            }

            // Only an explicit True adds WordBreak; NotSet and False both leave the text on a
            // single line, so an unresolved style never wraps.
            if (Style.WrapMode == DataGridViewTriState.True)
            {
                Flags |= TextFormatFlags.WordBreak;
            }

            return Flags;
        }


        #region DataGridViewLinkCell_ColorFix DataGridViewLinkColumn_ColorFix
        /// <summary>
        /// DataGridViewLinkCell с исправлением цвета текста для различных состояний.
        /// </summary>
        /// <remarks>
        /// В DataGridViewLinkCell цвет текста при курсоре мыши отличается отцвета стандартного.
        /// В DataGridViewLinkCell_ColorFix цвета неактивных ссылок берутся из стиля ячейки.
        /// </remarks>
        public class DataGridViewLinkCell_ColorFix : SPS.UI.WinForms.DataGridViewLinkCellEx
        {
            /// <summary>
            /// Before every paint, rewrites this cell's link settings from either the cell style or
            /// the owning column, then lets the base cell draw with them. A disabled link or a null
            /// value is shown as plain text: LinkEnabled is set to false, underline is turned off
            /// and all three link colors take the style's fore color, or SelectionForeColor when
            /// the cell is selected. An enabled link with a value gets SystemDefault underlining
            /// and the column's three colors, so the colors chosen on the column reach each cell.
            /// Nothing in this method sets LinkEnabled back to true.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates cellState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                // The cast succeeds only when the owning column is a DataGridViewLinkColumn or
                // derives from it; otherwise no property is touched and the base paints with
                // whatever the cell already holds.
                DataGridViewLinkColumn OwningColumn = this.OwningColumn as DataGridViewLinkColumn;
                if (OwningColumn != null)
                {
                    //цвета указанные в стандартной колонке не применяются в ячейках автоматом
                    if ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected)
                    {
                        // Selected branch: a missing value or disabled link takes the selection
                        // fore color so it matches the other selected cells in the row.
                        if (!this.LinkEnabled || value == null)
                        {
                            this.LinkEnabled = false;
                            this.LinkBehavior = LinkBehavior.NeverUnderline;
                            this.ActiveLinkColor = cellStyle.SelectionForeColor;
                            this.LinkColor = cellStyle.SelectionForeColor;
                            this.VisitedLinkColor = cellStyle.SelectionForeColor;
                        }
                        else
                        {
                            // Selected but enabled: the column colors are copied as they are, so
                            // the link keeps its usual colors even on the selection background.
                            this.LinkBehavior = LinkBehavior.SystemDefault;
                            this.ActiveLinkColor = OwningColumn.ActiveLinkColor;
                            this.LinkColor = OwningColumn.LinkColor;
                            this.VisitedLinkColor = OwningColumn.VisitedLinkColor;
                        }
                    }
                    else
                    {
                        // Unselected branch mirrors the selected one, using ForeColor instead of
                        // SelectionForeColor for the plain-text case.
                        if (!this.LinkEnabled || value == null)
                        {
                            this.LinkEnabled = false;
                            this.LinkBehavior = LinkBehavior.NeverUnderline;
                            this.ActiveLinkColor = cellStyle.ForeColor;
                            this.LinkColor = cellStyle.ForeColor;
                            this.VisitedLinkColor = cellStyle.ForeColor;
                        }
                        else
                        {
                            this.LinkBehavior = LinkBehavior.SystemDefault;
                            this.ActiveLinkColor = OwningColumn.ActiveLinkColor;
                            this.LinkColor = OwningColumn.LinkColor;
                            this.VisitedLinkColor = OwningColumn.VisitedLinkColor;
                        }
                    }
                }

                base.Paint(
                    graphics,
                    clipBounds,
                    cellBounds,
                    rowIndex,
                    cellState,
                    value,
                    formattedValue,
                    errorText,
                    cellStyle,
                    advancedBorderStyle,
                    paintParts);
            }
        }

        /// <summary>
        /// Колонка с ссылками на файлы, при которой цвет текста ячейки не меняется во время движения мыши
        /// </summary>
        /// <remarks>
        /// В DataGridViewLinkColumn цвет текста при курсоре мыши отличается отцвета стандартного.
        /// В DataGridViewLinkColumn_ColorFix цвета неактивных ссылок берутся из стиля ячейки.
        /// 
        /// Описание:
        /// Создавать объект класса DataGridViewLinkCell_ColorFix в ячейках.
        /// В колонке должны использоваться стандартные: LinkColor, VisitedLinkColor, ActiveLinkColor
        /// 
        /// 1. Когда ячейка неактивна, то, а класса DataGridViewLinkCell цвет текста не позволяет отличить этудругой.
        /// 2. Даже если делать LinkEnabled = false
        /// </remarks>
        public class DataGridViewLinkColumn_ColorFix : SPS.UI.WinForms.DataGridViewLinkColumnEx
        {
            /// <summary>
            /// Replacing CellTemplate means every row added to this column gets a
            /// DataGridViewLinkCell_ColorFix, whose Paint pulls LinkColor, VisitedLinkColor and
            /// ActiveLinkColor from this column.
            /// </summary>
            public DataGridViewLinkColumn_ColorFix ()
            {
                CellTemplate = new DataGridViewLinkCell_ColorFix();
            }
        }
        #endregion

        /// <summary>
        /// Gives both error colors their starting value of red before any member of the class is
        /// used. Because the properties are static, a value assigned through the setters is shared
        /// by every user of the class in the application domain.
        /// </summary>
        static DataGridViewsRoutines()
        {
            ErrorForeColor = Color.Red;
            ErrorSelectionForeColor = Color.Red;
        }

        public static Color ErrorForeColor { get; set; }
        public static Color ErrorSelectionForeColor { get; set; }


        /// <summary>
        /// Назначается при сортировке колонки FileNames.Column_Detached
        /// </summary>
        public static void Column_Detached_SortCompare (object sender, DataGridViewSortCompareEventArgs e)
        {
            // Handles the comparison only when the sender is a FilesGrid and the column is named
            // Column_Detached; for any other grid or column e.Handled stays false and the grid
            // compares the cell values itself.
            FilesGrid Grid = sender as FilesGrid;
            if (Grid != null && e.Column.Name == "Column_Detached")
            {
                try
                {
                    // Each compared row must carry a boxed bool in that cell's Tag. A null or
                    // non-bool Tag makes the cast throw; the empty catch swallows it, e.Handled
                    // stays false, and that pair falls back to the grid's default comparison.
                    bool b1 = (bool)Grid.Rows[e.RowIndex1].Cells["Column_Detached"].Tag;
                    bool b2 = (bool)Grid.Rows[e.RowIndex2].Cells["Column_Detached"].Tag;

                    // Rows whose Tag is false sort before rows whose Tag is true in ascending
                    // order: b1 = true with b2 = false gives 1, so row 1 goes after row 2, and
                    // equal flags give 0.
                    if (b1 == b2)
                        e.SortResult = 0;
                    else if (b1)
                        e.SortResult = 1;
                    else
                        e.SortResult = -1;

                    // Handled tells the grid to use SortResult instead of running its own value
                    // comparison for this pair.
                    e.Handled = true;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Возвращает стиль, который нужно использовать в случае, если в стиле ячейки не указано свойство.
        /// </summary>
        public static DataGridViewCellStyle RowsDefaultCellStyle
        {
            // Builds a new style object on every read, so a caller may change the returned style
            // without affecting later reads. Only SelectionBackColor (light gray) and
            // SelectionForeColor (the system control-text color) are set; every other property
            // stays unset and is inherited from the grid wherever the style is applied.
            get
            {
                DataGridViewCellStyle style = new DataGridViewCellStyle();
                style.SelectionBackColor = Color.LightGray;
                style.SelectionForeColor = SystemColors.ControlText;
                return style;
            }
        }

        /// <summary>
        /// SortOrder.None, or any value outside the two listed members, maps to Ascending because
        /// ListSortDirection has no unsorted member; so None turns into Ascending and cannot be
        /// recovered by converting back.
        /// </summary>
        public static ListSortDirection ListSortDirectionFromSortOrder (SortOrder SortOrder)
        {
            switch (SortOrder)
            {
                case SortOrder.Ascending:
                return ListSortDirection.Ascending;

                case SortOrder.Descending:
                return ListSortDirection.Descending;
            }

            return ListSortDirection.Ascending;
        }

        /// <summary>
        /// Mirror of ListSortDirectionFromSortOrder; both members map one-to-one, so a round trip
        /// starting from a ListSortDirection returns the same value, while any other value falls
        /// back to SortOrder.Ascending.
        /// </summary>
        public static SortOrder SortOrderFromListSortDirection (ListSortDirection ListSortDirection)
        {
            switch (ListSortDirection)
            {
                case ListSortDirection.Ascending:
                return SortOrder.Ascending;

                case ListSortDirection.Descending:
                return SortOrder.Descending;
            }

            return SortOrder.Ascending;
        }


        #region DataGridViewTextBoxCell_FileEllipsis DataGridViewTextBoxColumn_FileEllipsis
        /// <summary>
        /// DataGridViewTextBoxCell, в которой текст выводится с concat'ом pathEllipsis
        /// </summary>
        public class DataGridViewTextBoxCell_FileEllipsis : DataGridViewTextBoxCell
        {
            /// <summary>
            /// Draws the whole cell by hand instead of calling base.Paint, so PathEllipsis can be
            /// added to the text flags: an overlong path keeps its beginning and its last part,
            /// with an ellipsis replacing the middle. Only the Background and Border parts of
            /// paintParts are tested; the text is drawn on every call, and the error icon and focus
            /// rectangle are not drawn here.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates elementState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                {
                    // Selected cells are filled with SelectionBackColor, others with BackColor;
                    // the brush is disposed as soon as the rectangle is filled.
                    SolidBrush cellBackground = new SolidBrush(((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                    graphics.FillRectangle(cellBackground, cellBounds);
                    cellBackground.Dispose();
                }
                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                }

                // The text comes from the FormattedValue property rather than the formattedValue
                // parameter, and any non-string result is drawn as an empty string.
                TextRenderer.DrawText(
                        graphics,
                        FormattedValue is String ? (String)FormattedValue : "",
                        cellStyle.Font,
                        cellBounds,
                        ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                        GetTextFormatFlagsFromDataGridViewCellStyle(cellStyle) | TextFormatFlags.PathEllipsis);
            }
        }

        /// <summary>
        /// Колонка с ячейками, где отображаемый текст обрезается по pathEllipsis в случае слишком длинного текста
        /// </summary>
        public class DataGridViewTextBoxColumn_FileEllipsis : DataGridViewTextBoxColumn
        {
            /// <summary>
            /// Installs the path-ellipsis cell as the template, so each new row of this column
            /// paints its text with PathEllipsis.
            /// </summary>
            public DataGridViewTextBoxColumn_FileEllipsis()
            {
                CellTemplate = new DataGridViewTextBoxCell_FileEllipsis();
            }
        }
        #endregion

        #region DataGridViewTextBoxCell_FileSize DataGridViewTextBoxColumn_FileSize
        /// <summary>
        /// Ячейка, в которой выводится размер файла со всеми раскрасками,
        /// а внутреннее значение - Int64
        /// </summary>
        public class DataGridViewTextBoxCell_FileSize : DataGridViewTextBoxCell
        {
            /// <summary>
            /// Paints background and border by hand, then shows the raw cell value as a size
            /// string, ignoring formattedValue. Only a non-negative Int64 is converted, through
            /// ByteConverter.Convert; any other value type, a negative number or an exception from
            /// the conversion leaves the text empty. The sign check keeps the UInt64 cast exact:
            /// without it, a value of -1 would turn into 18446744073709551615.
            /// </summary>
            protected override void Paint (
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates elementState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                {
                    SolidBrush cellBackground = new SolidBrush(((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                    graphics.FillRectangle(cellBackground, cellBounds);
                    cellBackground.Dispose();
                }
                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                }

                //значение получено
                string str = "";
                // The empty catch means a failing conversion only leaves this cell blank instead
                // of aborting the grid's paint.
                try
                {
                    if (value is Int64)
                    {
                        Int64 size = (Int64)value;
                        if (size >= 0)
                        {
                            str = ByteConverter.Convert((UInt64)size, ByteConverter.Target.Shlwapi);
                        }
                    }
                }
                catch { }

                // No ellipsis flag is added here, so a size string longer than the cell is simply
                // clipped at the cell's edge by TextRenderer.
                TextRenderer.DrawText(
                        graphics,
                        str,
                        cellStyle.Font,
                        cellBounds,
                        ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                        GetTextFormatFlagsFromDataGridViewCellStyle(cellStyle));
            }
        }

        /// <summary>
        /// Колонка с ячейками, котрая выводят размер файла в случае такого значения (Int64) в ячейке, иначе выводится текст
        /// </summary>
        public class DataGridViewTextBoxColumn_FileSize : DataGridViewTextBoxColumn
        {
            /// <summary>
            /// Installs the file-size cell as the template, so each new row of this column shows
            /// its Int64 value as a size string.
            /// </summary>
            public DataGridViewTextBoxColumn_FileSize()
            {
                CellTemplate = new DataGridViewTextBoxCell_FileSize();
            }
        }
        #endregion

        #region DataGridViewTextBoxCell_FileNameEdit, DataGridViewTextBoxColumn_FileNameEdit
        /// <summary>
        /// Ячейка с ввозможностью редактирования после двойного щелчка на ячейке
        /// </summary>
        public class DataGridViewTextBoxCell_FileNameEdit : DataGridViewTextBoxCell
        {
            /// <summary>
            /// In edit mode the editing control's fore color is reset to the grid's
            /// RowsDefaultCellStyle.ForeColor and the normal text-box painting is used. Outside
            /// edit mode the cell draws background, border and path-ellipsis text itself, the same
            /// way as DataGridViewTextBoxCell_FileEllipsis, with selection colors chosen from
            /// elementState.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates elementState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                if (IsInEditMode)
                {
                    // The color is applied to the shared editing control on every paint while
                    // editing, so the typed text uses the rows' default fore color rather than the
                    // cell's own style.
                    DataGridView.EditingControl.ForeColor = DataGridView.RowsDefaultCellStyle.ForeColor;
                    base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                }
                else
                {
                    if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                    {
                        SolidBrush cellBackground = new SolidBrush(((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                        graphics.FillRectangle(cellBackground, cellBounds);
                        cellBackground.Dispose();
                    }
                    if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                    {
                        PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                    }

                    // The displayed text is FormattedValue.ToString(), drawn with the style's
                    // alignment plus PathEllipsis, so long names show their start and end.
                    TextRenderer.DrawText(
                            graphics,
                            FormattedValue.ToString(),
                            cellStyle.Font,
                            cellBounds,
                            ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                            GetTextFormatFlagsFromDataGridViewCellStyle(cellStyle) | TextFormatFlags.PathEllipsis);
                }
            }
        }

        /// <summary>
        /// Колонка с возможностью редактирования ячейки
        /// </summary>
        /// <remarks>
        /// см. свойство DataGridView.BeginEdit
        /// </remarks>
        public class DataGridViewTextBoxColumn_FileNameEdit : DataGridViewTextBoxColumn
        {
            /// <summary>
            /// Installs the file-name cell as the template; editing itself is started through the
            /// grid's BeginEdit.
            /// </summary>
            public DataGridViewTextBoxColumn_FileNameEdit()
            {
                CellTemplate = new DataGridViewTextBoxCell_FileNameEdit();
            }
        }
        #endregion

        #region DataGridViewColumnHeaderCell_WithImage DataGridViewImageColumn_WithHeaderImage
        /// <summary>
        /// Заголовок ячейки рисует DataGridViewImageColumn_WithHeaderImage.HeaderImage в центре своего пространства;
        /// Если картинки нет, то рисует текст.
        /// </summary>
        public class DataGridViewColumnHeaderCell_WithImage : DataGridViewColumnHeaderCell
        {
            /// <summary>
            /// When the owning column is DataGridViewImageColumn_WithHeaderImage and has a
            /// HeaderImage, the base header cell paints with two spaces as its formatted value, so
            /// background and border are drawn without the caption, and the image is drawn over the
            /// result. In a column of another type, or with no image, the header paints normally
            /// with its text.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates elementState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                DataGridViewImageColumn_WithHeaderImage OwningColumn = this.OwningColumn as DataGridViewImageColumn_WithHeaderImage;
                if (OwningColumn != null && OwningColumn.HeaderImage != null)
                {
                    base.Paint(
                        graphics,
                        clipBounds,
                        cellBounds,
                        rowIndex,
                        elementState,
                        value,
                        "  ",
                        errorText,
                        cellStyle,
                        advancedBorderStyle,
                        paintParts);

                    // An image smaller than the header is centred at its own size: a 16-pixel-wide
                    // image in a 60-pixel-wide header moves right by (60 - 16) / 2 = 22. In a
                    // dimension where the image is not smaller, Rect keeps the full cell size, so
                    // the image is scaled down to fit.
                    Rectangle Rect = cellBounds;
                    if (OwningColumn.HeaderImage.Width < Rect.Width)
                    {
                        Rect.X += (cellBounds.Width - OwningColumn.HeaderImage.Width) / 2;
                        Rect.Width = OwningColumn.HeaderImage.Width;
                    }
                    if (OwningColumn.HeaderImage.Height < Rect.Height)
                    {
                        Rect.Y += (cellBounds.Height - OwningColumn.HeaderImage.Height) / 2;
                        Rect.Height = OwningColumn.HeaderImage.Height;
                    }
                    //рисование картинки

                    graphics.DrawImage(OwningColumn.HeaderImage, Rect);
                }
                else
                {
                    base.Paint(
                        graphics,
                        clipBounds,
                        cellBounds,
                        rowIndex,
                        elementState,
                        value,
                        formattedValue,
                        errorText,
                        cellStyle,
                        advancedBorderStyle,
                        paintParts);
                }
            }
        }

        /// <summary>
        /// Колонка с картинками, в заголовке которой выводится HeaderImage
        /// </summary>
        public class DataGridViewImageColumn_WithHeaderImage : DataGridViewImageColumn
        {
            /// <summary>
            /// Changes only the header cell type; the data cells stay the standard image cell, and
            /// header cells the column creates from now on are
            /// DataGridViewColumnHeaderCell_WithImage.
            /// </summary>
            public DataGridViewImageColumn_WithHeaderImage()
            {
                DefaultHeaderCellType = typeof(DataGridViewColumnHeaderCell_WithImage);
            }

            /// <summary>
            /// Browsable and editor-visible so the image can be set in the designer's property
            /// grid; null makes the header show its caption text.
            /// </summary>
            [EditorBrowsable (EditorBrowsableState.Always)]
            [Browsable(true)]
            public Image HeaderImage { get; set; }

            /// <summary>
            /// base.Clone has no knowledge of HeaderImage, so the image reference is copied onto
            /// the clone here; clone and original then share the same Image object.
            /// </summary>
            public override object Clone ()
            {
                object obj = base.Clone();

                DataGridViewImageColumn_WithHeaderImage clone = obj as DataGridViewImageColumn_WithHeaderImage;
                if (clone != null)
                {
                    clone.HeaderImage = HeaderImage;
                }

                return obj;
            }
        }

        #endregion

        #region DataGridViewTextBoxCell_Spanable DataGridViewTextBoxColumn_Spanable
        /// <summary>
        /// DataGridViewTextBoxCell с возможностью подъема (объединения) на соседние ячейки как вправо, так и вниз
        /// </summary>
        /// <remarks>
        /// http://www.codeproject.com/KB/grid/MergeCellsInDataGridView.aspx
        /// </remarks>
        public class DataGridViewTextBoxCell_Spanable : DataGridViewTextBoxCell
        {
            #region Fields
            /// <summary>
            /// The span of the area this cell owns when it is the top-left cell; 1 by 1 means the
            /// cell is not merged. Covered cells keep their own values and are recognised instead
            /// by a non-null m_OwnerCell.
            /// </summary>
            private int m_ColumnSpan = 1; private int m_RowSpan = 1;
            /// <summary>
            /// Set on every cell covered by another cell's span, pointing to the top-left owner; an
            /// owner or an unmerged cell holds null.
            /// </summary>
            private DataGridViewTextBoxCell_Spanable m_OwnerCell;
            #endregion

            #region Prop
            /// <summary>
            /// Setting has no effect while the cell is not in a grid, or when it is itself covered
            /// by another owner, so only free or owning cells can merge. The span must stay inside
            /// the grid: in a grid of 5 columns a cell in column 3 accepts at most 2, since 3 + 2 -
            /// 1 = 4 is the last index. An unchanged value skips SetSpan and its repaint.
            /// </summary>
            public int ColumnSpan
            {
                get { return m_ColumnSpan; }
                set
                {
                    if (DataGridView == null || m_OwnerCell != null)
                        return;
                    if (value < 1 || ColumnIndex + value - 1 >= DataGridView.ColumnCount)
                        throw new ArgumentOutOfRangeException("value");
                    if (m_ColumnSpan != value)
                        SetSpan(value, m_RowSpan);
                }
            }

            /// <summary>
            /// Same rules as ColumnSpan, checked against RowCount: in a grid of 10 rows a cell in
            /// row 8 accepts 2 (last row 9) but 3 throws.
            /// </summary>
            public int RowSpan
            {
                get { return m_RowSpan; }
                set
                {
                    if (DataGridView == null || m_OwnerCell != null)
                        return;
                    if (value < 1 || RowIndex + value - 1 >= DataGridView.RowCount)
                        throw new ArgumentOutOfRangeException("value");
                    if (m_RowSpan != value)
                        SetSpan(m_ColumnSpan, value);
                }
            }

            /// <summary>
            /// Assigned by SetSpan on the cells of an area; the protected setter also lets derived
            /// cell types change it.
            /// </summary>
            public DataGridViewTextBoxCell_Spanable OwnerCell
            {
                get { return m_OwnerCell; }
                protected set { m_OwnerCell = value; }
            }

            /// <summary>
            /// On an owner with a span, the value is also written to every other cell of its area,
            /// so all covered cells share the owner's ReadOnly state; the owner is skipped in the
            /// loop because base.ReadOnly already set it. On a covered or unmerged cell only that
            /// cell changes.
            /// </summary>
            public override bool ReadOnly
            {
                get { return base.ReadOnly; }
                set
                {
                    base.ReadOnly = value;
                    //Устанавливаем каждой ячейке в массиве ReadOnly
                    if (m_OwnerCell == null)
                    {
                        if (m_ColumnSpan > 1 || m_RowSpan > 1)
                        {
                            if (DataGridView != null)
                            {
                                for (int columnIndex = 0; columnIndex < m_ColumnSpan; columnIndex++)
                                {
                                    for (int rowIndex = 0; rowIndex < m_RowSpan; rowIndex++)
                                    {
                                        if (columnIndex == 0 && rowIndex == 0)
                                            continue;
                                        DataGridView[ColumnIndex + columnIndex, RowIndex + rowIndex].ReadOnly = value;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Virtual
            /// <summary>
            /// Copies both spans and the owner reference so a cloned cell keeps its merge settings;
            /// the owner reference points to the same owner object as the original.
            /// </summary>
            public override object Clone ()
            {
                object c = base.Clone();

                DataGridViewTextBoxCell_Spanable clone = c as DataGridViewTextBoxCell_Spanable;
                if (clone != null)
                {
                    clone.m_ColumnSpan = m_ColumnSpan;
                    clone.m_RowSpan = m_RowSpan;
                    clone.m_OwnerCell = m_OwnerCell;
                }

                return c;
            }

            /// <summary>
            /// Paint hook for the merged area: Paint calls it on the owner cell with the merged
            /// bounds, and DataGridViewTextBoxCell_Spanable_FileEllipsis overrides it to draw its
            /// own text. By default it is the ordinary text-box paint.
            /// </summary>
            protected virtual void InternalPaint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            }

            /// <summary>
            /// Every cell of a merged area paints the entire area from the owner's value and style,
            /// so whichever covered cell the grid repaints, the block looks the same. Drawing goes
            /// through a Graphics created by DataGridView.CreateGraphics and clipped to the visible
            /// part of the area, instead of the graphics passed in. Borders are split: the owner
            /// draws the left and top edges, the bottom-right cell the right and bottom edges, both
            /// on the merged rectangle.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates cellState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                // If the owner has left its grid, the link is dropped and this cell paints on its
                // own from then on.
                if (m_OwnerCell != null && m_OwnerCell.DataGridView == null)
                {
                    m_OwnerCell = null;
                }

                // Cells outside a grid and unmerged cells take the ordinary path with the
                // arguments the grid supplied.
                if (DataGridView == null || (m_OwnerCell == null && m_ColumnSpan == 1 && m_RowSpan == 1))
                {
                    InternalPaint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                    return;
                }

                DataGridViewTextBoxCell_Spanable ownerCell = this;
                int columnIndex = ColumnIndex;
                int columnSpan = m_ColumnSpan;
                int rowSpan = m_RowSpan;
                // A covered cell swaps every paint input for the owner's: position, spans, value,
                // error text, state and inherited style, then formats the value with that style,
                // so the owner's content is what appears.
                if (m_OwnerCell != null)
                {
                    ownerCell = m_OwnerCell;
                    columnIndex = m_OwnerCell.ColumnIndex;
                    rowIndex = m_OwnerCell.RowIndex;
                    columnSpan = m_OwnerCell.ColumnSpan;
                    rowSpan = m_OwnerCell.RowSpan;
                    value = m_OwnerCell.GetValue(rowIndex);
                    errorText = m_OwnerCell.GetErrorText(rowIndex);
                    cellState = m_OwnerCell.State;
                    cellStyle = m_OwnerCell.GetInheritedStyle(null, rowIndex, true);
                    formattedValue = m_OwnerCell.GetFormattedValue(value,
                        rowIndex,
                        ref cellStyle,
                        null,
                        null,
                        DataGridViewDataErrorContexts.Display);
                }

                // If any cell of the area is selected, the whole area paints as selected;
                // selecting the bottom-right covered cell of a 2 by 2 block highlights all four
                // cells.
                if (CellsRegionContainsSelectedCell(columnIndex, rowIndex, columnSpan, rowSpan))
                {
                    cellState |= DataGridViewElementStates.Selected;
                }
                // cellBounds first grows to the full merged rectangle; clipBounds is then derived
                // from it, so this order cannot be swapped.
                cellBounds = GetSpannedCellBoundsFromChildCellBounds(this, cellBounds);
                clipBounds = GetSpannedCellClipBounds(ownerCell, cellBounds);

                using (Graphics g = DataGridView.CreateGraphics())
                {
                    g.SetClip(clipBounds);
                    // The Border part is masked out here because the two border halves are drawn
                    // separately below.
                    ownerCell.InternalPaint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.Border);
                    
                    if ((paintParts & DataGridViewPaintParts.Border) != 0)
                    {
                        // Left and top edges keep the owner's border style; right and bottom are
                        // set to None so the owner does not draw an edge that would fall inside
                        // the block.
                        DataGridViewAdvancedBorderStyle borderStyle = new DataGridViewAdvancedBorderStyle { Left = advancedBorderStyle.Left, Top = advancedBorderStyle.Top, Right = DataGridViewAdvancedCellBorderStyle.None, Bottom = DataGridViewAdvancedCellBorderStyle.None };
                        ownerCell.PaintBorder(g, clipBounds, cellBounds, cellStyle, borderStyle);

                        // The bottom-right cell of the area draws the right and bottom edges; if
                        // that cell is not of this type, this cell draws them instead. Using the
                        // merged bounds places those edges on the outer side of the block.
                        DataGridViewTextBoxCell_Spanable lastCell = DataGridView[columnIndex + columnSpan - 1, rowIndex + rowSpan - 1] as DataGridViewTextBoxCell_Spanable;
                        if (lastCell == null)
                        {
                            lastCell = this;
                        }
                        DataGridViewAdvancedBorderStyle borderStyle2 = new DataGridViewAdvancedBorderStyle { Left = DataGridViewAdvancedCellBorderStyle.None, Top = DataGridViewAdvancedCellBorderStyle.None, Right = advancedBorderStyle.Right, Bottom = advancedBorderStyle.Bottom };
                        lastCell.PaintBorder(g, clipBounds, cellBounds, cellStyle, borderStyle2);
                    }
                }
            }
            #endregion

            #region New
            /// <summary>
            /// Stores the new span first, then, if the cell is in a grid, clears OwnerCell on every
            /// cell of the old area and points every cell of the new area at this cell. Both loops
            /// visit this cell too, so it briefly owns itself; setting OwnerCell to null afterwards
            /// keeps the rule that an owner has no owner. Cells of another type inside the area are
            /// skipped and keep painting alone.
            /// </summary>
            private void SetSpan (int columnSpan, int rowSpan)
            {
                int oldColumnSpan = m_ColumnSpan;
                int oldRowSpan = m_RowSpan;
                m_ColumnSpan = columnSpan;
                m_RowSpan = rowSpan;
                if (DataGridView != null)
                {
                    // Undo old span
                    for (int rIdx = 0; rIdx < oldRowSpan; rIdx++)
                    {
                        for (int cIdx = 0; cIdx < oldColumnSpan; cIdx++)
                        {
                            DataGridViewTextBoxCell_Spanable cell = DataGridView[ColumnIndex + cIdx, RowIndex + rIdx] as DataGridViewTextBoxCell_Spanable;
                            if (cell != null)
                                cell.OwnerCell = null;
                        }
                    }
                    
                    // Apply new span
                    for (int rIdx = 0; rIdx < m_RowSpan; rIdx++)
                    {
                        for (int cIdx = 0; cIdx < m_ColumnSpan; cIdx++)
                        {
                            DataGridViewTextBoxCell_Spanable cell = DataGridView[ColumnIndex + cIdx, RowIndex + rIdx] as DataGridViewTextBoxCell_Spanable;
                            if (cell != null)
                                cell.OwnerCell = this;
                        }
                    }
                    
                    // The parent cell should not have an owner
                    OwnerCell = null;
                    // The whole grid is invalidated because old and new areas can differ in both
                    // directions: after shrinking a span, the released cells must repaint as
                    // themselves.
                    DataGridView.Invalidate();
                }
            }

            /// <summary>
            /// A covered cell returns the owner's value from the owner's row, so anything reading
            /// the value of any cell in the block sees the merged value.
            /// </summary>
            protected override object GetValue(int rowIndex)
            {
                if (m_OwnerCell != null)
                {
                    return m_OwnerCell.GetValue(m_OwnerCell.RowIndex);
                }
                else
                {
                    return base.GetValue(rowIndex);
                }
            }

            /// <summary>
            /// Writes to a covered cell are forwarded to the owner, so the block keeps a single
            /// value; the covered cell's own stored value is not changed.
            /// </summary>
            protected override bool SetValue(int rowIndex, object value)
            {
                if (m_OwnerCell != null)
                {
                    return m_OwnerCell.SetValue(m_OwnerCell.RowIndex, value);
                }
                else
                {
                    return base.SetValue(rowIndex, value);
                }
            }
           
            /// <summary>
            /// The grid calls this to place the editing panel; for a merged cell it is given the
            /// merged rectangle and its visible clip, so the editor covers the whole block. When
            /// the edited cell is a covered one, the editing control also gets the owner's
            /// inherited style and its parent panel the owner's back color, so editing looks like
            /// the owner.
            /// </summary>
            public override Rectangle PositionEditingPanel(Rectangle cellBounds, Rectangle cellClip, DataGridViewCellStyle cellStyle, bool singleVerticalBorderAdded, bool singleHorizontalBorderAdded, bool isFirstDisplayedColumn, bool isFirstDisplayedRow)
            {
                if (m_OwnerCell == null && m_ColumnSpan == 1 && m_RowSpan == 1)
                {
                    return base.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
                }

                int rowIndex = RowIndex;
                DataGridViewTextBoxCell_Spanable ownerCell = this;
                if (m_OwnerCell != null)
                {
                    rowIndex = m_OwnerCell.RowIndex;


                    cellStyle = m_OwnerCell.GetInheritedStyle(null, rowIndex, true);
                   
                    // The formatted result is discarded; the call is made for its effect on
                    // cellStyle, which is passed by ref and can be changed by formatting handlers
                    // before it is applied to the editing control.
                    m_OwnerCell.GetFormattedValue(m_OwnerCell.Value,
                        rowIndex,
                        ref cellStyle,
                        null,
                        null,
                        DataGridViewDataErrorContexts.Formatting);
                    IDataGridViewEditingControl CurrentEditingControl = DataGridView.EditingControl as IDataGridViewEditingControl;
                    if (CurrentEditingControl != null)
                    {
                        CurrentEditingControl.ApplyCellStyleToEditingControl(cellStyle);
                        Control parent = DataGridView.EditingControl.Parent;
                        if (parent != null)
                        {
                            parent.BackColor = cellStyle.BackColor;
                        }
                    }


                    ownerCell = m_OwnerCell;
                }

                cellBounds = GetSpannedCellBoundsFromChildCellBounds(this, cellBounds);
                cellClip = GetSpannedCellClipBounds(ownerCell, cellBounds);
                return base.PositionEditingPanel(cellBounds, cellClip, cellStyle, singleVerticalBorderAdded, singleHorizontalBorderAdded, isFirstDisplayedColumn, isFirstDisplayedRow);
            }

            /// <summary>
            /// When the cell leaves a grid its spans return to 1, so a cell added back later starts
            /// unmerged. OwnerCell is not cleared here; Paint drops it once the owner itself is out
            /// of a grid.
            /// </summary>
            protected override void OnDataGridViewChanged()
            {
                base.OnDataGridViewChanged();
                if (DataGridView == null)
                {
                    m_ColumnSpan = 1;
                    m_RowSpan = 1;
                }
            }

            /// <summary>
            /// Header rows (RowIndex below 0) and unmerged cells use the normal widths, and a
            /// covered cell reports its owner's. An owner combines its own left and top widths (X
            /// and Y of the rectangle) with the right and bottom widths (Width and Height) of the
            /// bottom-right cell, matching how Paint splits the border.
            /// </summary>
            protected override Rectangle BorderWidths(DataGridViewAdvancedBorderStyle advancedBorderStyle)
            {
                if (RowIndex < 0)
                {
                    return base.BorderWidths(advancedBorderStyle);
                }

                if (m_OwnerCell == null && m_ColumnSpan == 1 && m_RowSpan == 1)
                {
                    return base.BorderWidths(advancedBorderStyle);
                }

                if (m_OwnerCell != null)
                {
                    return m_OwnerCell.BorderWidths(advancedBorderStyle);
                }

                Rectangle dataGridViewBorderWidths = base.BorderWidths(advancedBorderStyle);
                DataGridViewTextBoxCell_Spanable lastCell = DataGridView[ColumnIndex + ColumnSpan - 1, RowIndex + RowSpan - 1] as DataGridViewTextBoxCell_Spanable;
                // InternalBorderWidths is called on the last cell because its BorderWidths
                // override would forward to its owner, which is this cell, and recurse back here.
                Rectangle lastCellBorderWidths = (lastCell != null ? lastCell.InternalBorderWidths(advancedBorderStyle) : dataGridViewBorderWidths);
                return new Rectangle(dataGridViewBorderWidths.X, dataGridViewBorderWidths.Y, lastCellBorderWidths.Width, lastCellBorderWidths.Height);
            }
            #endregion

            #region Private
            /// <summary>
            /// Scans the area column by column and returns at the first selected cell, so a 2 by 3
            /// area checks at most six cells. Outside a grid nothing counts as selected.
            /// </summary>
            private bool CellsRegionContainsSelectedCell (int columnIndex, int rowIndex, int columnSpan, int rowSpan)
            {
                if (DataGridView == null)
                {
                    return false;
                }

                for (int columnIndex2 = 0; columnIndex2 < columnSpan; columnIndex2++)
                {
                    for (int rowIndex2 = 0; rowIndex2 < rowSpan; rowIndex2++)
                    {
                        if (DataGridView[columnIndex + columnIndex2, rowIndex + rowIndex2].Selected)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Exposes the base widths so an owner can read a covered cell's own widths without
            /// going through its forwarding override.
            /// </summary>
            private Rectangle InternalBorderWidths(DataGridViewAdvancedBorderStyle advancedBorderStyle)
            {
                return base.BorderWidths(advancedBorderStyle);
            }

            /// <summary>
            /// Shrinks the full merged rectangle to the part that is really on screen. The first
            /// loop moves X past each visible column of the span that has scrolled out of view,
            /// stopping at a frozen column or one after the first displayed scrolling column; at
            /// that column itself only its hidden width is added. The second loop sums the width
            /// still visible. Rows follow the same pattern, and if the grid has a border the result
            /// is limited to the client area minus one pixel.
            /// </summary>
            private static Rectangle GetSpannedCellClipBounds(DataGridViewTextBoxCell_Spanable ownerCell, Rectangle cellBounds)
            {
                DataGridView dataGridView = ownerCell.DataGridView;
                Rectangle clipBounds = cellBounds;
                // Example: span columns 2 to 4 with widths 50, 60 and 70, first displayed
                // scrolling column 3 with 20 pixels hidden. X moves by 50 for column 2, then by 20
                // and stops; the width is (60 - 20) + 70 = 110.
                for (int columnIndex = 0; columnIndex < ownerCell.m_ColumnSpan; columnIndex++)
                {
                    DataGridViewColumn column = dataGridView.Columns[ownerCell.ColumnIndex + columnIndex];
                    if (column.Visible)
                    {
                        if (column.Frozen || ownerCell.ColumnIndex + columnIndex > dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            break;
                        }
                        if (ownerCell.ColumnIndex + columnIndex == dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            clipBounds.X += dataGridView.FirstDisplayedScrollingColumnHiddenWidth;
                            break;
                        }
                        clipBounds.X += column.Width;
                    }
                }
                clipBounds.Width = 0;
                for (int columnIndex = 0; columnIndex < ownerCell.m_ColumnSpan; columnIndex++)
                {
                    DataGridViewColumn column = dataGridView.Columns[ownerCell.ColumnIndex + columnIndex];
                    if (column.Visible)
                    {
                        if (column.Frozen || ownerCell.ColumnIndex + columnIndex > dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            clipBounds.Width += column.Width;
                        }
                        if (ownerCell.ColumnIndex + columnIndex == dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            clipBounds.Width += column.Width - dataGridView.FirstDisplayedScrollingColumnHiddenWidth;
                        }
                    }
                }
                // Rows scroll whole, so there is no hidden-height term: visible rows above the
                // first displayed scrolling row push Y down by their height and are left out of
                // Height.
                for (int rowIndex = 0; rowIndex < ownerCell.m_RowSpan; rowIndex++)
                {
                    DataGridViewRow row = dataGridView.Rows[ownerCell.RowIndex + rowIndex];
                    if (row.Visible)
                    {
                        if (row.Frozen || ownerCell.RowIndex + rowIndex >= dataGridView.FirstDisplayedScrollingRowIndex)
                        {
                            break;
                        }
                        clipBounds.Y += row.Height;
                    }
                }
                clipBounds.Height = 0;
                for (int rowIndex = 0; rowIndex < ownerCell.m_RowSpan; rowIndex++)
                {
                    DataGridViewRow row = dataGridView.Rows[ownerCell.RowIndex + rowIndex];
                    if (row.Visible)
                    {
                        if (row.Frozen || ownerCell.RowIndex + rowIndex >= dataGridView.FirstDisplayedScrollingRowIndex)
                        {
                            clipBounds.Height += dataGridView.Rows[ownerCell.RowIndex + rowIndex].Height;
                        }
                    }
                }
                // Trimming one pixel off the client rectangle keeps the merged paint from covering
                // the grid's own right and bottom border line.
                if (dataGridView.BorderStyle != BorderStyle.None)
                {
                    Rectangle dgvInternalRectangle = dataGridView.ClientRectangle;
                    dgvInternalRectangle.Width -= 1;
                    dgvInternalRectangle.Height -= 1;
                    clipBounds.Intersect(dgvInternalRectangle);
                }
                return clipBounds;
            }

            /// <summary>
            /// Converts the bounds the grid gave the cell being painted into the rectangle of the
            /// whole merged area. X and Y are moved back to the first visible column and row of the
            /// span: for a frozen one the position is read from the grid, otherwise the sizes of
            /// the visible columns or rows between it and the painted cell are subtracted. Width
            /// and Height are the sums over the visible columns and rows of the span. Example:
            /// painting the third cell of a span whose first two columns are 40 and 50 wide moves X
            /// left by 90.
            /// </summary>
            private static Rectangle GetSpannedCellBoundsFromChildCellBounds(DataGridViewTextBoxCell_Spanable childCell, Rectangle childCellBounds)
            {
                DataGridView dataGridView = childCell.DataGridView;
                DataGridViewTextBoxCell_Spanable ownerCell = (childCell.OwnerCell == null ? childCell : childCell.OwnerCell);
                Rectangle cellBounds = childCellBounds;
                // Find the top left cell that is being displayed - it will be used to
                // position the cell properly
                int firstVisibleColumn = -1;
                for (int i = 0; i < ownerCell.ColumnSpan; i++)
                {
                    if (dataGridView.Columns[ownerCell.ColumnIndex + i].Visible)
                    {
                        firstVisibleColumn = ownerCell.ColumnIndex + i;
                        break;
                    }
                }
                if (dataGridView.Columns[firstVisibleColumn].Frozen)
                {
                    // Simply use its Left property
                    Rectangle cellDisplayRectangle = dataGridView.GetColumnDisplayRectangle(firstVisibleColumn, false);
                    cellBounds.X = cellDisplayRectangle.X;
                }
                else
                {
                    // Need to use the cell bounds and work out how much of that
                    // template cell is visible and then use that value to determine
                    // the Left coordinate
                    for (int i = 0; i < childCell.ColumnIndex - firstVisibleColumn; i++)
                    {
                        DataGridViewColumn firstVisibleRowColumn = dataGridView.Columns[firstVisibleColumn + i];
                        if (firstVisibleRowColumn.Visible)
                        {
                            cellBounds.X -= firstVisibleRowColumn.Width;
                        }
                    }
                }
                int firstVisibleRow = -1;
                for (int i = 0; i < ownerCell.RowSpan; i++)
                {
                    if (dataGridView.Rows[ownerCell.RowIndex + i].Visible)
                    {
                        firstVisibleRow = ownerCell.RowIndex + i;
                        break;
                    }
                }
                if (dataGridView.Rows[firstVisibleRow].Frozen)
                {
                    cellBounds.Y = dataGridView.GetRowDisplayRectangle(firstVisibleRow, false).Y;
                }
                else
                {
                    for (int i = 0; i < childCell.RowIndex - firstVisibleRow; i++)
                    {
                        DataGridViewRow firstVisibleRowRow = dataGridView.Rows[firstVisibleRow + i];
                        if (firstVisibleRowRow.Visible)
                        {
                            cellBounds.Y -= firstVisibleRowRow.Height;
                        }
                    }
                }
                // Just use the width of the visible columns
                cellBounds.Width = 0;
                for (int i = 0; i < ownerCell.ColumnSpan; i++)
                {
                    DataGridViewColumn column = dataGridView.Columns[ownerCell.ColumnIndex + i];
                    if (column.Visible)
                    {
                        cellBounds.Width += column.Width;
                    }
                }
                cellBounds.Height = 0;
                for (int i = 0; i < ownerCell.RowSpan; i++)
                {
                    DataGridViewRow row = dataGridView.Rows[ownerCell.RowIndex + i];
                    if (row.Visible)
                    {
                        cellBounds.Height += row.Height;
                    }
                }
                return cellBounds;
            }
            #endregion
        }


        /// <summary>
        /// Derives from DataGridViewColumn rather than DataGridViewTextBoxColumn, so it adds no
        /// text-box column settings; it only installs the spanable text cell as template.
        /// </summary>
        public class DataGridViewTextBoxColumn_Spanable : DataGridViewColumn
        {
            public DataGridViewTextBoxColumn_Spanable()
            {
                CellTemplate = new DataGridViewTextBoxCell_Spanable();
            }
        }
        /// <summary>
        /// Spanable text cell whose merged area is drawn with path-ellipsis text. Only
        /// InternalPaint is replaced, so merging, selection spreading, clipping and border
        /// splitting all still come from the base Paint.
        /// </summary>
        public class DataGridViewTextBoxCell_Spanable_FileEllipsis : DataGridViewTextBoxCell_Spanable
        {
            /// <summary>
            /// Draws background and border by hand, then the text, taken from the FormattedValue
            /// property; because the base Paint calls this on the owner, that is the owner's text.
            /// When the merged rectangle starts at or above ColumnHeadersHeight, for instance after
            /// its upper rows scroll away, its top is moved down to the header bottom before
            /// drawing, so the text is aligned in the visible part; if the rectangle ends there
            /// too, no text is drawn.
            /// </summary>
            protected override void  InternalPaint(
                 Graphics graphics,
                 Rectangle clipBounds,
                 Rectangle cellBounds,
                 int rowIndex,
                 DataGridViewElementStates cellState,
                 object value,
                 object formattedValue,
                 string errorText,
                 DataGridViewCellStyle cellStyle,
                 DataGridViewAdvancedBorderStyle advancedBorderStyle,
                 DataGridViewPaintParts paintParts)
            {
                if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                {
                    SolidBrush cellBackground = new SolidBrush(((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                    graphics.FillRectangle(cellBackground, cellBounds);
                    cellBackground.Dispose();
                }
                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                }

                // Example: with ColumnHeadersHeight 23 and bounds Y = 10, height 60 (bottom 70),
                // the text rectangle becomes Y = 23 with height 70 - 23 = 47.
                if (cellBounds.Y > DataGridView.ColumnHeadersHeight)
                TextRenderer.DrawText(
                        graphics,
                        FormattedValue is String ? (String)FormattedValue : "",
                        cellStyle.Font,
                        cellBounds,
                        ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                        GetTextFormatFlagsFromDataGridViewCellStyle(cellStyle) | TextFormatFlags.PathEllipsis);
                else
                {
                    if (cellBounds.Bottom > DataGridView.ColumnHeadersHeight)
                    {
                        cellBounds.Height = cellBounds.Bottom - DataGridView.ColumnHeadersHeight;
                        cellBounds.Y = DataGridView.ColumnHeadersHeight;
                        TextRenderer.DrawText(
                            graphics,
                            FormattedValue is String ? (String)FormattedValue : "",
                            cellStyle.Font,
                            cellBounds,
                            ((cellState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor,
                            GetTextFormatFlagsFromDataGridViewCellStyle(cellStyle) | TextFormatFlags.PathEllipsis);
                    }
                }
            }


        }
        /// <summary>
        /// Inherits from the spanable text column and only swaps in the path-ellipsis spanable cell
        /// as template.
        /// </summary>
        public class DataGridViewTextBoxColumn_Spanable_FileEllipsis : DataGridViewTextBoxColumn_Spanable
        {
            public DataGridViewTextBoxColumn_Spanable_FileEllipsis()
            {
                CellTemplate = new DataGridViewTextBoxCell_Spanable_FileEllipsis();
            }
        }
        #endregion

        #region DataGridViewImageCell_Spanable DataGridViewImageColumn_Spanable
        /// <summary>
        /// Image counterpart of DataGridViewTextBoxCell_Spanable with the same owner and span
        /// scheme: the top-left owner stores the spans, covered cells point to it, and painting,
        /// values and border widths are redirected to it. Unlike the text cell, its paint hook is
        /// private and the merged rectangles are widened by one pixel.
        /// </summary>
        public class DataGridViewImageCell_Spanable : DataGridViewImageCell
        {
            #region Field

            /// <summary>
            /// Spans of the area owned by this cell; 1 by 1 means not merged. Only meaningful on
            /// the owner, as in the text cell.
            /// </summary>
            private int m_ColumnSpan = 1; private int m_RowSpan = 1;
            private DataGridViewImageCell_Spanable m_OwnerCell;
            #endregion

            public DataGridViewImageCell_Spanable()
            {
            }

            /// <summary>
            /// valueIsIcon is passed to the base image cell, which then treats the cell's value as
            /// an Icon rather than an Image.
            /// </summary>
            public DataGridViewImageCell_Spanable(bool valueIsIcon)
                : base(valueIsIcon)
            {
            }

            #region Prop
            /// <summary>
            /// Ignored outside a grid or on a covered cell; otherwise the span must end inside
            /// ColumnCount, e.g. at most 2 for column 3 of a 5-column grid.
            /// </summary>
            public int ColumnSpan
            {
                get { return m_ColumnSpan; }
                set
                {
                    if (DataGridView == null || m_OwnerCell != null)
                        return;
                    if (value < 1 || ColumnIndex + value - 1 >= DataGridView.ColumnCount)
                        throw new ArgumentOutOfRangeException("value");
                    if (m_ColumnSpan != value)
                        SetSpan(value, m_RowSpan);
                }
            }

            /// <summary>
            /// Same checks as ColumnSpan against RowCount; an unchanged value does nothing.
            /// </summary>
            public int RowSpan
            {
                get { return m_RowSpan; }
                set
                {
                    if (DataGridView == null || m_OwnerCell != null)
                        return;
                    if (value < 1 || RowIndex + value - 1 >= DataGridView.RowCount)
                        throw new ArgumentOutOfRangeException("value");
                    if (m_RowSpan != value)
                        SetSpan(m_ColumnSpan, value);
                }
            }

            /// <summary>
            /// The setter is private here, so only SetSpan on image cells can link or unlink a
            /// covered cell.
            /// </summary>
            public DataGridViewImageCell_Spanable OwnerCell
            {
                get { return m_OwnerCell; }
                private set { m_OwnerCell = value; }
            }

            /// <summary>
            /// An owner with a span copies the value onto every other cell of its area; covered and
            /// unmerged cells change only themselves.
            /// </summary>
            public override bool ReadOnly
            {
                get { return base.ReadOnly; }
                set
                {
                    base.ReadOnly = value;
                    //Устанавливаем каждой ячейке в массиве ReadOnly
                    if (m_OwnerCell == null)
                    {
                        if (m_ColumnSpan > 1 || m_RowSpan > 1)
                        {
                            if (DataGridView != null)
                            {
                                for (int columnIndex = 0; columnIndex < m_ColumnSpan; columnIndex++)
                                {
                                    for (int rowIndex = 0; rowIndex < m_RowSpan; rowIndex++)
                                    {
                                        if (columnIndex == 0 && rowIndex == 0)
                                            continue;
                                        DataGridView[ColumnIndex + columnIndex, RowIndex + rowIndex].ReadOnly = value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #endregion

            #region Virtual

            /// <summary>
            /// Copies spans and the owner reference so the clone keeps the same merge settings.
            /// </summary>
            public override object Clone ()
            {
                object c = base.Clone();

                DataGridViewImageCell_Spanable clone = c as DataGridViewImageCell_Spanable;
                if (clone != null)
                {
                    clone.m_ColumnSpan = m_ColumnSpan;
                    clone.m_RowSpan = m_RowSpan;
                    clone.m_OwnerCell = m_OwnerCell;
                }

                return c;
            }

            /// <summary>
            /// Private, so a derived image cell cannot change how the merged area is drawn; it is
            /// the plain image-cell paint.
            /// </summary>
            private void InternalPaint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            }

            /// <summary>
            /// Same merged painting as the text cell: covered cells switch to the owner's inputs,
            /// selection spreads over the block, and drawing goes through a clipped Graphics from
            /// CreateGraphics with the border split between owner and last cell.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates cellState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                // An owner that has left its grid is forgotten, and the cell paints alone from
                // then on.
                if (m_OwnerCell != null && m_OwnerCell.DataGridView == null)
                {
                    m_OwnerCell = null;
                }

                if (DataGridView == null || (m_OwnerCell == null && m_ColumnSpan == 1 && m_RowSpan == 1))
                {
                    InternalPaint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                    return;
                }

                DataGridViewImageCell_Spanable ownerCell = this;
                int columnIndex = ColumnIndex;
                int columnSpan = m_ColumnSpan;
                int rowSpan = m_RowSpan;
                if (m_OwnerCell != null)
                {
                    ownerCell = m_OwnerCell;
                    columnIndex = m_OwnerCell.ColumnIndex;
                    rowIndex = m_OwnerCell.RowIndex;
                    columnSpan = m_OwnerCell.ColumnSpan;
                    rowSpan = m_OwnerCell.RowSpan;
                    value = m_OwnerCell.GetValue(rowIndex);
                    errorText = m_OwnerCell.GetErrorText(rowIndex);
                    cellState = m_OwnerCell.State;
                    cellStyle = m_OwnerCell.GetInheritedStyle(null, rowIndex, true);
                    formattedValue = m_OwnerCell.GetFormattedValue(value,
                        rowIndex,
                        ref cellStyle,
                        null,
                        null,
                        DataGridViewDataErrorContexts.Display);
                }

                if (CellsRegionContainsSelectedCell(columnIndex, rowIndex, columnSpan, rowSpan))
                {
                    cellState |= DataGridViewElementStates.Selected;
                }
                // Bounds first, then clip, because the clip is derived from the merged bounds.
                cellBounds = GetSpannedCellBoundsFromChildCellBounds(this, cellBounds);
                clipBounds = GetSpannedCellClipBounds(ownerCell, cellBounds);
                // Both rectangles are widened after they are computed, so the block and the right
                // border drawn by the last cell reach one pixel past the summed column widths; for
                // columns 30 and 40 wide the area is 71 pixels.
                cellBounds.Width += 1;
                clipBounds.Width += 1;


                using (Graphics g = DataGridView.CreateGraphics())
                {
                    g.SetClip(clipBounds);
                    // Border is excluded here and drawn in two halves below, left and top by the
                    // owner, right and bottom by the last cell.
                    ownerCell.InternalPaint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.Border);

                    if ((paintParts & DataGridViewPaintParts.Border) != 0)
                    {
                        DataGridViewAdvancedBorderStyle borderStyle = new DataGridViewAdvancedBorderStyle { Left = advancedBorderStyle.Left, Top = advancedBorderStyle.Top, Right = DataGridViewAdvancedCellBorderStyle.None, Bottom = DataGridViewAdvancedCellBorderStyle.None };
                        ownerCell.PaintBorder(g, clipBounds, cellBounds, cellStyle, borderStyle);

                        // If the bottom-right cell of the area is not an image spanable cell, this
                        // cell draws the right and bottom edges itself.
                        DataGridViewImageCell_Spanable lastCell = DataGridView[columnIndex + columnSpan - 1, rowIndex + rowSpan - 1] as DataGridViewImageCell_Spanable;
                        if (lastCell == null)
                        {
                            lastCell = this;
                        }
                        DataGridViewAdvancedBorderStyle borderStyle2 = new DataGridViewAdvancedBorderStyle { Left = DataGridViewAdvancedCellBorderStyle.None, Top = DataGridViewAdvancedCellBorderStyle.None, Right = advancedBorderStyle.Right, Bottom = advancedBorderStyle.Bottom };
                        lastCell.PaintBorder(g, clipBounds, cellBounds, cellStyle, borderStyle2);
                    }
                }
            }
            #endregion

            #region New
            /// <summary>
            /// Stores the spans, then in a grid unlinks the old area, links the new one to this
            /// cell and clears this cell's own owner, since both loops also visit it. Cells of
            /// other types are skipped. The full-grid invalidate repaints cells released by a
            /// shrinking span as well as the new block.
            /// </summary>
            private void SetSpan (int columnSpan, int rowSpan)
            {
                int oldColumnSpan = m_ColumnSpan;
                int oldRowSpan = m_RowSpan;
                m_ColumnSpan = columnSpan;
                m_RowSpan = rowSpan;
                if (DataGridView != null)
                {
                    // Undo old span
                    for (int rIdx = 0; rIdx < oldRowSpan; rIdx++)
                    {
                        for (int cIdx = 0; cIdx < oldColumnSpan; cIdx++)
                        {
                            DataGridViewImageCell_Spanable cell = DataGridView[ColumnIndex + cIdx, RowIndex + rIdx] as DataGridViewImageCell_Spanable;
                            if (cell != null)
                                cell.OwnerCell = null;
                        }
                    }
                    
                    // Apply new span
                    for (int rIdx = 0; rIdx < m_RowSpan; rIdx++)
                    {
                        for (int cIdx = 0; cIdx < m_ColumnSpan; cIdx++)
                        {
                            DataGridViewImageCell_Spanable cell = DataGridView[ColumnIndex + cIdx, RowIndex + rIdx] as DataGridViewImageCell_Spanable;
                            if (cell != null)
                                cell.OwnerCell = this;
                        }
                    }
                    
                    // The parent cell should not have an owner
                    OwnerCell = null;
                    DataGridView.Invalidate();
                }
            }

            /// <summary>
            /// A covered cell returns the owner's value from the owner's row, so the whole block
            /// shows one image value.
            /// </summary>
            protected override object GetValue (int rowIndex)
            {
                if (m_OwnerCell != null)
                {
                    return m_OwnerCell.GetValue(m_OwnerCell.RowIndex);
                }
                else
                {
                    return base.GetValue(rowIndex);
                }
            }

            /// <summary>
            /// Writes to a covered cell go to the owner; the covered cell's own value stays as it
            /// was.
            /// </summary>
            protected override bool SetValue(int rowIndex, object value)
            {
                if (m_OwnerCell != null)
                {
                    return m_OwnerCell.SetValue(m_OwnerCell.RowIndex, value);
                }
                else
                {
                    return base.SetValue(rowIndex, value);
                }
            }

            /// <summary>
            /// Leaving a grid resets both spans to 1; the OwnerCell link is dropped later by Paint
            /// once the owner is out of its grid.
            /// </summary>
            protected override void OnDataGridViewChanged()
            {
                base.OnDataGridViewChanged();
                if (DataGridView == null)
                {
                    m_ColumnSpan = 1;
                    m_RowSpan = 1;
                }
            }

            /// <summary>
            /// Headers and unmerged cells use normal widths, a covered cell its owner's; an owner
            /// takes its own left and top widths and the right and bottom widths of the
            /// bottom-right cell. InternalBorderWidths is used on that cell because its own
            /// override would forward back to this owner.
            /// </summary>
            protected override Rectangle BorderWidths(DataGridViewAdvancedBorderStyle advancedBorderStyle)
            {
                if (RowIndex < 0)
                {
                    return base.BorderWidths(advancedBorderStyle);
                }

                if (m_OwnerCell == null && m_ColumnSpan == 1 && m_RowSpan == 1)
                {
                    return base.BorderWidths(advancedBorderStyle);
                }

                if (m_OwnerCell != null)
                {
                    return m_OwnerCell.BorderWidths(advancedBorderStyle);
                }

                Rectangle dataGridViewBorderWidths = base.BorderWidths(advancedBorderStyle);
                DataGridViewImageCell_Spanable lastCell = DataGridView[ColumnIndex + ColumnSpan - 1, RowIndex + RowSpan - 1] as DataGridViewImageCell_Spanable;
                Rectangle lastCellBorderWidths = (lastCell != null ? lastCell.InternalBorderWidths(advancedBorderStyle) : dataGridViewBorderWidths);
                return new Rectangle(dataGridViewBorderWidths.X, dataGridViewBorderWidths.Y, lastCellBorderWidths.Width, lastCellBorderWidths.Height);
            }
            #endregion

            #region Private
            /// <summary>
            /// True as soon as any cell of the area is selected; a cell outside a grid reports
            /// nothing selected.
            /// </summary>
            private bool CellsRegionContainsSelectedCell (int columnIndex, int rowIndex, int columnSpan, int rowSpan)
            {
                if (DataGridView == null)
                {
                    return false;
                }

                for (int columnIndex2 = 0; columnIndex2 < columnSpan; columnIndex2++)
                {
                    for (int rowIndex2 = 0; rowIndex2 < rowSpan; rowIndex2++)
                    {
                        if (DataGridView[columnIndex + columnIndex2, rowIndex + rowIndex2].Selected)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            private Rectangle InternalBorderWidths(DataGridViewAdvancedBorderStyle advancedBorderStyle)
            {
                return base.BorderWidths(advancedBorderStyle);
            }

            /// <summary>
            /// Same visible-part calculation as the text cell's version: X and Width skip columns
            /// scrolled out of view, partly scrolled columns lose their hidden width, rows above
            /// the first displayed scrolling row are dropped, and a bordered grid limits the result
            /// to its client area minus one pixel.
            /// </summary>
            private static Rectangle GetSpannedCellClipBounds(DataGridViewImageCell_Spanable ownerCell, Rectangle cellBounds)
            {
                DataGridView dataGridView = ownerCell.DataGridView;
                Rectangle clipBounds = cellBounds;
                for (int columnIndex = 0; columnIndex < ownerCell.m_ColumnSpan; columnIndex++)
                {
                    DataGridViewColumn column = dataGridView.Columns[ownerCell.ColumnIndex + columnIndex];
                    if (column.Visible)
                    {
                        if (column.Frozen || ownerCell.ColumnIndex + columnIndex > dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            break;
                        }
                        if (ownerCell.ColumnIndex + columnIndex == dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            clipBounds.X += dataGridView.FirstDisplayedScrollingColumnHiddenWidth;
                            break;
                        }
                        clipBounds.X += column.Width;
                    }
                }
                clipBounds.Width = 0;
                for (int columnIndex = 0; columnIndex < ownerCell.m_ColumnSpan; columnIndex++)
                {
                    DataGridViewColumn column = dataGridView.Columns[ownerCell.ColumnIndex + columnIndex];
                    if (column.Visible)
                    {
                        if (column.Frozen || ownerCell.ColumnIndex + columnIndex > dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            clipBounds.Width += column.Width;
                        }
                        if (ownerCell.ColumnIndex + columnIndex == dataGridView.FirstDisplayedScrollingColumnIndex)
                        {
                            clipBounds.Width += column.Width - dataGridView.FirstDisplayedScrollingColumnHiddenWidth;
                        }
                    }
                }
                for (int rowIndex = 0; rowIndex < ownerCell.m_RowSpan; rowIndex++)
                {
                    DataGridViewRow row = dataGridView.Rows[ownerCell.RowIndex + rowIndex];
                    if (row.Visible)
                    {
                        if (row.Frozen || ownerCell.RowIndex + rowIndex >= dataGridView.FirstDisplayedScrollingRowIndex)
                        {
                            break;
                        }
                        clipBounds.Y += row.Height;
                    }
                }
                clipBounds.Height = 0;
                for (int rowIndex = 0; rowIndex < ownerCell.m_RowSpan; rowIndex++)
                {
                    DataGridViewRow row = dataGridView.Rows[ownerCell.RowIndex + rowIndex];
                    if (row.Visible)
                    {
                        if (row.Frozen || ownerCell.RowIndex + rowIndex >= dataGridView.FirstDisplayedScrollingRowIndex)
                        {
                            clipBounds.Height += dataGridView.Rows[ownerCell.RowIndex + rowIndex].Height;
                        }
                    }
                }
                if (dataGridView.BorderStyle != BorderStyle.None)
                {
                    Rectangle dgvInternalRectangle = dataGridView.ClientRectangle;
                    dgvInternalRectangle.Width -= 1;
                    dgvInternalRectangle.Height -= 1;
                    clipBounds.Intersect(dgvInternalRectangle);
                }
                return clipBounds;
            }

            /// <summary>
            /// Same conversion as the text cell's version: moves the origin back from the painted
            /// cell to the first visible column and row of the owner's span, then sizes the
            /// rectangle to the sum of the visible columns and rows, e.g. a span of visible columns
            /// 40 and 50 wide gives Width 90.
            /// </summary>
            private static Rectangle GetSpannedCellBoundsFromChildCellBounds(DataGridViewImageCell_Spanable childCell, Rectangle childCellBounds)
            {
                DataGridView dataGridView = childCell.DataGridView;
                DataGridViewImageCell_Spanable ownerCell = (childCell.OwnerCell == null ? childCell : childCell.OwnerCell);
                Rectangle cellBounds = childCellBounds;
                // Find the top left cell that is being displayed - it will be used to
                // position the cell properly
                int firstVisibleColumn = -1;
                for (int i = 0; i < ownerCell.ColumnSpan; i++)
                {
                    if (dataGridView.Columns[ownerCell.ColumnIndex + i].Visible)
                    {
                        firstVisibleColumn = ownerCell.ColumnIndex + i;
                        break;
                    }
                }
                if (dataGridView.Columns[firstVisibleColumn].Frozen)
                {
                    // Simply use its Left property
                    Rectangle cellDisplayRectangle = dataGridView.GetColumnDisplayRectangle(firstVisibleColumn, false);
                    cellBounds.X = cellDisplayRectangle.X;
                }
                else
                {
                    // Need to use the cell bounds and work out how much of that
                    // template cell is visible and then use that value to determine
                    // the Left coordinate
                    for (int i = 0; i < childCell.ColumnIndex - firstVisibleColumn; i++)
                    {
                        DataGridViewColumn firstVisibleRowColumn = dataGridView.Columns[firstVisibleColumn + i];
                        if (firstVisibleRowColumn.Visible)
                        {
                            cellBounds.X -= firstVisibleRowColumn.Width;
                        }
                    }
                }
                int firstVisibleRow = -1;
                for (int i = 0; i < ownerCell.RowSpan; i++)
                {
                    if (dataGridView.Rows[ownerCell.RowIndex + i].Visible)
                    {
                        firstVisibleRow = ownerCell.RowIndex + i;
                        break;
                    }
                }
                if (dataGridView.Rows[firstVisibleRow].Frozen)
                {
                    cellBounds.Y = dataGridView.GetRowDisplayRectangle(firstVisibleRow, false).Y;
                }
                else
                {
                    for (int i = 0; i < childCell.RowIndex - firstVisibleRow; i++)
                    {
                        DataGridViewRow firstVisibleRowRow = dataGridView.Rows[firstVisibleRow + i];
                        if (firstVisibleRowRow.Visible)
                        {
                            cellBounds.Y -= firstVisibleRowRow.Height;
                        }
                    }
                }
                // Just use the width of the visible columns
                cellBounds.Width = 0;
                for (int i = 0; i < ownerCell.ColumnSpan; i++)
                {
                    DataGridViewColumn column = dataGridView.Columns[ownerCell.ColumnIndex + i];
                    if (column.Visible)
                    {
                        cellBounds.Width += column.Width;
                    }
                }
                cellBounds.Height = 0;
                for (int i = 0; i < ownerCell.RowSpan; i++)
                {
                    DataGridViewRow row = dataGridView.Rows[ownerCell.RowIndex + i];
                    if (row.Visible)
                    {
                        cellBounds.Height += row.Height;
                    }
                }
                return cellBounds;
            }
            #endregion
        }
        /// <summary>
        /// Combines spanable image cells with a HeaderImage-capable header; the header cell type is
        /// the same one the base constructor already sets.
        /// </summary>
        public class DataGridViewImageColumn_Spanable : DataGridViewImageColumn_WithHeaderImage
        {
            public DataGridViewImageColumn_Spanable()
            {
                CellTemplate = new DataGridViewImageCell_Spanable();
                DefaultHeaderCellType = typeof(DataGridViewColumnHeaderCell_WithImage);
            }
        }
        #endregion

        #region DataGridViewButtonCell_WithImage DataGridViewButtonColumn_WithImage

        public class DataGridViewButtonCell_WithImage : DataGridViewButtonCell
        {
            /// <summary>
            /// Per-cell image, drawn unless the column has its own Image and UseColumnImageForCells
            /// is true; null falls back to the normal text button.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Always)]
            [Browsable(true)]
            public Image Image { get; set; }

            /// <summary>
            /// base.Clone has no knowledge of Image, so the reference is copied here and shared
            /// between clone and original.
            /// </summary>
            public override object Clone()
            {
                object c = base.Clone();

                DataGridViewButtonCell_WithImage clone = c as DataGridViewButtonCell_WithImage;
                if (clone != null)
                {
                    clone.Image = Image;
                }

                return c;
            }            

            /// <summary>
            /// Picks the column's image when the column has one and UseColumnImageForCells is set,
            /// otherwise the cell's own. Without an image the button paints normally with its text.
            /// With one, the base draws the button with an empty caption and the image is drawn on
            /// top, centred at its own size where it is smaller than the cell and scaled to the
            /// cell otherwise; a 16 by 16 image in an 80 by 24 cell lands 32 pixels in and 4 pixels
            /// down.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates elementState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                Image CurrentImage = Image;
                DataGridViewButtonColumn_WithImage OwningColumn = this.OwningColumn as DataGridViewButtonColumn_WithImage;
                if (OwningColumn != null && OwningColumn.Image != null && OwningColumn.UseColumnImageForCells)
                {
                    CurrentImage = OwningColumn.Image;
                }
                if (CurrentImage == null)
                {
                    base.Paint(graphics,
                        clipBounds,
                        cellBounds,
                        rowIndex,
                        elementState,
                        value,
                        formattedValue,
                        errorText,
                        cellStyle,
                        advancedBorderStyle,
                        paintParts);
                }
                else
                {
                    base.Paint(graphics,
                        clipBounds,
                        cellBounds,
                        rowIndex,
                        elementState,
                        value,
                        "",
                        errorText,
                        cellStyle,
                        advancedBorderStyle,
                        paintParts);


                    // The image is drawn only when the grid asks for a content part, so
                    // background-only or border-only paints do not draw it.
                    if ((paintParts & DataGridViewPaintParts.ContentBackground) != 0 ||
                        (paintParts & DataGridViewPaintParts.ContentForeground) != 0)
                    {
                        Rectangle Rect = cellBounds;
                        if (CurrentImage.Width < Rect.Width)
                        {
                            Rect.X += (cellBounds.Width - CurrentImage.Width) / 2;
                            Rect.Width = CurrentImage.Width;
                        }
                        if (CurrentImage.Height < Rect.Height)
                        {
                            Rect.Y += (cellBounds.Height - CurrentImage.Height) / 2;
                            Rect.Height = CurrentImage.Height;
                        }
                        graphics.DrawImage(CurrentImage, Rect);
                    }
                }

            }
        }

        /// <summary>
        /// Installs the image button cell as template; Image and UseColumnImageForCells let one
        /// image serve the whole column.
        /// </summary>
        public class DataGridViewButtonColumn_WithImage : DataGridViewButtonColumn
        {
            public DataGridViewButtonColumn_WithImage()
            {
                CellTemplate = new DataGridViewButtonCell_WithImage();
            }

            [EditorBrowsable(EditorBrowsableState.Always)]
            [Browsable(true)]
            public Image Image { get; set; }

            /// <summary>
            /// When true and Image is set, every cell of the column shows the column's image
            /// instead of its own.
            /// </summary>
            [EditorBrowsable(EditorBrowsableState.Always)]
            [Browsable(true)]
            [DefaultValue(false)]
            public bool UseColumnImageForCells { get; set; }


            /// <summary>
            /// Both added properties are copied because base.Clone does not know them; the image
            /// object is shared with the clone.
            /// </summary>
            public override object Clone ()
            {
                object c = base.Clone();

                DataGridViewButtonColumn_WithImage clone = c as DataGridViewButtonColumn_WithImage;
                if (clone != null)
                {
                    clone.Image = Image;
                    clone.UseColumnImageForCells = UseColumnImageForCells;
                }

                return c;
            }            
        }

        #endregion

        #region DataGridViewTextBoxCell_Tree DataGridViewTextBoxColumn_Tree
        /// <summary>
        /// Text cell that shows a tree row: indent by level, plus or minus glyph, optional
        /// checkbox, optional image and text. Parent cells keep a list of child cells in the same
        /// column; collapsing hides the child rows and expanding shows them again. Part positions
        /// are cached as offsets and reused by both painting and mouse hit-testing.
        /// </summary>
        public class DataGridViewTextBoxCell_Tree : DataGridViewTextBoxCell
        {
            #region Enum
            /// <summary>
            /// Minus marks an expanded node that has children, Plus a collapsed one, and None a
            /// leaf that shows no glyph and ignores Toggle, Collapse and Expand.
            /// </summary>
            public enum TreeNodeTypes
            {
                Plus, Minus, None
            }

            /// <summary>
            /// Result of GetCellContentPart: Out means the point lies outside the cell, None means
            /// inside the cell but on no part, including the indent.
            /// </summary>
            public enum CellContentPart
            {
                Out = 0,
                In = 1,
                PlusMinus = 3,
                CheckBox = 5,
                Text = 9,
                None = 17,
                Image = 33
            }
            #endregion

            #region Fields
            private bool m_ShowCheckBox = true;
            private TreeNodeTypes m_TreeNodeType = TreeNodeTypes.None;
            /// <summary>
            /// Cells added through AddChild, normally in the same column of other rows; Collapse,
            /// Expand and CheckChildren walk this list recursively.
            /// </summary>
            private List<DataGridViewTextBoxCell_Tree> Children = new List<DataGridViewTextBoxCell_Tree>();
            
            private bool m_ShowImage = true;

            //The member fields will be computed by the function CalculatePartsRectangles
            private Rectangle m_RectIndent = new Rectangle(0, 0, 0, 0);
            /// <summary>
            /// Offsets relative to the cell's left edge, computed by CalculatePartsRectangles;
            /// Paint and GetCellContentPart add the cell's on-screen position. Paint computes them
            /// when m_RectIndent is still empty.
            /// </summary>
            private Rectangle m_RectPlusMinus = new Rectangle(0, 0, 0, 0);
            private Rectangle m_RectCheckBox = new Rectangle(0, 0, 0, 0);
            private Rectangle m_RectImage = new Rectangle(0, 0, 0, 0);
            private Rectangle m_RectText = new Rectangle(0, 0, 0, 0);
            #endregion

            #region Statics
            /// <summary>
            /// Indent per tree level and, for m_SmallIndent, the gap after each part; both are
            /// shared by every tree cell, and a change shows in a cell only after its layout is
            /// recalculated.
            /// </summary>
            public static int m_BigIndent = 15;

            public static int m_SmallIndent = 3;

            /// <summary>
            /// With BigIndent 15, SmallIndent 3 and Level 2, the indent area is 15 × 2 + 3 = 33
            /// pixels wide.
            /// </summary>
            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public static int BigIndent { 
                get
                {
                    return m_BigIndent;
            }
                set
                {
                    m_BigIndent = value;
                }
            }

            [Browsable(false)]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public static int SmallIndent { 
                get
                {
                    return m_SmallIndent;
                }
                set
                {
                    m_SmallIndent = value;
                }
            }
            #endregion

            #region Prop
            [Category("Behavior")]
            [DefaultValue(true)]
            [Browsable(true)]
            [EditorBrowsable (EditorBrowsableState.Always)]
            public bool ShowCheckBox
            {
                // Changing the value recalculates the layout, so the image and text move to make
                // room for or close the checkbox gap, and the cell is repainted.
                get
                {
                    return m_ShowCheckBox;
                }
                set
                {
                    m_ShowCheckBox = value;
                    CalculatePartsRectangles(true);
                }
            }

            /// <summary>
            /// Выбран ли данный элемент или нет (флаг цвета).
            /// </summary>
            [Browsable(true)]
            [EditorBrowsable(EditorBrowsableState.Always)]
            [DefaultValue(false)]
            [Category("Behavior")]
            public bool Checked
            {
                // A repaint is requested only while the checkbox is shown, because otherwise the
                // checked state is not drawn.
                get
                {
                    return m_Checked;
                }
                set
                {
                    m_Checked = value;
                    if (ShowCheckBox && DataGridView != null)
                        DataGridView.InvalidateCell(this);
                }
            }
            private bool m_Checked;


            [EditorBrowsable(EditorBrowsableState.Never)]
            [Browsable(false)]
            public int Level
            {
                // Set only by UpdateNodeLevel; each change recalculates the indent and repaints
                // the cell.
                get
                {
                    return m_Level;
                }
                private set
                {
                    m_Level = value;
                    CalculatePartsRectangles(true);
                }
            }
            private int m_Level;


            [EditorBrowsable(EditorBrowsableState.Never)]
            [Browsable(false)]
            public TreeNodeTypes TreeNodeType
            {
                // The private setter does not repaint; Collapse and Expand end with a layout
                // resume instead.
                get
                {
                    return m_TreeNodeType;
                }
                private set
                {
                    m_TreeNodeType = value;
                }
            }


            /// <summary>
            /// устанавливает цвет для текста
            /// </summary>
            [Browsable(true)]
            [EditorBrowsable(EditorBrowsableState.Always)]
            [DefaultValue(false)]
            [Category("Behavior")]
            public bool Link
            {
                // When true, Paint draws the text underlined in blue and OnMouseMove shows a hand
                // cursor over the text or image.
                get
                {
                    
                    return m_Link;
                }
                set
                {
                    m_Link = value;
                    if (DataGridView != null)
                        DataGridView.InvalidateCell(this);
                }
            }
            private bool m_Link;


            /// <remarks>
            /// Рисование картинки осуществляется только в случае m_ShowImage = true.
            /// (Установить в конструкторе)
            /// Когда ячейка создается, рисунок не устанавливается. Это приводит  к тому,
            /// что в ячейке нет нооби картинки и ячейка не перерисовывается. Чтобы ее
            /// перерисовать нет необходимсоти вызывать функцию перерисовки. Достаточно
            /// установить свойство Image или поменять Showimage. Что вызывает перерисовку
            /// ячейки. После перерисовка Mustshow new Image тоже нет смысла вызывать перерисовки
            /// </remarks>
            [DefaultValue(true)]
            [Browsable(true)]
            [EditorBrowsable(EditorBrowsableState.Always)]
            [Category("Behavior")]
            public bool ShowImage
            {
                // Changing the value recalculates the layout, moving the text left or right by the
                // image width plus the small gap, and repaints the cell.
                get
                {
                    return m_ShowImage;
                }
                set
                {
                    m_ShowImage = value;
                    CalculatePartsRectangles(true);
                }
            }


            /// <summary>
            /// Устанавливает или получает Image для отображения.
            /// </summary>
            /// <remarks>
            /// Если ShowImage = false, то изображение в ячейке отображаться не будет.
            /// Ячейка типа ToolTip не отображается.
            /// не обязательно вызывать Invalidate.
            /// </remarks>
            [EditorBrowsable(EditorBrowsableState.Always)]
            [Browsable(true)]
            [Category("Behavior")]
            public Image Image
            {
                // A new image recalculates the layout only while ShowImage is true; with ShowImage
                // false it is stored and used once ShowImage is turned on.
                get
                {
                    return m_Image;
                }
                set
                {
                    m_Image = value;
                    if (ShowImage)
                        CalculatePartsRectangles (true);
                }
            }
            private Image m_Image;
            #endregion

            #region Overriden Features

            /// <summary>
            /// Copies the tree settings that base.Clone does not know. The clone gets its own
            /// Children list filled with the same child cells, so original and clone both point to
            /// those children.
            /// </summary>
            public override object Clone()
            {
                object c = base.Clone();

                //поля копируются только в той ячейке, в которой они задаются
                //т.к. только там возможны их изменение
                DataGridViewTextBoxCell_Tree clone = c as DataGridViewTextBoxCell_Tree;
                if (clone != null)
                {
                    clone.m_ShowCheckBox = m_ShowCheckBox;
                    clone.m_Checked = m_Checked;
                    clone.m_Level = m_Level;
                    clone.m_TreeNodeType = m_TreeNodeType;
                    clone.Children.AddRange(Children);
                    clone.m_ShowImage = m_ShowImage;
                    clone.m_Image = m_Image;    
                }
                return c;
            }
            #endregion

            #region New Features

            /// <summary>
            /// Makes the tree cell in the same column of Child a child of this cell. A leaf becomes
            /// an expanded node (None turns into Minus; Plus stays Plus), the child and all its
            /// descendants get levels one below this cell, and the child is recorded only once even
            /// if added again. This cell must be in a grid, and the child row's cell in this column
            /// must be a tree cell or an exception is thrown.
            /// </summary>
            public void AddChild(DataGridViewRow Child)
            {
                DataGridViewTextBoxCell_Tree Cell = Child.Cells[ColumnIndex] as DataGridViewTextBoxCell_Tree;
                if (Cell == null)
                {
                    throw new Exception("Child.Cells[this.ColumnIndex] is not DataGridViewTextBoxCell_Tree type");
                }
                DataGridView.SuspendLayout();

                //Установка свойства ячейки - Minus
                if (m_TreeNodeType == TreeNodeTypes.None)
                    m_TreeNodeType = TreeNodeTypes.Minus;

                // Example: with this node at level 1, the child becomes level 2 and its own
                // children level 3, each getting a wider indent.
                UpdateNodeLevel(Cell, Level + 1);

                if (!Children.Contains(Cell))
                    Children.Add (Cell);

                //Активируем
                DataGridView.ResumeLayout(true);
            }

            /// <summary>
            /// Sets the level and then recurses, so each child is placed one level below its
            /// parent; every Level assignment recalculates that cell's layout and repaints it. A
            /// null cell or negative level throws.
            /// </summary>
            private static void UpdateNodeLevel(DataGridViewTextBoxCell_Tree Cell, int Level)
            {
                if (Cell == null || Level < 0)
                {
                    throw new ArgumentException("Cell == null || ParentLevel < 0");
                }

                Cell.Level = Level;
                foreach (DataGridViewTextBoxCell_Tree ChildCell in Cell.Children)
                {
                    UpdateNodeLevel(ChildCell, Cell.Level + 1);
                }
            }

            /// <summary>
            /// Hides the rows of all descendants, not only direct children, then marks this node
            /// Plus. Descendants keep their own Plus or Minus marks, which Expand(false) later uses
            /// to restore the previous shape; a leaf returns at once.
            /// </summary>
            public void Collapse()
            {
                if (TreeNodeType == TreeNodeTypes.None)
                    return;

                DataGridView.SuspendLayout();
                Collapse(this);
                TreeNodeType = TreeNodeTypes.Plus;
                DataGridView.ResumeLayout(true);
            }

            /// <summary>
            /// Depth first: each child row is hidden before its own children are visited.
            /// </summary>
            private static void Collapse(DataGridViewTextBoxCell_Tree Cell)
            {
                foreach (DataGridViewTextBoxCell_Tree ChildCell in Cell.Children)
                {
                    ChildCell.OwningRow.Visible = false;
                    Collapse(ChildCell);
                }
            }

            /// <param name="ExpandChildren">Если true, то раскрывает все дочерние узлы неоходимо на зацикливание</param>
            public void Expand(bool ExpandChildren)
            {
                // Shows the direct children, then recurses only into children marked Minus unless
                // ExpandChildren is true, in which case every descendant is shown. After
                // Expand(false), subtrees that were collapsed before stay hidden. Only this node
                // is set to Minus; descendants keep their marks even when ExpandChildren shows
                // their rows.
                if (TreeNodeType == TreeNodeTypes.None)
                    return;

                DataGridView.SuspendLayout();
                Expand(this, ExpandChildren);
                TreeNodeType = TreeNodeTypes.Minus;
                DataGridView.ResumeLayout(true);
            }

            private static void Expand(DataGridViewTextBoxCell_Tree Cell, bool ExpandChildren)
            {
                foreach (DataGridViewTextBoxCell_Tree ChildCell in Cell.Children)
                {
                    ChildCell.OwningRow.Visible = true;
                    if (ChildCell.TreeNodeType == TreeNodeTypes.Minus || ExpandChildren)
                        Expand(ChildCell, ExpandChildren);
                }
            }

            /// <summary>
            /// Switches between collapsed and expanded; a leaf (None) is left alone. Toggling
            /// always uses Expand(false), so previously collapsed subtrees stay collapsed.
            /// </summary>
            public void Toggle()
            {
                if (m_TreeNodeType == TreeNodeTypes.Minus)
                {
                    Collapse();
                }
                else if (m_TreeNodeType == TreeNodeTypes.Plus)
                {
                    Expand(false);
                }
            }
            #endregion

            #region Event Routines
            /// <summary>
            /// Draws background and border, then from left to right the plus or minus glyph,
            /// checkbox, image and text at the cached offsets, each centred vertically in the cell.
            /// The goto statements let Minus and Plus draw their glyph and then continue into the
            /// None branch that draws the rest.
            /// </summary>
            protected override void Paint(
                Graphics graphics,
                Rectangle clipBounds,
                Rectangle cellBounds,
                int rowIndex,
                DataGridViewElementStates elementState,
                object value,
                object formattedValue,
                string errorText,
                DataGridViewCellStyle cellStyle,
                DataGridViewAdvancedBorderStyle advancedBorderStyle,
                DataGridViewPaintParts paintParts)
            {
                //fill background
                if ((paintParts & DataGridViewPaintParts.Background) == DataGridViewPaintParts.Background)
                {
                    SolidBrush cellBackground = new SolidBrush(((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionBackColor : cellStyle.BackColor);
                    graphics.FillRectangle(cellBackground, cellBounds);
                    cellBackground.Dispose();
                }
                if ((paintParts & DataGridViewPaintParts.Border) == DataGridViewPaintParts.Border)
                {
                    PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);
                }

                // The layout is computed lazily without invalidating, since the cell is already
                // being painted and an invalidate here would queue another paint.
                if (m_RectIndent.IsEmpty)
                    CalculatePartsRectangles(false);

                switch (TreeNodeType)
                {
                    //draw minus
                    case TreeNodeTypes.Minus:                    
                        graphics.DrawImage(Properties.Resources.minus,
                            new Rectangle(
                                cellBounds.X + m_RectPlusMinus.X,
                                cellBounds.Y + (cellBounds.Height - Properties.Resources.minus.Height) / 2,
                                m_RectPlusMinus.Width,
                                Properties.Resources.minus.Height));

                    goto case TreeNodeTypes.None;

                    //draw plus
                    case TreeNodeTypes.Plus:
                        graphics.DrawImage(Properties.Resources.plus,
                            new Rectangle(
                                cellBounds.X + m_RectPlusMinus.X,
                                cellBounds.Y + (cellBounds.Height - Properties.Resources.minus.Height) / 2,
                                m_RectPlusMinus.Width,
                                Properties.Resources.minus.Height));

                    goto case TreeNodeTypes.None;

                    // Any value outside the three TreeNodeTypes members throws instead of drawing.
                    default:
                        throw new NotSupportedException();

                    case TreeNodeTypes.None:
                        //draw CheckBox
                        if (ShowCheckBox)
                        {
                            // The checkbox glyph is centred vertically using the size the renderer
                            // reports for the current visual style.
                            CheckBoxRenderer.DrawCheckBox(
                                graphics,
                                new Point (
                                    cellBounds.X + m_RectCheckBox.X,
                                    cellBounds.Y + (cellBounds.Height - CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal).Height) / 2 
                                ),
                                Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
                        }

                        //Draw Image
                        if (ShowImage && Image != null)
                        {
                            graphics.DrawImage(Image,
                                new Rectangle(
                                    cellBounds.X + m_RectImage.X, 
                                    cellBounds.Y + (cellBounds.Height - m_RectImage.Height) / 2, 
                                    m_RectImage.Width, 
                                    m_RectImage.Height));
                        }

                        //drawText
                        Font ValueFont = new Font(Style.Font ?? DataGridView.Font, (Link ? FontStyle.Underline : (Style.Font ?? DataGridView.Font).Style));
                        // Link text is always blue, even in a selected row; other text uses the
                        // selection or normal fore color. The font is the cell's own Style.Font
                        // or, when that is unset, the grid's font, underlined for links.
                        Color ValueColor = Link ? Color.Blue : ((elementState & DataGridViewElementStates.Selected) == DataGridViewElementStates.Selected) ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
                        
                        // The text area starts at the cached text offset and gets zero width when
                        // the cell is narrower than that offset; WordEllipsis trims overflowing
                        // text at a word boundary.
                        TextRenderer.DrawText(
                            graphics,
                            formattedValue.ToString(),
                            ValueFont,
                            new Rectangle(cellBounds.X + m_RectText.X,
                                cellBounds.Y,
                                cellBounds.Width > m_RectText.X ? cellBounds.Width - m_RectText.X : 0,
                                cellBounds.Height),
                            ValueColor,
                            GetTextFormatFlagsFromDataGridViewCellStyle(cellStyle) | TextFormatFlags.WordEllipsis);
                        ValueFont.Dispose();
                        break;
                }
            }

            /// <summary>
            /// Finds the clicked part from the current screen cursor position, not from the event
            /// arguments. Clicking the glyph toggles the node and clicking the checkbox flips
            /// Checked; children keep their state, since CheckChildren is not called here.
            /// </summary>
            protected override void OnContentClick(DataGridViewCellEventArgs e)
            {
                switch (GetCellContentPart(Cursor.Position))
                {
                    case CellContentPart.PlusMinus:
                        Toggle();
                        break;
                    case CellContentPart.CheckBox:
                        Checked = !Checked;
                        break;
                }
            }

            /// <summary>
            /// A double click on a part is handled exactly like a single click.
            /// </summary>
            protected override void OnContentDoubleClick(DataGridViewCellEventArgs e)
            {
                OnContentClick(e);
            }

            /// <summary>
            /// Reports the whole displayed cell as content, with origin 0,0, so a click anywhere in
            /// the cell counts as a content click and OnContentClick decides which part was hit.
            /// </summary>
            protected override Rectangle GetContentBounds(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex)
            {
                Rectangle r = DataGridView.GetCellDisplayRectangle (ColumnIndex, RowIndex, true);
                return new Rectangle(0, 0, r.Width, r.Height);
            }

            /// <summary>
            /// Lays out the parts left to right as offsets from the cell's left edge: indent
            /// BigIndent × Level + SmallIndent, the glyph right after it, then a fixed BigIndent
            /// step, then the checkbox and image each followed by SmallIndent, then the text.
            /// Example with BigIndent 15, SmallIndent 3, Level 1, a 13-pixel checkbox and a
            /// 16-pixel image: glyph at 18, checkbox at 33, image at 49, text at 68. Outside a grid
            /// nothing is computed.
            /// </summary>
            private void CalculatePartsRectangles(bool Invalidate)
            {
                if (DataGridView == null)
                    return;

                m_RectIndent.X = 0;
                m_RectIndent.Width = BigIndent * Level + SmallIndent;

                m_RectPlusMinus.X = m_RectIndent.Width;
                m_RectPlusMinus.Width = Properties.Resources.minus.Width;

                // The step after the glyph is BigIndent, not the glyph's width, so a glyph wider
                // than BigIndent would reach into the checkbox.
                int CurrentX = m_RectPlusMinus.X + BigIndent;

                if (ShowCheckBox)
                {
                    // The checkbox size depends on the visual style in use, so it is measured with
                    // a Graphics from the grid, which is disposed by the using block.
                    using (Graphics graphics = DataGridView.CreateGraphics())
                    {
                        Size _gSize = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);

                        m_RectCheckBox.X = CurrentX;
                        m_RectCheckBox.Width = _gSize.Width;
                        m_RectCheckBox.Height = _gSize.Height;

                        CurrentX += m_RectCheckBox.Width + SmallIndent;
                    }
                }
                else
                {
                    // Hidden parts get zero width and offset so hit-testing cannot match them and
                    // the following parts move left.
                    m_RectCheckBox.X = 0;
                    m_RectCheckBox.Width = 0;
                }

                if (ShowImage && Image != null)
                {
                    m_RectImage.X = CurrentX;
                    m_RectImage.Width = Image.Width;
                    m_RectImage.Height = Image.Height;

                    CurrentX += m_RectImage.Width + SmallIndent;
                }
                else
                {
                    m_RectImage.X = 0;
                    m_RectImage.Width = 0;
                }

                m_RectText.X = CurrentX;

                // Property setters pass true so the change shows at once; Paint passes false.
                if (Invalidate)
                    DataGridView.InvalidateCell(this);
            }

            #endregion

            #region Spoecific Features
            /// <summary>
            /// Функция производит вычисления для позиции курсора в клеточной системе координат таблицы
            /// </summary>
            public CellContentPart GetCellContentPart(Point Point)
            {
                // Converts the screen point to grid client coordinates and tests the parts in
                // display order: outside the cell gives Out, the indent gives None, then the glyph
                // (non-leaf only), the checkbox, the image, and finally the measured text. A point
                // in a gap or past the end of the text gives None.
                Point ClientPoint = DataGridView.PointToClient(Point);
                Rectangle RectDispaly = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

                if (RectDispaly.Contains(ClientPoint))
                {
                    //Check IsIndet
                    Rectangle Rect = new Rectangle(RectDispaly.X + m_RectIndent.X, RectDispaly.Y, m_RectIndent.Width, RectDispaly.Height);
                    if (Rect.Contains(ClientPoint))
                        return CellContentPart.None;

                    //Check PlusMinusRect
                    if (TreeNodeType != TreeNodeTypes.None)
                    {
                        // The glyph hit box uses the same vertical centring as Paint, so only the
                        // drawn glyph height counts, not the whole row height.
                        Rect = new Rectangle(RectDispaly.X + m_RectPlusMinus.X, RectDispaly.Y + (RectDispaly.Height - Properties.Resources.minus.Height) / 2, m_RectPlusMinus.Width, Properties.Resources.minus.Height);
                        if (Rect.Contains(ClientPoint))
                            return CellContentPart.PlusMinus;
                    }

                    using (Graphics graphics = DataGridView.CreateGraphics())
                    {
                        //Check CheckBox
                        if (ShowCheckBox)
                        {
                            // Uses the checkbox size cached by CalculatePartsRectangles, so the
                            // hit box matches the drawn glyph.
                            Size Size = m_RectCheckBox.Size;
                            Rect = new Rectangle(RectDispaly.X + m_RectCheckBox.X, RectDispaly.Y + (RectDispaly.Height - Size.Height) / 2, Size.Width, Size.Height);
                            if (Rect.Contains(ClientPoint))
                            {
                                graphics.Dispose();
                                return CellContentPart.CheckBox;
                            }
                        }

                        //Check Icon
                        if (ShowImage && Image != null)
                        {
                            Rect = new Rectangle(RectDispaly.X + m_RectImage.X, RectDispaly.Y + (RectDispaly.Height - Image.Height) / 2, m_RectImage.Width, Image.Height);
                            if (Rect.Contains(ClientPoint))
                            {
                                graphics.Dispose();
                                return CellContentPart.Image;
                            }
                        }

                        //Т.к. ShowText пока не предусмотрена нет смысла проверять Display.Text
                        //Check Text

                        if (RectDispaly.Width > m_RectCheckBox.Width)
                        {
                            Font ValueFont = new Font(this.Style.Font ?? DataGridView.Font, (Link ? FontStyle.Underline : (Style.Font ?? DataGridView.Font).Style));
                            // The text hit area is narrowed to the measured width of the string,
                            // so clicking blank space to the right of short text does not count as
                            // Text.
                            Rect = new Rectangle(RectDispaly.X + m_RectText.X, RectDispaly.Y, RectDispaly.Width - m_RectCheckBox.Width, RectDispaly.Height);
                            Rect.Width = TextRenderer.MeasureText(graphics, Convert.ToString(Value), ValueFont, new Size(Rect.Width, Rect.Height), GetTextFormatFlagsFromDataGridViewCellStyle(Style) | TextFormatFlags.WordEllipsis).Width;
                            ValueFont.Dispose();
                            if (Rect.Contains(ClientPoint))
                            {
                                graphics.Dispose();
                                return CellContentPart.Text;
                            }
                        }

                        graphics.Dispose();
                        return CellContentPart.None;
                    }
                }
                return CellContentPart.Out;
            }

            /// <summary>
            /// Shows a hand cursor while a link cell's text or image is under the mouse and
            /// otherwise restores the grid's cursor, setting it again on every mouse move.
            /// </summary>
            protected override void OnMouseMove (DataGridViewCellMouseEventArgs e)
            {
                if (Link)
                {
                    if (GetCellContentPart(Cursor.Position) == CellContentPart.Text ||
                        GetCellContentPart(Cursor.Position) == CellContentPart.Image)
                    {
                        Cursor.Current = Cursors.Hand;
                        return;
                    }
                }

                Cursor.Current = DataGridView.Cursor;
            }

            //Устанавливает  Checked всем Подузлам Текущего
            public void CheckChildren ()
            {
                // Copies this node's current Checked value to every descendant, depth first.
                CheckChildren (this, Checked);
            }

            /// <summary>
            /// A null cell throws; each child is set, repainted and then its own children are
            /// processed.
            /// </summary>
            private static void CheckChildren (DataGridViewTextBoxCell_Tree Cell, bool Checked)
            {
                if (Cell == null)
                    throw new ArgumentNullException ("Cell == null");

                foreach (DataGridViewTextBoxCell_Tree ChildCell in Cell.Children)
                {
                    ChildCell.Checked = Checked;
                    // The Checked setter repaints only when the checkbox is shown, so the cell is
                    // repainted here in every case.
                    ChildCell.DataGridView.InvalidateCell(ChildCell);
                    CheckChildren(ChildCell, Checked);
                }
            }

            #endregion
        }

        /// <summary>
        /// DataGridViewColumn используниция DataGridViewTextBoxCell_Tree
        /// </summary>
        public class DataGridViewTextBoxColumn_Tree : DataGridViewTextBoxColumn
        {
            /// <summary>
            /// Installs the tree cell as template, so each new row of this column can take part in
            /// the tree.
            /// </summary>
            public DataGridViewTextBoxColumn_Tree()
            {
                CellTemplate = new DataGridViewTextBoxCell_Tree();
            }
        }
        #endregion
    }
}
