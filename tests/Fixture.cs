/*
 * Shared helpers for the xunit tests. They find the repository root, give each test its own
 * temporary copy of the sample XML, build the sample code model and compare the two. Other helpers
 * act like a user on WinForms and SourceGrid controls: they reach private fields and methods
 * through reflection, and they close modal boxes while keeping their text. Column and Row skip
 * header row 0, so a row number from Row can go straight to Click or Pick. Parallel runs are
 * turned off because Closing scans the whole Application.OpenForms list, and the tests also share
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Blueprint41;
using Blueprint41.Modeller.Compare;
using SourceGrid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Fixture
    {
        public static string Root
        {
            get
            {
                // Starts at the test binaries' folder and climbs one parent at a time until a
                // folder holds Compare.slnx.
                string directory = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(directory, "Compare.slnx")))
                    directory = Path.GetDirectoryName(directory);
                return directory;
            }
        }

        /// <summary>
        /// Searches every folder under the stub's bin for SampleModel.dll and takes the first hit,
        /// whatever build configuration produced it; First throws if the stub was never built.
        /// </summary>
        public static string SampleDll => Directory.GetFiles(Path.Combine(Root, "stubs", "SampleModel", "bin"), "SampleModel.dll", SearchOption.AllDirectories).First();

        public static string XmlCopy()
        {
            // A Guid file name lets each test edit its own copy and leaves the stub untouched.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.Copy(Path.Combine(Root, "stubs", "sample.xml"), path);
            return path;
        }

        public static DatastoreModel Model()
        {
            DatastoreModel model = new Sample.SampleModel();
            model.Execute();
            return model;
        }

        public static ModelComparison Compare(string path, DatastoreModel model = null)
        {
            // The XML is loaded again on each call, so edits to the file show in the next
            // comparison; a null model means a freshly built sample model is used.
            return new ModelComparison(Blueprint41.Modeller.Schemas.modeller.Load(path), model ?? Model());
        }

        /// <summary>
        /// Runs the action, closing each message box it opens; gives the boxes' texts.
        /// </summary>
        public static List<string> Closing(Action action)
        {
            List<string> captions = new List<string>();
            // A WinForms timer ticks on the UI thread, so it keeps firing inside the modal loop
            // that a message box runs while action blocks; the using block stops it once action
            // returns.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot first, because Close removes the form from OpenForms
                    // while the loop runs.
                    foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                    {
                        // Uses the private msgbox_text field when the form has one; otherwise, or
                        // when it holds null, uses the window title.
                        captions.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) ?? form.Text);
                        form.Close();
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        public static T Get<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] arguments)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, arguments);
        }

        /// <summary>
        /// Clicks the middle of a grid cell, as the mouse would.
        /// </summary>
        public static void Click(Grid grid, int row, int column)
        {
            System.Drawing.Rectangle bounds = (System.Drawing.Rectangle)Call(grid, "GetCellRectangle", row, column);
            // Aims at the cell centre: a cell at X=100 with Width=40 is clicked at x=120.
            Call(grid, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
        }

        /// <summary>
        /// Clicks a drop-down cell and picks an entry from the editor it shows.
        /// </summary>
        public static void Pick(Grid grid, int row, int column, string entry)
        {
            // The click opens the cell's editor, so its combo box exists before an entry is
            // selected.
            Click(grid, row, column);
            ((SourceGrid.Cells.Editors.ComboBox)grid[row, column].Editor).Control.SelectedItem = entry;
        }

        /// <summary>
        /// Opens a section header's Actions menu and clicks one of its items with the mouse.
        /// </summary>
        public static void Action(Blueprint41.Modeller.Compare.HeaderControl header, string item)
        {
            Get<Button>(header, "mBtnAction").PerformClick();
            ContextMenuStrip menu = Get<ContextMenuStrip>(header, "cmsActions");
            System.Drawing.Rectangle bounds = menu.Items[item].Bounds;
            MouseEventArgs click = new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0);
            // Moving onto the item first makes it the current item, so the press and release that
            // follow land on it.
            Call(menu, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, click.X, click.Y, 0));
            Call(menu, "OnMouseDown", click);
            Call(menu, "OnMouseUp", click);
        }

        public static List<string> Column(Grid grid, int column)
        {
            // Rows 1 to RowsCount-1, so header row 0 is left out: RowsCount 5 gives four values.
            return Enumerable.Range(1, grid.RowsCount - 1).Select(row => (string)grid[row, column].Value).ToList();
        }

        public static int Row(Grid grid, int column, string value)
        {
            // Turns the list index back into a grid row; a value that is absent gives 0, the
            // header row.
            return Column(grid, column).IndexOf(value) + 1;
        }
    }
}
