// Stand-in for the grid library that ModelComparisonControl uses (no registry here serves it). Only the members
// that control calls: a Control that lays out a header row and data rows at the set column widths and row
// heights, draws each cell's text with its view's alignment, colour and padding, draws Button views as buttons
// whose click raises the cell's CustomEvents, and shows a ComboBox editor's Control over its cell on a click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using DevAge.Drawing;
using SourceGrid.Cells;

namespace DevAge.Drawing
{
    public enum ContentAlignment
    {
        MiddleLeft,
        MiddleCenter,
        MiddleRight
    }

    public enum HeaderSortStyle
    {
        None
    }

    public struct BorderLine
    {
        public BorderLine(Color color, int width, DashStyle dashStyle, int padding)
        {
            Color = color;
            Width = width;
            DashStyle = dashStyle;
            Padding = padding;
        }

        public Color Color { get; }
        public int Width { get; }
        public DashStyle DashStyle { get; }
        public int Padding { get; }
    }

    public struct RectangleBorder
    {
        public RectangleBorder(BorderLine top, BorderLine bottom, BorderLine left, BorderLine right)
        {
            Top = top;
            Bottom = bottom;
            Left = left;
            Right = right;
        }

        public BorderLine Top { get; }
        public BorderLine Bottom { get; }
        public BorderLine Left { get; }
        public BorderLine Right { get; }
    }
}

namespace SourceGrid
{
    public enum CellOptimizeMode
    {
        ForRows
    }

    public enum GridSelectionMode
    {
        Row
    }

    public class RowInfo
    {
        public int Height { get; set; } = 25;
    }

    public class RowInfoCollection : IEnumerable<RowInfo>
    {
        readonly Grid grid;
        internal readonly List<RowInfo> Items = new List<RowInfo>();

        internal RowInfoCollection(Grid grid)
        {
            this.grid = grid;
        }

        public void Insert(int index)
        {
            Items.Insert(index, new RowInfo());
            grid.InsertRow(index);
        }

        public IEnumerator<RowInfo> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ColumnInfoCollection
    {
        internal readonly List<int> Widths = new List<int>();

        /// <summary>
        /// A column the grid does not have yet is ignored: the control lays out before it sets the count.
        /// </summary>
        public void SetWidth(int column, int width)
        {
            if (column < Widths.Count)
                Widths[column] = width;
        }
    }

    public class Selection
    {
        readonly Grid grid;

        internal Selection(Grid grid)
        {
            this.grid = grid;
        }

        internal int ActiveRow { get; set; } = -1;

        public void ResetSelection(bool invalidate)
        {
            ActiveRow = -1;
            if (invalidate)
                grid.Invalidate();
        }
    }

    public class Grid : Control
    {
        readonly List<Cell[]> cells = new List<Cell[]>();
        System.Windows.Forms.ComboBox activeEditor;

        public Grid()
        {
            Rows = new RowInfoCollection(this);
            Columns = new ColumnInfoCollection();
            Selection = new Selection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
        }

        public BorderStyle BorderStyle { get; set; }
        public bool EnableSort { get; set; }
        /// <summary>
        /// FixedRows and EnableSort are only stored here. In SourceGrid, fixed rows stay in place
        /// while the other rows scroll, and headers sort the grid on click when sorting is enabled.
        /// This stub does neither.
        /// </summary>
        public int FixedRows { get; set; }
        public CellOptimizeMode OptimizeMode { get; set; }
        public GridSelectionMode SelectionMode { get; set; }
        public string ToolTipText { get; set; }
        /// <summary>
        /// These scroll bars are never added to the control or tied to its contents, so rows below
        /// its height cannot be reached. SourceGrid scrolls them into view.
        /// </summary>
        public ScrollBar VScrollBar { get; } = new VScrollBar();
        public ScrollBar HScrollBar { get; } = new HScrollBar();

        public RowInfoCollection Rows { get; private set; }
        public ColumnInfoCollection Columns { get; private set; }
        public Selection Selection { get; private set; }

