using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Blueprint41.Modeller.Compare.Forms;
using Blueprint41.Modeller.Compare.Templates;
using DevAge.Drawing;
using Newtonsoft.Json.Linq;
using SourceGrid;
using SourceGrid.Cells;
using SourceGrid.Cells.Controllers;
using SourceGrid.Cells.Editors;
using SourceGrid.Cells.Views;
using ContentAlignment = DevAge.Drawing.ContentAlignment;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// Shows a ModelComparison as three grids: entities, relationships and static data. Every user
    /// choice mutates the comparison result and then rebuilds all grids through UpdateUI.
    /// </summary>
    public class ModelComparisonControl : UserControl
    {
        /// <summary>
        /// The columns are the expander, the previous side, the status, the changed-to side and the
        /// action. The row tuples and the Redim calls rely on exactly five columns.
        /// </summary>
        private const int COLUMN_COUNT = 5;
        /// <summary>
        /// Fixed widths in pixels. DoLayout splits the remaining width between the previous and
        /// changed-to columns.
        /// </summary>
        private const int ACTION_COLUMN_WIDTH = 78;
        private const int STATUS_COLUMN_WIDTH = 200;
        /// <summary>
        /// Header text for column 3. The Right direction is the designer default, so this text is
        /// used at start-up.
        /// </summary>
        private const string DIRECTION_RIGHT_COLUMN_NAME = "Future Model";
        private const string DIRECTION_LEFT_COLUMN_NAME = "Rollback";
        private const string NO_SYNCHRONIZATION = "-";
        private const string SHOULD_SYNCHRONIZE = "Synchronize";
        /// <summary>
        /// Display options for static data records. UID_NAME shows one line per record; ALL_FIELDS
        /// also adds a row for each field.
        /// </summary>
        private const string ALL_FIELDS = "All Fields";
        private const string UID_NAME = "Uid + Name";
        private const string UID_UID = "Uid + Uid";

        /// <summary>
        /// The file is reloaded from the application base directory on every access, with no
        /// caching. A missing file makes XDocument.Load throw. A propertyName element without a
        /// name attribute throws NullReferenceException. The list keeps document order.
        /// </summary>
        private List<string> PreferredPropertyNames
        {
            get
            {
                XDocument toolchainSettings = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PreferredPropertyNames.xml"));
                // Only propertyName elements in this namespace are read. Elements with the same
                // local name in any other namespace are ignored.
                XNamespace ns = "http://melritro.com/2016/Blueprint/Modeller/Compare";

                List<string> preferredPropertyNames = new List<string>();
                foreach (XElement preferredPropertyName in toolchainSettings.Descendants(ns + "propertyName").ToList())
                {
                    preferredPropertyNames.Add(preferredPropertyName.Attribute("name").Value);
                }

                return preferredPropertyNames;
            }

        }
        public string StoragePath { get; set; }
        /// <summary>
        /// Read through dynamic binding when the preview is built. The object must expose
        /// ClassName, Namespace, Major, Minor and Patch; a missing member throws
        /// RuntimeBinderException at that point, not when the value is assigned.
        /// </summary>
        public dynamic ScriptProperty { get; set; }

        public ModelComparisonControl()
        {
            InitializeComponent();

            // The designer starts with the Right direction, which offers Preview Script. Sync and
            // Preview Script sit at the same position, so only one of them is shown at a time.
            btnSync.Visible = false;

            sgEntities.ColumnsCount = COLUMN_COUNT;
            sgRelations.ColumnsCount = COLUMN_COUNT;
            sgStaticData.ColumnsCount = COLUMN_COUNT;

            // entities
            {
                sgEntitiesHeader0 = GetHeader("", 'c');
                sgEntitiesHeader1 = GetHeader("Code", 'r');
                sgEntitiesHeader2 = GetHeader("Status", 'c');
                sgEntitiesHeader3 = GetHeader(DIRECTION_RIGHT_COLUMN_NAME, 'l');
                sgEntitiesHeader4 = GetHeader("Action", 'l');
            }

            //relations
            {
                sgRelationsHeader0 = GetHeader("", 'c');
                sgRelationsHeader1 = GetHeader("Code", 'r');
                sgRelationsHeader2 = GetHeader("Status", 'c');
                sgRelationsHeader3 = GetHeader(DIRECTION_RIGHT_COLUMN_NAME, 'l');
                sgRelationsHeader4 = GetHeader("Action", 'l');
            }
            //static data
            {
                sgStaticDataHeader0 = GetHeader("", 'c');
                sgStaticDataHeader1 = GetHeader("Code", 'r');
                sgStaticDataHeader2 = GetHeader("Status", 'c');
                sgStaticDataHeader3 = GetHeader(DIRECTION_RIGHT_COLUMN_NAME, 'l');
                sgStaticDataHeader4 = GetHeader("Action", 'l');
            }


            // Row 0 holds the column headers. The Update methods write data rows from index 1 and
            // keep this row through Redim.
            sgEntities.Rows.Insert(0);
            sgRelations.Rows.Insert(0);
            sgStaticData.Rows.Insert(0);

            sgEntities[0, 0] = sgEntitiesHeader0;
            sgEntities[0, 1] = sgEntitiesHeader1;
            sgEntities[0, 2] = sgEntitiesHeader2;
            sgEntities[0, 3] = sgEntitiesHeader3;
            sgEntities[0, 4] = sgEntitiesHeader4;

            sgRelations[0, 0] = sgRelationsHeader0;
            sgRelations[0, 1] = sgRelationsHeader1;
            sgRelations[0, 2] = sgRelationsHeader2;
            sgRelations[0, 3] = sgRelationsHeader3;
            sgRelations[0, 4] = sgRelationsHeader4;

            sgStaticData[0, 0] = sgStaticDataHeader0;
            sgStaticData[0, 1] = sgStaticDataHeader1;
            sgStaticData[0, 2] = sgStaticDataHeader2;
            sgStaticData[0, 3] = sgStaticDataHeader3;
            sgStaticData[0, 4] = sgStaticDataHeader4;


            // Scroll bars are hidden because DoLayout makes each grid as tall as its rows, and the
            // surrounding flow panel does the scrolling.
            sgEntities.BorderStyle = BorderStyle.None;
            sgEntities.VScrollBar.Visible = false;
            sgEntities.HScrollBar.Visible = false;

            sgRelations.BorderStyle = BorderStyle.None;
            sgRelations.VScrollBar.Visible = false;
            sgRelations.HScrollBar.Visible = false;

            sgStaticData.BorderStyle = BorderStyle.None;
            sgStaticData.VScrollBar.Visible = false;
            sgStaticData.HScrollBar.Visible = false;

            flContainer.BorderStyle = BorderStyle.None;
            flContainer.AutoScroll = true;
            flContainer.VerticalScroll.Visible = true;
            flContainer.HorizontalScroll.Visible = false;

            // With margins at zero, giving every child the panel's client width in DoLayout fits
            // exactly across.
            foreach (Control control in flContainer.Controls)
            {
                control.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Each grid is sized to the total height of its rows, so the flow panel scrolls instead of
        /// the grids. This must run after every rebuild that changes the row count.
        /// </summary>
        private void DoLayout()
        {
            sgEntities.Height = sgEntities.Rows.Sum(item => item.Height);
            sgRelations.Height = sgRelations.Rows.Sum(item => item.Height);
            sgStaticData.Height = sgStaticData.Rows.Sum(item => item.Height);

            int width = flContainer.ClientSize.Width;
            foreach (Control control in flContainer.Controls)
            {
                control.Width = width;
            }

            // The space left over after the expander, status and action columns is split evenly
            // between the previous and changed-to columns. For example, a width of 827 with a
            // 17-pixel scroll bar gives (827 - 17 - 200 - 78) / 2 = 266 for each.
            int column = (sgEntities.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - STATUS_COLUMN_WIDTH - ACTION_COLUMN_WIDTH) / 2;

            sgEntities.Columns.SetWidth(0, SystemInformation.VerticalScrollBarWidth);
            sgEntities.Columns.SetWidth(1, column);
            sgEntities.Columns.SetWidth(2, STATUS_COLUMN_WIDTH);
            sgEntities.Columns.SetWidth(3, column);
            sgEntities.Columns.SetWidth(4, ACTION_COLUMN_WIDTH);


            sgRelations.Columns.SetWidth(0, SystemInformation.VerticalScrollBarWidth);
            sgRelations.Columns.SetWidth(1, column);
            sgRelations.Columns.SetWidth(2, STATUS_COLUMN_WIDTH);
            sgRelations.Columns.SetWidth(3, column);
            sgRelations.Columns.SetWidth(4, ACTION_COLUMN_WIDTH);

            sgStaticData.Columns.SetWidth(0, SystemInformation.VerticalScrollBarWidth);
            sgStaticData.Columns.SetWidth(1, column);
            sgStaticData.Columns.SetWidth(2, STATUS_COLUMN_WIDTH);
            sgStaticData.Columns.SetWidth(3, column);
            sgStaticData.Columns.SetWidth(4, ACTION_COLUMN_WIDTH);
        }

        /// <summary>
        /// Automatic sorting is switched off on every header because row order is built by the
        /// Update methods and property rows must stay directly below their parent. The view is
        /// cloned so that setting alignment and font changes only this header, not the view
        /// instance it started with.
        /// </summary>
        private SourceGrid.Cells.ColumnHeader GetHeader(string text, char align = 'l')
        {
            var header = new SourceGrid.Cells.ColumnHeader(text)
            {
                AutomaticSortEnabled = false,
                SortStyle = DevAge.Drawing.HeaderSortStyle.None,
            };
            header.View = (IView)((ICloneable)header.View).Clone();
            header.View.TextAlignment = GetAlignment(align);
            header.View.Font = new Font(FontFamily.GenericSansSerif, 8, FontStyle.Bold);
            return header;
        }

        private readonly static Color PROPERTY_BG_COLOR = Color.FromKnownColor(KnownColor.Control);
        /// <summary>
        /// RectangleBorder takes top, bottom, left and right lines. The 50 on the left line of this
        /// border, and on the right line of the right-hand border, pads property text in from the
        /// edge it is aligned to, so child rows read as indented. All widths are 0, so no lines are
        /// drawn.
        /// </summary>
        private readonly static RectangleBorder PROPERTY_BORDER_LEFT = new RectangleBorder(new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 50), new BorderLine(Color.Black, 0, DashStyle.Solid, 0));
        private readonly static RectangleBorder PROPERTY_BORDER_CENTER = new RectangleBorder(new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 0));
        private readonly static RectangleBorder PROPERTY_BORDER_RIGTH = new RectangleBorder(new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 0), new BorderLine(Color.Black, 0, DashStyle.Solid, 50));


        /// <summary>
        /// align must be 'l', 'c' or 'r'; anything else makes GetAlignment throw. The third
        /// positional argument marks a property row, which gets the grey background. indent adds
        /// the padding border only when that flag is set.
        /// </summary>
        private Cell GetTextCell(string text, char align = 'l', bool isProperty = false, bool indent = true)
        {
            var cell = new Cell(text, typeof(string));
            cell.View = (IView)((ICloneable)cell.View).Clone();
            cell.View.TextAlignment = GetAlignment(align);

            if (isProperty)
            {
                cell.View.BackColor = PROPERTY_BG_COLOR;

                if (indent)
                {
                    switch (align)
                    {
                        case 'l':
                            cell.View.Border = PROPERTY_BORDER_LEFT;
                            break;
                        case 'c':
                            cell.View.Border = PROPERTY_BORDER_CENTER;
                            break;
                        case 'r':
                            cell.View.Border = PROPERTY_BORDER_RIGTH;
                            break;
                        default:
                            break;
                    }

                }
            }

            return cell;
        }

        /// <summary>
        /// Builds a single-click combo cell whose list is the current text first, followed by the
        /// other choices sorted, with the current text excluded so it is not listed twice. The
        /// action runs only when the user picks something other than the current text. Every action
        /// passed in mutates the model and calls UpdateUI, which replaces this cell.
        /// </summary>
        private Cell GetDropDownCell(string text, IEnumerable<string> selection, char align = 'l', Action<string> action = null, bool isProperty = false, bool indent = true)
        {
            var editor = new SourceGrid.Cells.Editors.ComboBox(typeof(string));
            editor.EditableMode = EditableMode.SingleClick;
            editor.Control.DropDownStyle = ComboBoxStyle.DropDownList;

            editor.Control.Items.Add(text);
            editor.Control.Items.AddRange(selection.Where(item => item != text).OrderBy(item => item).ToArray());

            editor.Control.Font = new Font(new FontFamily("Arial"), 16, FontStyle.Bold, GraphicsUnit.Pixel);

            if (action != null)
            {
                editor.Control.SelectedValueChanged += (sender, e) =>
                    {
                        // Re-selecting the current entry does nothing, so opening and closing the
                        // list without a change leaves the model untouched.
                        if ((string)editor.Control.SelectedItem != text)
                            action((string)editor.Control.SelectedItem);

                        ((Control)sender).Parent.Focus();
                        sgEntities.Selection.ResetSelection(true);
                        sgRelations.Selection.ResetSelection(true);
                        sgStaticData.Selection.ResetSelection(true);
                        DoLayout();
                    };
            }

            var cell = new Cell(text, editor);
            cell.View = (IView)((ICloneable)cell.View).Clone();
            cell.View.TextAlignment = GetAlignment(align);

            if (isProperty)
            {
                cell.View.BackColor = PROPERTY_BG_COLOR;

                if (indent)
                {
                    switch (align)
                    {
                        case 'l':
                            cell.View.Border = PROPERTY_BORDER_LEFT;
                            break;
                        case 'c':
                            cell.View.Border = PROPERTY_BORDER_CENTER;
                            break;
                        case 'r':
                            cell.View.Border = PROPERTY_BORDER_RIGTH;
                            break;
                        default:
                            break;
                    }
                }
            }

            return cell;
        }

        /// <summary>
        /// Expander buttons receive the toggle as their action. The action itself calls UpdateUI,
        /// which replaces this cell.
        /// </summary>
        private Cell GetButtonCell(string text, char align = 'l', Action action = null)
        {
            var cell = new Cell(text, typeof(string));
            cell.View = new SourceGrid.Cells.Views.Button();
            cell.View.TextAlignment = GetAlignment(align);

            if (action != null)
            {
                var clickEvents = new CustomEvents();
                cell.AddController(clickEvents);
                clickEvents.Click += (sender, e) =>
                                     {
                                         action();
                                         sgEntities.Selection.ResetSelection(true);
                                         sgRelations.Selection.ResetSelection(true);
                                         sgStaticData.Selection.ResetSelection(true);
                                         DoLayout();
                                     };
                clickEvents.DoubleClick += (sender, e) =>
                                           {
                                               action();
                                               sgEntities.Selection.ResetSelection(true);
                                               sgRelations.Selection.ResetSelection(true);
                                               sgStaticData.Selection.ResetSelection(true);
                                               DoLayout();
                                           };
            }

            return cell;
        }

        /// <summary>
        /// Only 'l', 'c' and 'r' are mapped; any other character throws NotImplementedException.
        /// </summary>
        private ContentAlignment GetAlignment(char align)
        {
            switch (align)
            {
                case 'l':
                    return ContentAlignment.MiddleLeft;
                case 'c':
                    return ContentAlignment.MiddleCenter;
                case 'r':
                    return ContentAlignment.MiddleRight;
                default:
                    throw new NotImplementedException();
            }
        }


        private SourceGrid.Cells.ColumnHeader sgEntitiesHeader0;
        private SourceGrid.Cells.ColumnHeader sgEntitiesHeader1;
        private SourceGrid.Cells.ColumnHeader sgEntitiesHeader2;
        private SourceGrid.Cells.ColumnHeader sgEntitiesHeader3;
        private SourceGrid.Cells.ColumnHeader sgEntitiesHeader4;

        private SourceGrid.Cells.ColumnHeader sgRelationsHeader0;
        private SourceGrid.Cells.ColumnHeader sgRelationsHeader1;
        private SourceGrid.Cells.ColumnHeader sgRelationsHeader2;
        private SourceGrid.Cells.ColumnHeader sgRelationsHeader3;
        private SourceGrid.Cells.ColumnHeader sgRelationsHeader4;

        private SourceGrid.Cells.ColumnHeader sgStaticDataHeader0;
        private SourceGrid.Cells.ColumnHeader sgStaticDataHeader1;
        private SourceGrid.Cells.ColumnHeader sgStaticDataHeader2;
        private SourceGrid.Cells.ColumnHeader sgStaticDataHeader3;
        private SourceGrid.Cells.ColumnHeader sgStaticDataHeader4;

        /// <summary>
        /// Assigning this field directly skips UpdateUI. Go through DiffResult so that the grids
        /// are rebuilt.
        /// </summary>
        public ModelComparison diffResult;

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Description("The comparison result")]
        [Category("Data")]
        public ModelComparison DiffResult
        {
            get { return diffResult; }
            // Setting a value rebuilds all three grids and sizes them to their rows. Setting null
            // leaves the current rows in place, because every Update method skips when the result
            // is null.
            set
            {
                diffResult = value;
                labelToEntityTranslation = null;
                UpdateUI();
                DoLayout();
            }
        }

        /// <summary>
        /// Every cell and every closure is recreated on each call, even when only one item changed.
        /// Callbacks rely on this to reflect the model after they mutate it.
        /// </summary>
        private void UpdateUI()
        {
            UpdateEntities();
            UpdateRelations();
            UpdateStaticData();

            sgEntities.Invalidate();
            sgRelations.Invalidate();
            sgStaticData.Invalidate();
        }

        /// <summary>
        /// Rows are grouped in a fixed order: added (by new name), changed, unchanged (only when
        /// the hide box is clear) and removed (by previous name). Each row is followed by its
        /// property rows when it is expanded. The grid must not re-sort these rows, or property
        /// rows would separate from their parents.
        /// </summary>
        private void UpdateEntities()
        {
            if (DiffResult != null)
            {
                SuspendLayout();

                List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows = new List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)>();

                foreach (var item in DiffResult.AddedEntities.OrderBy(item => item.ChangedTo.name))
                {
                    // Only items with properties get an expander; the others get an empty cell in
                    // that column.
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetDropDownCell("-", DiffResult.RemovedEntities.Select(i => i.Previous.Name), 'r', text =>
                                                                                    {
                                                                                        // Added entities have no previous side, so their
                                                                                        // left cell offers the names of removed entities to
                                                                                        // pair with. Picking a name maps that removed entity
                                                                                        // onto this added one. A name that is no longer in
                                                                                        // the list is ignored without a rebuild.
                                                                                        var removed = DiffResult.RemovedEntities.FirstOrDefault(i => i.Previous.Name == text);
                                                                                        if (removed != null)
                                                                                        {
                                                                                            DiffResult.MapEntities(removed.Previous, item.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    })
                            , status: GetTextCell(item.Status, 'c')
                            , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    EmitEntityProperties(rows, item);
                }

                foreach (var item in DiffResult.ChangedEntities.OrderBy(item => item.Previous.Name))
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetTextCell(item.Previous.Name, 'r')
                            , status: GetDropDownCell(item.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                    {
                                                                                        DiffResult.UnmapEntities(item);
                                                                                        UpdateUI();
                                                                                    })
                            , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                             ));

                    EmitEntityProperties(rows, item);
                }

                if (!cbHideUnchanged.Checked)
                {
                    foreach (var item in DiffResult.UnchangedEntities.OrderBy(item => item.Previous.Name))
                    {
                        rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                                , leftCell: GetTextCell(item.Previous.Name, 'r')
                                , status: GetDropDownCell(item.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                                    {
                                                                                                        DiffResult.UnmapEntities(item);
                                                                                                        UpdateUI();
                                                                                                    })
                                , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                                , action: GetTextCell("-", 'l')
                                ));

                        EmitEntityProperties(rows, item);
                    }
                }

                foreach (var item in DiffResult.RemovedEntities.OrderBy(item => item.Previous.Name))
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetTextCell(item.Previous.Name, 'r')
                            , status: GetTextCell(item.Status, 'c')
                            , rightCell: GetDropDownCell("-", DiffResult.AddedEntities.Select(i => i.ChangedTo.name), 'l', text =>
                                                                                    {
                                                                                        var added = DiffResult.AddedEntities.FirstOrDefault(i => i.ChangedTo.name == text);
                                                                                        if (added != null)
                                                                                        {
                                                                                            DiffResult.MapEntities(item.Previous, added.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    })
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    EmitEntityProperties(rows, item);
                }

                // Redim keeps row 0 for the header and makes one row per tuple, written from index
                // 1. For example, 3 added and 2 removed entities, all collapsed, give 6 rows.
                sgEntities.Redim(rows.Count + 1, COLUMN_COUNT);
                for (int i = 0; i < rows.Count; i++)
                {
                    var (button, leftCell, status, rightCell, action) = rows[i];
                    sgEntities[i + 1, 0] = button;
                    sgEntities[i + 1, 1] = leftCell;
                    sgEntities[i + 1, 2] = status;
                    sgEntities[i + 1, 3] = rightCell;
                    sgEntities[i + 1, 4] = action;
                }

                ResumeLayout();
            }
        }

        /// <summary>
        /// Relationship rows always get an expander, whether or not there are properties. Expanding
        /// a relationship shows exactly two rows: the in property, then the out property.
        /// </summary>
        private void UpdateRelations()
        {
            if (DiffResult != null)
            {
                SuspendLayout();

                List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows = new List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)>();

                foreach (var item in DiffResult.AddedRelationships.OrderBy(item => item.ChangedTo.name))
                {
                    rows.Add((button: GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); })
                            , leftCell: GetDropDownCell("-", DiffResult.RemovedRelationships.Select(i => i.Previous.Name), 'r', text =>
                                                                                    {
                                                                                        var removed = DiffResult.RemovedRelationships.FirstOrDefault(i => i.Previous.Name == text);
                                                                                        if (removed != null)
                                                                                        {
                                                                                            DiffResult.MapRelationships(removed.Previous, item.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    })
                            , status: GetTextCell(item.Status, 'c')
                            , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    // Either property may be null; EmitRelationProperty then adds a "Missing" row
                    // in its place.
                    if (item.IsExpanded)
                    {
                        EmitRelationProperty(rows, item.ChangedTo, item.InProperty);
                        EmitRelationProperty(rows, item.ChangedTo, item.OutProperty);
                    }
                }

                foreach (var item in DiffResult.ChangedRelationships.OrderBy(item => item.Previous.Name))
                {
                    rows.Add((button: GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); })
                            , leftCell: GetTextCell(item.Previous.Name, 'r')
                            , status: GetDropDownCell(item.Status, new string[] { "Unmap" }, 'c', (text) =>
                                                                                    {
                                                                                        DiffResult.UnmapRelationships(item);
                                                                                        UpdateUI();
                                                                                    })
                            , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    if (item.IsExpanded)
                    {
                        EmitRelationProperty(rows, item.ChangedTo, item.InProperty);
                        EmitRelationProperty(rows, item.ChangedTo, item.OutProperty);
                    }
                }

                if (!cbHideUnchanged.Checked)
                {
                    foreach (var item in DiffResult.UnchangedRelationships.OrderBy(item => item.Previous.Name))
                    {
                        rows.Add((button: GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); })
                                , leftCell: GetTextCell(item.Previous.Name, 'r')
                                , status: GetDropDownCell(item.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                                    {
                                                                                                        DiffResult.UnmapRelationships(item);
                                                                                                        UpdateUI();
                                                                                                    })
                                , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                                , action: GetTextCell("-", 'l')
                                ));

                        if (item.IsExpanded)
                        {
                            EmitRelationProperty(rows, item.ChangedTo, item.InProperty);
                            EmitRelationProperty(rows, item.ChangedTo, item.OutProperty);
                        }
                    }
                }

                foreach (var item in DiffResult.RemovedRelationships.OrderBy(item => item.Previous.Name))
                {
                    rows.Add((button: GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); })
                            , leftCell: GetTextCell(item.Previous.Name, 'r')
                            , status: GetTextCell(item.Status, 'c')
                            , rightCell: GetDropDownCell("-", DiffResult.AddedRelationships.Select(i => i.ChangedTo.name), 'l', text =>
                                                                                    {
                                                                                        var added = DiffResult.AddedRelationships.FirstOrDefault(i => i.ChangedTo.name == text);
                                                                                        if (added != null)
                                                                                        {
                                                                                            DiffResult.MapRelationships(item.Previous, added.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    })
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    if (item.IsExpanded)
                    {
                        EmitRelationProperty(rows, item.ChangedTo, item.InProperty);
                        EmitRelationProperty(rows, item.ChangedTo, item.OutProperty);
                    }
                }

                sgRelations.Redim(rows.Count + 1, COLUMN_COUNT);
                for (int i = 0; i < rows.Count; i++)
                {
                    var (button, leftCell, status, rightCell, action) = rows[i];
                    sgRelations[i + 1, 0] = button;
                    sgRelations[i + 1, 1] = leftCell;
                    sgRelations[i + 1, 2] = status;
                    sgRelations[i + 1, 3] = rightCell;
                    sgRelations[i + 1, 4] = action;
                }

                ResumeLayout();
            }
        }

        /// <summary>
        /// Rows are grouped like the entity grid. Added and changed items are ordered by their new
        /// name and removed items by their previous name.
        /// </summary>
        private void UpdateStaticData()
        {
            if (DiffResult != null)
            {
                SuspendLayout();

                List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows = new List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)>();

                foreach (var item in DiffResult.AddedStaticData.OrderBy(item => item.ChangedTo.name))
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetDropDownCell("-", DiffResult.RemovedStaticData.Select(i => i.Previous.Name), 'r', text =>
                                                                                    {
                                                                                        var removed = DiffResult.RemovedStaticData.FirstOrDefault(i => i.Previous.Name == text);
                                                                                        if (removed != null)
                                                                                        {
                                                                                            DiffResult.MapEntityStaticData(removed.Previous, item.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    })
                            , status: GetTextCell(item.Status, 'c')
                            , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    EmitStaticData(rows, item);
                }

                foreach (var item in DiffResult.ChangedStaticData.OrderBy(item => item.ChangedTo.name))
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetTextCell(item.Previous.Name, 'r')
                            , status: GetDropDownCell(item.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                    {
                                                                                        DiffResult.UnmapEntityStaticData(item);
                                                                                        UpdateUI();
                                                                                    })
                            , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                             ));

                    EmitStaticData(rows, item);
                }

                if (!cbHideUnchanged.Checked)
                {
                    foreach (var item in DiffResult.UnchangedStaticData)
                    {
                        rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                                , leftCell: GetTextCell(item.Previous.Name, 'r')
                                , status: GetDropDownCell(item.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                                    {
                                                                                                        DiffResult.UnmapEntityStaticData(item);
                                                                                                        UpdateUI();
                                                                                                    })
                                , rightCell: GetTextCell(item.ChangedTo.name, 'l')
                                , action: GetTextCell("-", 'l')
                                ));

                        EmitStaticData(rows, item);
                    }
                }

                foreach (var item in DiffResult.RemovedStaticData.OrderBy(item => item.Previous.Name))
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetTextCell(item.Previous.Name, 'r')
                            , status: GetTextCell(item.Status, 'c')
                            , rightCell: GetDropDownCell("-", DiffResult.AddedStaticData.Select(i => i.ChangedTo.name), 'l', text =>
                                                                                    {
                                                                                        var added = DiffResult.AddedStaticData.FirstOrDefault(i => i.ChangedTo.name == text);
                                                                                        if (added != null)
                                                                                        {
                                                                                            DiffResult.MapEntityStaticData(item.Previous, added.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    })
                            , action: GetDropDownCell(item.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        item.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    })
                            ));

                    EmitStaticData(rows, item);
                }

                sgStaticData.Redim(rows.Count + 1, COLUMN_COUNT);
                for (int i = 0; i < rows.Count; i++)
                {
                    var (button, leftCell, status, rightCell, action) = rows[i];
                    sgStaticData[i + 1, 0] = button;
                    sgStaticData[i + 1, 1] = leftCell;
                    sgStaticData[i + 1, 2] = status;
                    sgStaticData[i + 1, 3] = rightCell;
                    sgStaticData[i + 1, 4] = action;
                }

                ResumeLayout();
            }
        }

        /// <summary>
        /// Adds nothing while the entity is collapsed. Property rows follow the same added,
        /// changed, unchanged, removed grouping as the entities, and are matched for mapping by
        /// name.
        /// </summary>
        private void EmitEntityProperties(List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows, EntityComparison item)
        {
            if (item.IsExpanded)
            {
                foreach (var prop in item.AddedProperties.OrderBy(prop => prop.ChangedTo.name))
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetDropDownCell("-", item.RemovedProperties.Select(p => p.Previous.Name), 'r', text =>
                                                                                    {
                                                                                        var p = item.RemovedProperties.FirstOrDefault(i => i.Previous.Name == text);
                                                                                        if (p != null)
                                                                                        {
                                                                                            item.MapProperties(p.Previous, prop.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    }, isProperty: true)
                            , status: GetTextCell(prop.Status, 'c', true)
                            , rightCell: GetTextCell(GetPropertyText(prop.ChangedTo), 'l', true)
                            , action: GetDropDownCell(prop.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        prop.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
                            ));
                }

                foreach (var prop in item.ChangedProperties.OrderBy(prop => prop.Previous.Name))
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(GetPropertyText(prop.Previous), 'r', true)
                            , status: GetDropDownCell(prop.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                    {
                                                                                        item.UnmapProperties(prop);
                                                                                        UpdateUI();
                                                                                    }, isProperty: true)
                            , rightCell: GetTextCell(GetPropertyText(prop.ChangedTo), 'l', true)
                            , action: GetDropDownCell(prop.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        prop.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
                             ));
                }

                // Unchanged properties are listed whenever their entity is expanded; the hide
                // checkbox is not consulted at this level.
                foreach (var prop in item.UnchangedProperties.OrderBy(prop => prop.Previous.Name))
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(GetPropertyText(prop.Previous), 'r', true)
                            , status: GetDropDownCell(prop.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                    {
                                                                                        item.UnmapProperties(prop);
                                                                                        UpdateUI();
                                                                                    }, isProperty: true)
                            , rightCell: GetTextCell(GetPropertyText(prop.ChangedTo), 'l', true)
                            , action: GetTextCell("-", 'l', true, indent: false)
                            ));
                }

                foreach (var prop in item.RemovedProperties.OrderBy(prop => prop.Previous.Name))
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(GetPropertyText(prop.Previous), 'r', true)
                            , status: GetTextCell(prop.Status, 'c', true)
                            , rightCell: GetDropDownCell("-", item.AddedProperties.Select(p => p.ChangedTo.name), 'l', text =>
                                                                                    {
                                                                                        var p = item.AddedProperties.FirstOrDefault(i => i.ChangedTo.name == text);
                                                                                        if (p != null)
                                                                                        {
                                                                                            item.MapProperties(prop.Previous, p.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    }, isProperty: true)
                            , action: GetDropDownCell(prop.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        prop.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
                             ));
                }
            }
        }

        /// <summary>
        /// A null property becomes a "Missing" row with no choices. The branches are tested in
        /// order, so a property flagged both added and removed is shown as added.
        /// </summary>
        private void EmitRelationProperty(List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows, Schemas.relationship relation, RelationPropertyComparison prop)
        {
            if (prop == null)
            {
                rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell("-", 'r', true)
                            , status: GetTextCell("Missing", 'c', true)
                            , rightCell: GetTextCell("-", 'l', true)
                            , action: GetTextCell("-", 'l', true, indent: false)
                            ));
            }
            else
            {
                if (prop.IsAdded == true)
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell("-", 'r', true)
                            , status: GetTextCell(prop.Status, 'c', true)
                            , rightCell: GetTextCell(GetPropertyText(relation, prop.ChangedTo), 'l', true)
                            , action: GetDropDownCell(prop.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        prop.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
                            ));
                }
                else if (prop.IsAdded == false && prop.IsRemoved == false && prop.HasChanges == true)
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(GetPropertyText(prop.PreviousProperty), 'r', true)
                            , status: GetTextCell(prop.Status, 'c', true)
                            , rightCell: GetTextCell(GetPropertyText(relation, prop.ChangedTo), 'l', true)
                            , action: GetDropDownCell(prop.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        prop.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
                            ));
                }
                else if (prop.IsAdded == false && prop.IsRemoved == false && prop.HasChanges == false)
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(GetPropertyText(prop.PreviousProperty), 'r', true)
                            , status: GetTextCell(prop.Status, 'c', true)
                            , rightCell: GetTextCell(GetPropertyText(relation, prop.ChangedTo), 'l', true)
                            , action: GetTextCell("-", 'l', true, indent: false)
                            ));
                }
                else if (prop.IsRemoved)
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(GetPropertyText(prop.PreviousProperty), 'r', true)
                            , status: GetTextCell(prop.Status, 'c', true)
                            , rightCell: GetTextCell("-", 'l', true)
                            , action: GetDropDownCell(prop.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        prop.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
                             ));
                }
            }
        }

        /// <summary>
        /// Adds nothing while the item is collapsed. When expanded, it adds one option row, then
        /// added, removed and changed records, then unchanged records unless they are hidden. Field
        /// rows are added under each record only when "All Fields" is selected.
        /// </summary>
        private void EmitStaticData(List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows, StaticDataEntityComparison item)
        {
            if (item.IsExpanded)
            {
                // set default value for selected option
                if (item.SelectedOption == null)
                {
                    // The default is stored on the item, so the choice survives the rebuild that
                    // follows every edit.
                    item.SelectedOption = UID_NAME;
                }

                // view option row
                rows.Add((button: GetTextCell("", 'c', true)
                        , leftCell: GetDropDownCell(item.SelectedOption, new string[] { UID_NAME, ALL_FIELDS }, 'r', text =>
                                                                                            {
                                                                                                SetDisplayOptionValue(text, item);
                                                                                            }, isProperty: true)
                        , status: GetTextCell("", 'c', true)
                        , rightCell: GetDropDownCell(item.SelectedOption, new string[] { UID_NAME, ALL_FIELDS }, 'l', text =>
                                                                                            {
                                                                                                SetDisplayOptionValue(text, item);
                                                                                            }, isProperty: true)
                        , action: GetTextCell("", 'c', true)
                        ));

                // Both drop-downs in the option row write the same SelectedOption, so either side
                // switches the view for the whole item.
                foreach (var added in item.AddedStaticData)
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetDropDownCell("-", GetStaticDataDisplayValues(item.RemovedStaticData), 'r', text =>
                                                                                    {
                                                                                        // Records are matched by their display text, not by
                                                                                        // identity. If two removed records show the same
                                                                                        // "uid (name)" text, the first one is mapped.
                                                                                        var removed = item.RemovedStaticData.FirstOrDefault(x => GetStaticDataDisplayValue(x) == text);
                                                                                        if (removed != null)
                                                                                        {
                                                                                            item.MapStaticData(removed.Previous, added.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    }, isProperty: true)
                            , status: GetTextCell(added.Status, 'c', true)
                            , rightCell: GetTextCell(GetStaticDataDisplayValue(added), 'l', true)
                            , action: GetDropDownCell(added.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        added.ShouldSynchronize = text == "Synchronize";

                                                                                        // Choosing Synchronize or "-" on a record copies
                                                                                        // that choice onto every added, removed and changed
                                                                                        // field of the record. A per-field choice made
                                                                                        // earlier is overwritten.
                                                                                        if (added.ShouldSynchronize)
                                                                                        {
                                                                                            foreach (var x in added.AddedRecordProperty.Union(added.RemovedRecordProperty).Union(added.ChangedRecordProperty))
                                                                                            {
                                                                                                x.ShouldSynchronize = true;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            foreach (var x in added.AddedRecordProperty.Union(added.RemovedRecordProperty).Union(added.ChangedRecordProperty))
                                                                                            {
                                                                                                x.ShouldSynchronize = false;
                                                                                            }
                                                                                        }

                                                                                        UpdateUI();

                                                                                    }, isProperty: true, indent: false)
                             ));

                    if (item.SelectedOption == ALL_FIELDS)
                    {
                        EmitStaticDataProperties(rows, added);
                    }

                }

                foreach (var removed in item.RemovedStaticData)
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetTextCell(GetStaticDataDisplayValue(removed), 'r', true)
                            , status: GetTextCell(removed.Status, 'c', true)
                            , rightCell: GetDropDownCell("-", GetStaticDataDisplayValues(item.AddedStaticData), 'l', text =>
                                                                                    {
                                                                                        var added = item.AddedStaticData.FirstOrDefault(x => GetStaticDataDisplayValue(x) == text);
                                                                                        if (added != null)
                                                                                        {
                                                                                            item.MapStaticData(removed.Previous, added.ChangedTo);
                                                                                            UpdateUI();
                                                                                        }
                                                                                    }, isProperty: true)
                            , action: GetDropDownCell(removed.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        removed.ShouldSynchronize = text == "Synchronize";

                                                                                        if (removed.ShouldSynchronize)
                                                                                        {
                                                                                            foreach (var x in removed.AddedRecordProperty.Union(removed.RemovedRecordProperty).Union(removed.ChangedRecordProperty))
                                                                                            {
                                                                                                x.ShouldSynchronize = true;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            foreach (var x in removed.AddedRecordProperty.Union(removed.RemovedRecordProperty).Union(removed.ChangedRecordProperty))
                                                                                            {
                                                                                                x.ShouldSynchronize = false;
                                                                                            }
                                                                                        }

                                                                                        UpdateUI();

                                                                                    }, isProperty: true, indent: false)
                             ));

                    if (item.SelectedOption == ALL_FIELDS)
                    {
                        EmitStaticDataProperties(rows, removed);
                    }

                }

                foreach (var changed in item.ChangedStaticData)
                {
                    rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                            , leftCell: GetTextCell(GetStaticDataDisplayValue(changed), 'r', true)
                            , status: GetDropDownCell(changed.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                    {
                                                                                        item.UnmapStaticData(changed);
                                                                                        UpdateUI();
                                                                                    }, isProperty: true)
                            , rightCell: GetTextCell(GetStaticDataDisplayValue(changed), 'l', true)
                            , action: GetDropDownCell(changed.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        changed.ShouldSynchronize = text == "Synchronize";

                                                                                        if (changed.ShouldSynchronize)
                                                                                        {
                                                                                            foreach (var x in changed.AddedRecordProperty.Union(changed.RemovedRecordProperty).Union(changed.ChangedRecordProperty))
                                                                                            {
                                                                                                x.ShouldSynchronize = true;
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            foreach (var x in changed.AddedRecordProperty.Union(changed.RemovedRecordProperty).Union(changed.ChangedRecordProperty))
                                                                                            {
                                                                                                x.ShouldSynchronize = false;
                                                                                            }
                                                                                        }

                                                                                        UpdateUI();

                                                                                    }, isProperty: true, indent: false)
                            ));

                    if (item.SelectedOption == ALL_FIELDS)
                    {
                        EmitStaticDataProperties(rows, changed);
                    }

                }

                if (!cbHideUnchanged.Checked)
                {
                    foreach (var unchanged in item.UnchangedStaticData)
                    {
                        rows.Add((button: item.HasProperties ? GetButtonCell(item.IsExpanded ? "-" : "+", 'c', () => { item.IsExpanded = !item.IsExpanded; UpdateUI(); }) : GetTextCell("", 'c')
                                , leftCell: GetTextCell(GetStaticDataDisplayValue(unchanged), 'r')
                                , status: GetDropDownCell(unchanged.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                                    {
                                                                                                        item.UnmapStaticData(unchanged);
                                                                                                        UpdateUI();
                                                                                                    })
                                , rightCell: GetTextCell(GetStaticDataDisplayValue(unchanged), 'l')
                                , action: GetTextCell("-", 'l')
                                ));

                        if (item.SelectedOption == ALL_FIELDS)
                        {
                            EmitStaticDataProperties(rows, unchanged);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Adds one row per field of a single record: added, removed and changed fields, then
        /// unchanged fields unless they are hidden. Each field is shown as its value followed by
        /// its type or key in parentheses.
        /// </summary>
        private void EmitStaticDataProperties(List<(Cell button, Cell leftCell, Cell status, Cell rightCell, Cell action)> rows, StaticDataComparison item)
        {
            foreach (var added in item.AddedRecordProperty)
            {
                rows.Add((button: GetTextCell("", 'c', true)
                        , leftCell: GetDropDownCell("-", item.RemovedRecordProperty.Select(x => x.Previous.Value), 'r', text =>
                                                                                {
                                                                                    // Field mapping matches on the previous value text
                                                                                    // alone. When several removed fields hold equal
                                                                                    // values, the first one is used.
                                                                                    var removed = item.RemovedRecordProperty.FirstOrDefault(x => x.Previous.Value == text);
                                                                                    if (removed != null)
                                                                                    {
                                                                                        item.MapRecordProperty(removed.Previous, added.ChangedTo);
                                                                                        UpdateUI();
                                                                                    }
                                                                                }, isProperty: true)
                        , status: GetTextCell(added.Status, 'c', true)
                        , rightCell: GetTextCell(added.ChangedTo.value + " (" + added.ChangedTo.Primitive.name + ")", 'l', true)
                        , action: GetDropDownCell(added.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        added.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
            ));
            }

            foreach (var removed in item.RemovedRecordProperty)
            {
                // Removed fields are key and value pairs; the key is shown in parentheses after
                // the value.
                rows.Add((button: GetTextCell("", 'c', true)
                        , leftCell: GetTextCell(removed.Previous.Value + " (" + removed.Previous.Key + ")", 'r', true)
                        , status: GetTextCell(removed.Status, 'c', true)
                        , rightCell: GetDropDownCell("-", item.AddedRecordProperty.Select(x => x.ChangedTo.value), 'l', text =>
                                                                                {
                                                                                    var added = item.AddedRecordProperty.FirstOrDefault(x => x.ChangedTo.value == text);
                                                                                    if (added != null)
                                                                                    {
                                                                                        item.MapRecordProperty(removed.Previous, added.ChangedTo);
                                                                                        UpdateUI();
                                                                                    }
                                                                                }, isProperty: true)
                        , action: GetDropDownCell(removed.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        removed.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
            ));
            }


            foreach (var changed in item.ChangedRecordProperty)
            {
                rows.Add((button: GetTextCell("", 'c', true)
                        , leftCell: GetTextCell(changed.Previous.Value.ToString() + " (" + changed.Previous.Key.ToString() + ") ", 'r', true)
                        , status: GetDropDownCell(changed.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                {
                                                                                    item.UnmapRecordProperty(changed);
                                                                                    UpdateUI();
                                                                                }, isProperty: true)
                        , rightCell: GetTextCell(changed.ChangedTo.value + " (" + changed.ChangedTo.Primitive.name + ")", 'l', true)
                        , action: GetDropDownCell(changed.ShouldSynchronize ? "Synchronize" : "-", new string[] { "-" , "Synchronize"}, 'l', text =>
                                                                                    {
                                                                                        changed.ShouldSynchronize = text == "Synchronize";
                                                                                        UpdateUI();
                                                                                    }, isProperty: true, indent: false)
            ));
            }

            if (!cbHideUnchanged.Checked)
            {
                foreach (var unchanged in item.UnchangedRecordProperty)
                {
                    rows.Add((button: GetTextCell("", 'c', true)
                            , leftCell: GetTextCell(unchanged.Previous.Value + " (" + unchanged.Previous.Key + ")", 'r')
                            , status: GetDropDownCell(unchanged.Status, new string[] { "Unmap" }, 'c', text =>
                                                                                    {
                                                                                        item.UnmapRecordProperty(unchanged);
                                                                                        UpdateUI();
                                                                                    })
                            , rightCell: GetTextCell(unchanged.ChangedTo.value + " (" + unchanged.ChangedTo.Primitive.name + ")", 'l')
                            , action: GetTextCell("-", 'l')
                            ));
                }
            }
        }
        /// <summary>
        /// Formats a property as "(type) name". For example, a nullable int primitive named Age
        /// gives "(int?) Age".
        /// </summary>
        private string GetPropertyText(Schemas.relationship relation, Schemas.nodeReference prop)
        {
            return "(" + GetPropertyType(relation, prop) + ") " + prop.name;
        }
        string GetPropertyText(Schemas.primitive prop)
        {
            return "(" + GetPropertyType(prop) + ") " + prop.name;
        }
        string GetPropertyText(Property prop)
        {
            return prop == null ? null : "(" + GetPropertyType(prop) + ") " + prop.Name;
        }

        /// <summary>
        /// Returns "Unknown" for a null property, and GetPropertyText returns null for one.
        /// </summary>
        string GetPropertyType(Property prop)
        {
            if (prop == null)
            {
                return "Unknown";
            }
            // Namespace prefixes are stripped from the type text. For example,
            // "System.Collections.Generic.IEnumerable<System.String>" becomes "List<String>".
            if (prop.Relationship == null)
            {
                return prop.OuterReturnTypeReadOnly.Replace("Collections.Generic.", "").Replace("System.", "").Replace("IEnumerable", "List");
            }

            // Only Lookup and Collection relationship properties are supported; any other kind
            // throws NotSupportedException.
            switch (prop.PropertyType)
            {
                case PropertyType.Lookup:
                    return prop.EntityReturnType.Name;
                case PropertyType.Collection:
                    return "List<" + prop.EntityReturnType.Name + ">";
                default:
                    throw new NotSupportedException();
            }
        }

        string GetPropertyType(Schemas.primitive prop)
        {
            if (prop.type == null)
            {
                return "Unknown";
            }
            // Non-nullable types, and any type whose text contains "string", are returned as
            // written.
            if (!prop.nullable || prop.type.Contains("string"))
            {
                return prop.type;
            }
            // For generic types, "?" is inserted before every ">". For example, "List<int>"
            // becomes "List<int?>".
            if (prop.type.Contains(">"))
            {
                return prop.type.Replace(">", "?>");
            }
            // Any other nullable type gets "?" appended, so "int" becomes "int?".
            return prop.type + "?";
        }

        /// <summary>
        /// Filled from the DiffResult current at first use and cleared each time DiffResult is
        /// set. ToDictionary throws ArgumentException if two entities share a label.
        /// </summary>
        private Dictionary<string, string> labelToEntityTranslation = null;

        string GetPropertyType(Schemas.relationship relation, Schemas.nodeReference prop)
        {
            if (labelToEntityTranslation == null)
            {
                labelToEntityTranslation = DiffResult.XmlModel.entities.entity.ToDictionary(key => key.label, value => value.name);
            }
            string label;
            // The element's local name says which end of the relationship this reference
            // describes. Only "source" and "target" are handled; any other name throws.
            switch (prop.Untyped.Name.LocalName)
            {
                case "source":
                    // When the relationship has no source element, the first label in the
                    // dictionary stands in. If the model has no entities at all, First throws
                    // InvalidOperationException.
                    label = relation.source?.label ?? labelToEntityTranslation.Keys.First();
                    break;
                case "target":
                    label = relation.target?.label ?? labelToEntityTranslation.Keys.First();
                    break;
                default:
                    throw new NotImplementedException();
            }

            // A label with no matching entity gives an empty type, so GetPropertyText shows "() "
            // followed by the name.
            if (!labelToEntityTranslation.ContainsKey(label))
            {
                return string.Empty;
            }

            // The same label lookup is wrapped by the reference type. For an entity named Person,
            // "Lookup" gives "Person", "Collection" gives "List<Person>", and any other type text
            // gives "Unknown<Person>".
            switch (prop.type)
            {
                case "Lookup":
                    return labelToEntityTranslation[label];
                case "Collection":
                    return "List<" + labelToEntityTranslation[label] + ">";
                default:
                    return "Unknown<" + labelToEntityTranslation[label] + ">";
            }
        }

        /// <summary>
        /// The row count changes with the checkbox, so the layout is redone after the rebuild.
        /// </summary>
        private void cbHideUnchanged_CheckedChanged(object sender, EventArgs e)
        {
            UpdateUI();
            DoLayout();
        }
        private void ModelComparisonControl_Resize(object sender, EventArgs e)
        {
            DoLayout();
        }

        public event EventHandler SaveMappings;
        private void btnSaveMapping_Click(object sender, EventArgs e)
        {
            // Requires DiffResult to be set; a null result throws here. SaveMappings is raised
            // only after the save returns.
            DiffResult.SaveMapping(StoragePath);
            OnSaveMappings(new EventArgs());
        }

        private void btnSync_Click(object sender, EventArgs e)
        {
            // Syncing also raises SaveMappings, then confirms with a message, then rebuilds the
            // grids from the updated result.
            DiffResult.SyncDatastoreToXml(StoragePath);
            OnSaveMappings(new EventArgs());
            
            MessageBox.Show("Sync Completed", "Sync Completed", MessageBoxButtons.OK, MessageBoxIcon.Information);

            this.UpdateUI();
        }
        private void btnPreviewScript_Click(object sender, EventArgs e)
        {
            // These counts only decide whether anything at all is selected; Union's de-duplication
            // does not affect that zero test. Unchanged items never carry a choice because their
            // action cell is plain text.
            int entityCount = DiffResult.AddedEntities.Where(x => x.ShouldSynchronize).Union(DiffResult.RemovedEntities.Where(x => x.ShouldSynchronize))
                .Union(DiffResult.ChangedEntities.Where(x => x.ShouldSynchronize)).Count();

            // Property choices are counted only under changed entities. For example, one ticked
            // property on a changed entity gives propertyCount 1, and the preview opens even if no
            // entity is ticked.
            int propertyCount = DiffResult.ChangedEntities.SelectMany(x => x.AddedProperties.Where(y => y.ShouldSynchronize))
                .Union(DiffResult.ChangedEntities.SelectMany(x => x.RemovedProperties.Where(y => y.ShouldSynchronize)))
                .Union(DiffResult.ChangedEntities.SelectMany(x => x.ChangedProperties.Where(y => y.ShouldSynchronize))).Count();


            int relationshipCount = DiffResult.AddedRelationships.Where(x => x.ShouldSynchronize).Union(DiffResult.RemovedRelationships.Where(x => x.ShouldSynchronize))
                .Union(DiffResult.ChangedRelationships.Where(x => x.ShouldSynchronize)).Count();

            int staticDataEntityCount = DiffResult.AddedStaticData.Where(x => x.ShouldSynchronize).Union(DiffResult.RemovedStaticData.Where(x => x.ShouldSynchronize))
                .Union(DiffResult.ChangedStaticData.Where(x => x.ShouldSynchronize)).Count();

            // Record choices are counted only under changed static data entities. Relationship
            // property choices are not counted anywhere here.
            int staticDataValuesCount = DiffResult.ChangedStaticData.SelectMany(x => x.AddedStaticData.Where(y => y.ShouldSynchronize))
                .Union(DiffResult.ChangedStaticData.SelectMany(x => x.ChangedStaticData.Where(y => y.ShouldSynchronize)))
                .Union(DiffResult.ChangedStaticData.SelectMany(x => x.RemovedStaticData.Where(y => y.ShouldSynchronize))).Count();

            // With nothing selected the script generator is never run, and the user only sees this
            // message.
            if (entityCount + propertyCount + relationshipCount + staticDataEntityCount + staticDataValuesCount == 0)
            {
                MessageBox.Show("Please select an item to synchronize", "No Item Selected", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // The preview window is shown modelessly, so each click opens another window.
            PreviewScript previewScript = new PreviewScript();
            Diff2CSharp scriptText = new Diff2CSharp();
            scriptText.ModelComparison = DiffResult;
            scriptText.DatastoreModelClassName = ScriptProperty.ClassName;
            scriptText.DatastoreModelNamespace = ScriptProperty.Namespace;
            scriptText.ScriptVersionMajor = ScriptProperty.Major;
            scriptText.ScriptVersionMinor = ScriptProperty.Minor;
            scriptText.ScriptVersionPatch = ScriptProperty.Patch;

            previewScript.SetScriptText(scriptText.TransformText());
            // For example, Major 1, Minor 2 and Patch 3 give the file name
            // "ScriptVersion1.2.3.cs".
            previewScript.ScriptVersion = string.Format("ScriptVersion{0}.{1}.{2}.cs", ScriptProperty.Major, ScriptProperty.Minor, ScriptProperty.Patch);
            previewScript.Show();
        }
        private void ModelComparisonControl_Load(object sender, EventArgs e)
        {
            DoLayout();
        }

        /// <summary>
        /// Hiding a grid lets the top-down flow panel close the gap beneath its header.
        /// </summary>
        private void headerEntities_Toggle(object sender, EventArgs e)
        {
            sgEntities.Visible = headerEntities.Expanded;
        }
        private void headerRelations_Toggle(object sender, EventArgs e)
        {
            sgRelations.Visible = headerRelations.Expanded;
        }
        private void headerStaticData_Toggle(object sender, EventArgs e)
        {
            sgStaticData.Visible = headerStaticData.Expanded;
        }

        /// <summary>
        /// Bulk choices cover added, changed and removed entities; unchanged entities are never
        /// touched. Toggle flips each entity's own flag instead of setting one value for all.
        /// </summary>
        private void headerEntities_ActionMenuItem(object sender, ActionMenuEventArgs e)
        {
            switch (e.Action)
            {
                case HeaderControl.SynchronizationAction.SynchronizeAll:
                    // Union drops repeats, so an entity that appears in more than one list is set
                    // only once.
                    foreach (var entity in DiffResult.AddedEntities.Union(DiffResult.ChangedEntities).Union(DiffResult.RemovedEntities))
                    {
                        entity.ShouldSynchronize = true;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeNone:
                    foreach (var entity in DiffResult.AddedEntities.Union(DiffResult.ChangedEntities).Union(DiffResult.RemovedEntities))
                    {
                        entity.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.ToggleSynchronization:
                    foreach (var entity in DiffResult.AddedEntities.Union(DiffResult.ChangedEntities).Union(DiffResult.RemovedEntities))
                    {
                        entity.ShouldSynchronize = !entity.ShouldSynchronize;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeNewItemsOnly:
                    foreach (var entity in DiffResult.AddedEntities)
                    {
                        entity.ShouldSynchronize = true;
                    }
                    foreach (var entity in DiffResult.ChangedEntities.Union(DiffResult.RemovedEntities))
                    {
                        entity.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeUpdatedItemsOnly:
                    foreach (var entity in DiffResult.ChangedEntities)
                    {
                        entity.ShouldSynchronize = true;
                    }
                    foreach (var entity in DiffResult.AddedEntities.Union(DiffResult.RemovedEntities))
                    {
                        entity.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeRemovedItemsOnly:
                    foreach (var entity in DiffResult.RemovedEntities)
                    {
                        entity.ShouldSynchronize = true;
                    }
                    foreach (var entity in DiffResult.AddedEntities.Union(DiffResult.ChangedEntities))
                    {
                        entity.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                default:
                    // Any action added to SynchronizationAction must be handled in all three
                    // header handlers, or selecting it throws.
                    throw new NotImplementedException();
            }
        }
        private void headerRelations_ActionMenuItem(object sender, ActionMenuEventArgs e)
        {
            switch (e.Action)
            {
                case HeaderControl.SynchronizationAction.SynchronizeAll:
                    foreach (var relation in DiffResult.AddedRelationships.Union(DiffResult.ChangedRelationships).Union(DiffResult.RemovedRelationships))
                    {
                        relation.ShouldSynchronize = true;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeNone:
                    foreach (var relation in DiffResult.AddedRelationships.Union(DiffResult.ChangedRelationships).Union(DiffResult.RemovedRelationships))
                    {
                        relation.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.ToggleSynchronization:
                    foreach (var relation in DiffResult.AddedRelationships.Union(DiffResult.ChangedRelationships).Union(DiffResult.RemovedRelationships))
                    {
                        relation.ShouldSynchronize = !relation.ShouldSynchronize;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeNewItemsOnly:
                    foreach (var relation in DiffResult.AddedRelationships)
                    {
                        relation.ShouldSynchronize = true;
                    }
                    foreach (var relation in DiffResult.ChangedRelationships.Union(DiffResult.RemovedRelationships))
                    {
                        relation.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeUpdatedItemsOnly:
                    foreach (var relation in DiffResult.ChangedRelationships)
                    {
                        relation.ShouldSynchronize = true;
                    }
                    foreach (var relation in DiffResult.AddedRelationships.Union(DiffResult.RemovedRelationships))
                    {
                        relation.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeRemovedItemsOnly:
                    foreach (var relation in DiffResult.RemovedRelationships)
                    {
                        relation.ShouldSynchronize = true;
                    }
                    foreach (var relation in DiffResult.AddedRelationships.Union(DiffResult.ChangedRelationships))
                    {
                        relation.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        private void headerStaticData_ActionMenuItem(object sender, ActionMenuEventArgs e)
        {
            switch (e.Action)
            {
                case HeaderControl.SynchronizationAction.SynchronizeAll:
                    // Only SynchronizeAll cascades down to static data records and their fields.
                    // The other actions set just the entity-level flag and leave record and field
                    // flags as they were.
                    foreach (var staticData in DiffResult.AddedStaticData.Union(DiffResult.ChangedStaticData).Union(DiffResult.RemovedStaticData))
                    {
                        staticData.ShouldSynchronize = true;
                        foreach (var staticDataRecord in staticData.AddedStaticData.Union(staticData.ChangedStaticData).Union(staticData.RemovedStaticData))
                        {
                            staticDataRecord.ShouldSynchronize = true;
                            foreach (var staticDataField in staticDataRecord.AddedRecordProperty.Union(staticDataRecord.ChangedRecordProperty).Union(staticDataRecord.RemovedRecordProperty))
                            {
                                staticDataField.ShouldSynchronize = true;
                            }
                        }
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeNone:
                    foreach (var staticData in DiffResult.AddedStaticData.Union(DiffResult.ChangedStaticData).Union(DiffResult.RemovedStaticData))
                    {
                        staticData.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.ToggleSynchronization:
                    foreach (var staticData in DiffResult.AddedStaticData.Union(DiffResult.ChangedStaticData).Union(DiffResult.RemovedStaticData))
                    {
                        staticData.ShouldSynchronize = !staticData.ShouldSynchronize;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeNewItemsOnly:
                    foreach (var staticData in DiffResult.AddedStaticData)
                    {
                        staticData.ShouldSynchronize = true;
                    }
                    foreach (var staticData in DiffResult.ChangedStaticData.Union(DiffResult.RemovedStaticData))
                    {
                        staticData.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeUpdatedItemsOnly:
                    foreach (var staticData in DiffResult.ChangedStaticData)
                    {
                        staticData.ShouldSynchronize = true;
                    }
                    foreach (var staticData in DiffResult.AddedStaticData.Union(DiffResult.RemovedStaticData))
                    {
                        staticData.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                case HeaderControl.SynchronizationAction.SynchronizeRemovedItemsOnly:
                    foreach (var staticData in DiffResult.RemovedStaticData)
                    {
                        staticData.ShouldSynchronize = true;
                    }
                    foreach (var staticData in DiffResult.AddedStaticData.Union(DiffResult.ChangedStaticData))
                    {
                        staticData.ShouldSynchronize = false;
                    }
                    UpdateUI();
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Left means rollback and offers Sync; Right means future model and offers Preview Script.
        /// Column 3 gets a new header built through GetHeader, so sorting stays disabled on it.
        /// </summary>
        private void directionControl1_DirectionChanged(object sender, EventArgs e)
        {
            // The button about to be shown takes the place of the one shown so far, because a
            // hidden button is not moved when the panel is resized.
            btnSync.Location = btnPreviewScript.Location = (btnSync.Visible ? btnSync : btnPreviewScript).Location;
            btnSync.Visible = false;
            btnPreviewScript.Visible = false;
            string direction = this.directionControl1.Direction == DirectionControl.DirectionEnum.Left ? DIRECTION_LEFT_COLUMN_NAME : DIRECTION_RIGHT_COLUMN_NAME;
            btnSync.Visible = this.directionControl1.Direction == DirectionControl.DirectionEnum.Left;
            btnPreviewScript.Visible = this.directionControl1.Direction == DirectionControl.DirectionEnum.Right;

            // entities
            {
                sgEntitiesHeader3 = GetHeader(direction, 'l');
                sgEntities[0, 3] = sgEntitiesHeader3;
                sgEntities.Invalidate();
            }

            //relations
            {
                sgRelationsHeader3 = GetHeader(direction, 'l');
                sgRelations[0, 3] = sgRelationsHeader3;
                sgRelations.Invalidate();
            }
            //static data
            {
                sgStaticDataHeader3 = GetHeader(direction, 'l');
                sgStaticData[0, 3] = sgStaticDataHeader3;
                sgStaticData.Invalidate();
            }
        }
        private List<string> GetStaticDataDisplayValues(IReadOnlyList<StaticDataComparison> staticData)
        {
            List<string> results = new List<string>();
            foreach (StaticDataComparison previous in staticData)
            {
                results.Add(GetStaticDataDisplayValue(previous));
            }
            return results;
        }

        /// <summary>
        /// Builds the "uid (name)" text that both labels a static data record and identifies it
        /// when the user maps records by picking from a drop-down. When ChangedTo is null the
        /// record only exists on the previous side, so both values are read from the stored entity.
        /// Otherwise they are read from the edited XML record.
        /// </summary>
        private string GetStaticDataDisplayValue(StaticDataComparison item)
        {
            IReadOnlyDictionary<string, object> p;
            string nameValue, uidValue;

            if (item.ChangedTo == null)
            {
                string uidName = item.Previous.GetEntity().Key.Name;
                // Picks the first preferred name, in file order, that matches a string property of
                // the entity, ignoring case. The order of entries in PreferredPropertyNames.xml
                // therefore decides which name is shown when an entity has more than one
                // candidate.
                string nameName = PreferredPropertyNames.FirstOrDefault(name =>
                    item.Previous.GetEntity().GetPropertiesOfBaseTypesAndSelf().Any(i => i.SystemReturnType == typeof(string) && i.Name.ToLowerInvariant() == name.ToLowerInvariant()));

                p = item.Previous.GetDynamicEntityValues();
                // The indexer throws KeyNotFoundException if the entity's key property is absent
                // from the dynamic values. A present but null value is shown as "<NULL>".
                uidValue = p[uidName]?.ToString() ?? "<NULL>";


                if (nameName == null)
                {
                    nameValue = "<NO PROPERTY>";
                }
                else
                {
                    p.TryGetValue(nameName, out var value);
                    nameValue = value == null ? "<NULL>" : value.ToString();
                }
            }
            else
            {
                uidValue = item.ChangedTo.Key?.value ?? "<NULL>";
                // On the edited side a property counts as a string only when its primitive type
                // text is exactly "string". Each call reads PreferredPropertyNames again, which
                // loads the XML file from disk.
                string nameName = PreferredPropertyNames.FirstOrDefault(name => item.ChangedTo.property.Any(i => i.Primitive?.type == "string" && i.Primitive?.name.ToLowerInvariant() == name.ToLowerInvariant()));
                if (nameName == null)
                {
                    nameValue = "<NO PROPERTY>";
                }
                else
                {
                    // A record with uid 7 and a preferred name value of Red is shown as "7 (Red)".
                    // If the entity has no preferred property, it is shown as "7 (<NO PROPERTY>)".
                    nameValue = item.ChangedTo.property.FirstOrDefault(x => x.Primitive.name == nameName)?.value ?? "<NULL>";
                }
            }


            return uidValue + " (" + nameValue + ")";
        }
        /// <summary>
        /// Sets the display option for one static data item and rebuilds. The drop-down only offers
        /// the two known texts.
        /// </summary>
        private void SetDisplayOptionValue(string text, StaticDataEntityComparison item)
        {
            switch (text)
            {
                case ALL_FIELDS:
                    item.SelectedOption = ALL_FIELDS;
                    UpdateUI();
                    break;
                case UID_NAME:
                    item.SelectedOption = UID_NAME;
                    UpdateUI();
                    break;
                // Not reachable from the option drop-down, which only lists the two texts above.
                default:
                    item.SelectedOption = ALL_FIELDS;
                    break;
            }
        }

        /// <summary>
        /// Raised after a mapping save and after a sync.
        /// </summary>
        protected void OnSaveMappings(EventArgs args)
        {
            if (SaveMappings != null)
            {
                SaveMappings(this, args);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The order in which controls are added to flContainer sets their top-to-bottom order.
        /// cbHideUnchanged starts checked, so unchanged items are hidden at first. FixedRows = 1
        /// keeps the header row in place.
        /// </summary>
        private void InitializeComponent()
        {
            this.sgEntities = new SourceGrid.Grid();
            this.sgRelations = new SourceGrid.Grid();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.btnSync = new System.Windows.Forms.Button();
            this.btnSaveMapping = new System.Windows.Forms.Button();
            this.btnPreviewScript = new System.Windows.Forms.Button();
            this.cbHideUnchanged = new System.Windows.Forms.CheckBox();
            this.flContainer = new System.Windows.Forms.FlowLayoutPanel();
            this.sgStaticData = new SourceGrid.Grid();
            this.directionControl1 = new Blueprint41.Modeller.Compare.DirectionControl();
            this.headerEntities = new Blueprint41.Modeller.Compare.HeaderControl();
            this.headerRelations = new Blueprint41.Modeller.Compare.HeaderControl();
            this.headerStaticData = new Blueprint41.Modeller.Compare.HeaderControl();
            this.pnlBottom.SuspendLayout();
            this.flContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // sgEntities
            // 
            this.sgEntities.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.sgEntities.EnableSort = true;
            this.sgEntities.FixedRows = 1;
            this.sgEntities.Location = new System.Drawing.Point(3, 108);
            this.sgEntities.Name = "sgEntities";
            this.sgEntities.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.sgEntities.RowsCount = 1;
            this.sgEntities.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.sgEntities.Size = new System.Drawing.Size(827, 103);
            this.sgEntities.TabIndex = 3;
            this.sgEntities.TabStop = true;
            this.sgEntities.ToolTipText = "";
            // 
            // sgRelations
            // 
            this.sgRelations.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.sgRelations.EnableSort = true;
            this.sgRelations.FixedRows = 1;
            this.sgRelations.Location = new System.Drawing.Point(3, 252);
            this.sgRelations.Name = "sgRelations";
            this.sgRelations.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.sgRelations.RowsCount = 1;
            this.sgRelations.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.sgRelations.Size = new System.Drawing.Size(827, 100);
            this.sgRelations.TabIndex = 0;
            this.sgRelations.TabStop = true;
            this.sgRelations.ToolTipText = "";
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.btnSync);
            this.pnlBottom.Controls.Add(this.btnSaveMapping);
            this.pnlBottom.Controls.Add(this.btnPreviewScript);
            this.pnlBottom.Controls.Add(this.cbHideUnchanged);
            this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlBottom.Location = new System.Drawing.Point(0, 558);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(843, 25);
            this.pnlBottom.TabIndex = 2;
            // 
            // btnSync
            //
            this.btnSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSync.Location = new System.Drawing.Point(734, 1);
            this.btnSync.Name = "btnSync";
            this.btnSync.Size = new System.Drawing.Size(93, 23);
            this.btnSync.TabIndex = 3;
            this.btnSync.Text = "Sync";
            this.btnSync.UseVisualStyleBackColor = true;
            this.btnSync.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // btnSaveMapping
            //
            this.btnSaveMapping.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveMapping.Location = new System.Drawing.Point(640, 1);
            this.btnSaveMapping.Name = "btnSaveMapping";
            this.btnSaveMapping.Size = new System.Drawing.Size(88, 23);
            this.btnSaveMapping.TabIndex = 2;
            this.btnSaveMapping.Text = "Save Mapping";
            this.btnSaveMapping.UseVisualStyleBackColor = true;
            this.btnSaveMapping.Click += new System.EventHandler(this.btnSaveMapping_Click);
            // 
            // btnPreviewScript
            // 
            this.btnPreviewScript.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPreviewScript.Location = new System.Drawing.Point(734, 1);
            this.btnPreviewScript.Name = "btnPreviewScript";
            this.btnPreviewScript.Size = new System.Drawing.Size(93, 23);
            this.btnPreviewScript.TabIndex = 1;
            this.btnPreviewScript.Text = "Preview Script";
            this.btnPreviewScript.UseVisualStyleBackColor = true;
            this.btnPreviewScript.Click += new System.EventHandler(this.btnPreviewScript_Click);
            // 
            // cbHideUnchanged
            // 
            this.cbHideUnchanged.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbHideUnchanged.AutoSize = true;
            this.cbHideUnchanged.Checked = true;
            this.cbHideUnchanged.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbHideUnchanged.Location = new System.Drawing.Point(7, 4);
            this.cbHideUnchanged.Name = "cbHideUnchanged";
            this.cbHideUnchanged.Size = new System.Drawing.Size(212, 17);
            this.cbHideUnchanged.TabIndex = 0;
            this.cbHideUnchanged.Text = "Hide items that are not changed";
            this.cbHideUnchanged.UseVisualStyleBackColor = true;
            this.cbHideUnchanged.CheckedChanged += new System.EventHandler(this.cbHideUnchanged_CheckedChanged);
            // 
            // flContainer
            //
            this.flContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flContainer.Controls.Add(this.directionControl1);
            this.flContainer.Controls.Add(this.headerEntities);
            this.flContainer.Controls.Add(this.sgEntities);
            this.flContainer.Controls.Add(this.headerRelations);
            this.flContainer.Controls.Add(this.sgRelations);
            this.flContainer.Controls.Add(this.headerStaticData);
            this.flContainer.Controls.Add(this.sgStaticData);
            this.flContainer.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flContainer.Location = new System.Drawing.Point(0, 0);
            this.flContainer.Name = "flContainer";
            this.flContainer.Size = new System.Drawing.Size(843, 556);
            this.flContainer.TabIndex = 4;
            this.flContainer.WrapContents = false;
            // 
            // sgStaticData
            // 
            this.sgStaticData.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.sgStaticData.EnableSort = true;
            this.sgStaticData.FixedRows = 1;
            this.sgStaticData.Location = new System.Drawing.Point(3, 393);
            this.sgStaticData.Name = "sgStaticData";
            this.sgStaticData.OptimizeMode = SourceGrid.CellOptimizeMode.ForRows;
            this.sgStaticData.RowsCount = 1;
            this.sgStaticData.SelectionMode = SourceGrid.GridSelectionMode.Row;
            this.sgStaticData.Size = new System.Drawing.Size(827, 100);
            this.sgStaticData.TabIndex = 4;
            this.sgStaticData.TabStop = true;
            this.sgStaticData.ToolTipText = "";
            // 
            // directionControl1
            //
            this.directionControl1.Direction = Blueprint41.Modeller.Compare.DirectionControl.DirectionEnum.Right;
            this.directionControl1.Location = new System.Drawing.Point(0, 0);
            this.directionControl1.Margin = new System.Windows.Forms.Padding(0);
            this.directionControl1.Name = "directionControl1";
            this.directionControl1.Size = new System.Drawing.Size(827, 70);
            this.directionControl1.TabIndex = 6;
            this.directionControl1.DirectionChanged += new System.EventHandler(this.directionControl1_DirectionChanged);
            // 
            // headerEntities
            //
            this.headerEntities.Caption = "Entities";
            this.headerEntities.Expanded = true;
            this.headerEntities.Location = new System.Drawing.Point(3, 73);
            this.headerEntities.Name = "headerEntities";
            this.headerEntities.Size = new System.Drawing.Size(827, 29);
            this.headerEntities.TabIndex = 4;
            this.headerEntities.Toggle += new System.EventHandler(this.headerEntities_Toggle);
            this.headerEntities.ActionMenuItem += new System.EventHandler<Blueprint41.Modeller.Compare.ActionMenuEventArgs>(this.headerEntities_ActionMenuItem);
            // 
            // headerRelations
            // 
            this.headerRelations.Caption = "Relationships";
            this.headerRelations.Expanded = true;
            this.headerRelations.Location = new System.Drawing.Point(3, 217);
            this.headerRelations.Name = "headerRelations";
            this.headerRelations.Size = new System.Drawing.Size(827, 29);
            this.headerRelations.TabIndex = 4;
            this.headerRelations.Toggle += new System.EventHandler(this.headerRelations_Toggle);
            this.headerRelations.ActionMenuItem += new System.EventHandler<Blueprint41.Modeller.Compare.ActionMenuEventArgs>(this.headerRelations_ActionMenuItem);
            // 
            // headerStaticData
            // 
            this.headerStaticData.Caption = "StaticData";
            this.headerStaticData.Expanded = true;
            this.headerStaticData.Location = new System.Drawing.Point(3, 358);
            this.headerStaticData.Name = "headerStaticData";
            this.headerStaticData.Size = new System.Drawing.Size(827, 29);
            this.headerStaticData.TabIndex = 5;
            this.headerStaticData.Toggle += new System.EventHandler(this.headerStaticData_Toggle);
            this.headerStaticData.ActionMenuItem += new System.EventHandler<Blueprint41.Modeller.Compare.ActionMenuEventArgs>(this.headerStaticData_ActionMenuItem);
            // 
            // ModelComparisonControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.flContainer);
            this.Controls.Add(this.pnlBottom);
            this.Name = "ModelComparisonControl";
            this.Size = new System.Drawing.Size(843, 583);
            this.Load += new System.EventHandler(this.ModelComparisonControl_Load);
            this.Resize += new System.EventHandler(this.ModelComparisonControl_Resize);
            this.pnlBottom.ResumeLayout(false);
            this.pnlBottom.PerformLayout();
            this.flContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        private System.ComponentModel.IContainer components = null;
        private Grid sgEntities;
        private Grid sgRelations;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.CheckBox cbHideUnchanged;
        private System.Windows.Forms.Button btnSaveMapping;
        private System.Windows.Forms.Button btnPreviewScript;
        private System.Windows.Forms.FlowLayoutPanel flContainer;
        private HeaderControl headerRelations;
        private HeaderControl headerEntities;
        private HeaderControl headerStaticData;
        private DirectionControl directionControl1;
        private Grid sgStaticData;
        private System.Windows.Forms.Button btnSync;
    }
}