        public int RowsCount
        {
            get { return Rows.Items.Count; }
            set { Redim(value, ColumnsCount); }
        }

        public int ColumnsCount
        {
            get { return Columns.Widths.Count; }
            set { Redim(RowsCount, value); }
        }

        public Cell this[int row, int column]
        {
            get { return cells[row][column]; }
            set
            {
                cells[row][column] = value;
                HideEditor();
                Invalidate();
            }
        }

        public void Redim(int rows, int columns)
        {
            while (Columns.Widths.Count < columns)
                Columns.Widths.Add(80);
            Columns.Widths.RemoveRange(columns, Columns.Widths.Count - columns);

            while (Rows.Items.Count < rows)
                Rows.Insert(Rows.Items.Count);
            Rows.Items.RemoveRange(rows, Rows.Items.Count - rows);
            cells.RemoveRange(rows, cells.Count - rows);

            for (int i = 0; i < cells.Count; i++)
            {
                Cell[] row = cells[i];
                Array.Resize(ref row, columns);
                cells[i] = row;
            }

            HideEditor();
            Invalidate();
        }

        internal void InsertRow(int index)
        {
            cells.Insert(index, new Cell[ColumnsCount]);
            Invalidate();
        }

        Rectangle GetCellRectangle(int row, int column)
        {
            return new Rectangle(Columns.Widths.Take(column).Sum(), Rows.Items.Take(row).Sum(item => item.Height), Columns.Widths[column], Rows.Items[row].Height);
        }

        (int row, int column) GetCellAt(Point point)
        {
            for (int row = 0; row < RowsCount; row++)
                for (int column = 0; column < ColumnsCount; column++)
                    if (GetCellRectangle(row, column).Contains(point))
                        return (row, column);

            return (-1, -1);
        }

        /// <summary>
        /// The editor is hidden but stays on the grid: its own event may still be running.
        /// </summary>
        void HideEditor()
        {
            if (activeEditor != null)
                activeEditor.Visible = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            for (int row = 0; row < RowsCount; row++)
            {
                for (int column = 0; column < ColumnsCount; column++)
                {
                    Rectangle rectangle = GetCellRectangle(row, column);
                    Cell cell = cells[row][column];
                    if (cell != null && rectangle.IntersectsWith(e.ClipRectangle))
                        cell.View.Draw(e.Graphics, rectangle, Convert.ToString(cell.Value));
                }

                if (row == Selection.ActiveRow)
                    ControlPaint.DrawFocusRectangle(e.Graphics, new Rectangle(0, GetCellRectangle(row, 0).Top, Columns.Widths.Sum(), Rows.Items[row].Height));
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            (int row, int column) = GetCellAt(e.Location);
            if (row < 0 || cells[row][column] == null)
                return;

            Cell cell = cells[row][column];
            Selection.ActiveRow = row;
            Invalidate();

            if (cell.Editor is Cells.Editors.ComboBox editor && editor.EditableMode == Cells.Editors.EditableMode.SingleClick)
                ShowEditor(editor.Control, GetCellRectangle(row, column), cell.Value);

            foreach (Cells.Controllers.CustomEvents controller in cell.Controllers.OfType<Cells.Controllers.CustomEvents>())
                controller.OnClick(EventArgs.Empty);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            (int row, int column) = GetCellAt(e.Location);
            if (row < 0 || cells[row][column] == null)
                return;

            foreach (Cells.Controllers.CustomEvents controller in cells[row][column].Controllers.OfType<Cells.Controllers.CustomEvents>())
                controller.OnDoubleClick(EventArgs.Empty);
        }

        void ShowEditor(System.Windows.Forms.ComboBox editor, Rectangle bounds, object value)
        {
            if (activeEditor != null && activeEditor != editor)
                Controls.Remove(activeEditor);

            activeEditor = editor;
            editor.Bounds = bounds;
            if (editor.Parent != this)
            {
                Controls.Add(editor);
                editor.Leave += (sender, e) => editor.Visible = false;
            }
            editor.Visible = true;
            editor.SelectedIndex = editor.Items.IndexOf(value);
            editor.Focus();
            if (editor.Visible)
                editor.DroppedDown = true;
        }
    }
}

namespace SourceGrid.Cells
{
    public interface IController
    {
    }

    public interface IView : ICloneable
    {
        DevAge.Drawing.ContentAlignment TextAlignment { get; set; }
        Font Font { get; set; }
        Color BackColor { get; set; }
        RectangleBorder Border { get; set; }

        void Draw(Graphics graphics, Rectangle bounds, string text);
    }

    public class Cell
    {
        /// <summary>
        /// The type argument is ignored and Editor stays null. SourceGrid's Cell(value, type)
        /// instead creates a default editor for that type.
        /// </summary>
        public Cell(object value, Type type)
        {
            Value = value;
        }

        public Cell(object value, Editors.EditorBase editor)
        {
            Value = value;
            Editor = editor;
        }

        public object Value { get; set; }
        public Editors.EditorBase Editor { get; private set; }
        public IView View { get; set; } = new Views.TextView();
        internal List<IController> Controllers { get; } = new List<IController>();

        public void AddController(IController controller)
        {
            Controllers.Add(controller);
        }
    }

    public class ColumnHeader : Cell
    {
        public ColumnHeader(string caption) : base(caption, typeof(string))
        {
            View = new Views.TextView { BackColor = SystemColors.Control, Raised = true };
        }

        public bool AutomaticSortEnabled { get; set; }
        public HeaderSortStyle SortStyle { get; set; }
    }
}

namespace SourceGrid.Cells.Views
{
    public class TextView : IView
    {
        public DevAge.Drawing.ContentAlignment TextAlignment { get; set; } = DevAge.Drawing.ContentAlignment.MiddleLeft;
        public Font Font { get; set; } = Control.DefaultFont;
        public Color BackColor { get; set; } = SystemColors.Window;
        public RectangleBorder Border { get; set; }
        internal bool Raised { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public virtual void Draw(Graphics graphics, Rectangle bounds, string text)
        {
            using (Brush brush = new SolidBrush(BackColor))
                graphics.FillRectangle(brush, bounds);
            if (Raised)
                ControlPaint.DrawBorder3D(graphics, bounds, Border3DStyle.RaisedInner);

            DrawText(graphics, bounds, text);
        }

        protected void DrawText(Graphics graphics, Rectangle bounds, string text)
        {
            Rectangle area = Rectangle.FromLTRB(bounds.Left + 2 + Border.Left.Padding, bounds.Top, bounds.Right - 2 - Border.Right.Padding, bounds.Bottom);
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
            if (TextAlignment == DevAge.Drawing.ContentAlignment.MiddleCenter)
                flags |= TextFormatFlags.HorizontalCenter;
            else if (TextAlignment == DevAge.Drawing.ContentAlignment.MiddleRight)
                flags |= TextFormatFlags.Right;

            TextRenderer.DrawText(graphics, text, Font, area, SystemColors.ControlText, flags);
        }
    }

    public class Button : TextView
    {
        public override void Draw(Graphics graphics, Rectangle bounds, string text)
        {
            ControlPaint.DrawButton(graphics, Rectangle.Inflate(bounds, -1, -1), ButtonState.Normal);
            DrawText(graphics, bounds, text);
        }
    }
}

namespace SourceGrid.Cells.Editors
{
    public enum EditableMode
    {
        None,
        SingleClick
    }

    public abstract class EditorBase
    {
        public EditableMode EditableMode { get; set; }
    }

    public class ComboBox : EditorBase
    {
        public ComboBox(Type type)
        {
        }

        public System.Windows.Forms.ComboBox Control { get; } = new System.Windows.Forms.ComboBox();
    }
}

namespace SourceGrid.Cells.Controllers
{
    public class CustomEvents : IController
    {
        public event EventHandler Click;
        public event EventHandler DoubleClick;

        internal void OnClick(EventArgs e)
        {
            Click?.Invoke(this, e);
        }

        internal void OnDoubleClick(EventArgs e)
        {
            DoubleClick?.Invoke(this, e);
        }
    }
}
