/*
 * Drives the whole comparison screen. A 900x900 form holds a ModelComparisonControl that is filled
 * with a comparison of a private XML copy against the sample code model. The tests click cells,
 * pick combo entries and use the header menus, then read the three grids or the control's
 * DiffResult. Saving a mapping raises SaveMappings, and the handler answers by comparing the file
 * again, the way a host would reload it. xunit creates a new instance for each test, so each test
 * starts from a fresh file and form, and Dispose closes that form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Blueprint41.Modeller.Compare;
using SourceGrid;
using Xunit;

namespace Tests
{
    public class ScreenTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary copy, so edits, saved mappings and syncs never
        /// reach the stub.
        /// </summary>
        readonly string path = Fixture.XmlCopy();
        readonly Form form = new Form { Size = new System.Drawing.Size(900, 900) };
        readonly ModelComparisonControl control = new ModelComparisonControl { Dock = DockStyle.Fill };

        public ScreenTests()
        {
            form.Controls.Add(control);
            form.Show();
            control.StoragePath = path;
            // Replaces the comparison with one reloaded from the file the control has just
            // written, so the saved mappings must survive a reload.
            control.SaveMappings += (sender, e) => control.DiffResult = Fixture.Compare(path);
            control.DiffResult = Fixture.Compare(path);
        }

        public void Dispose()
        {
            form.Dispose();
        }

        Grid Entities => Fixture.Get<Grid>(control, "sgEntities");
        Grid Relations => Fixture.Get<Grid>(control, "sgRelations");
        Grid StaticData => Fixture.Get<Grid>(control, "sgStaticData");

        [Fact]
        public void CompareFillsTheThreeGridsGroupedByStatus()
        {
            // Column 0 has no title; clicking it expands or collapses a row, which the later tests
            // rely on.
            Assert.Equal(new[] { "", "Code", "Status", "Future Model", "Action" }, Enumerable.Range(0, 5).Select(i => (string)Entities[0, i].Value));
            // Rows come grouped by status in this order. A removed entity has no counterpart, so
            // its future-model cell shows "-".
            Assert.Equal(new[] { "Newly Added", "Changed (name, label)", "Changed (properties)", "Removed" }, Fixture.Column(Entities, 2));
            Assert.Equal(new[] { "Project", "Organisation", "Person", "-" }, Fixture.Column(Entities, 3));
            Assert.Equal(new[] { "-", "PERSON_WORKS_AT" }, Fixture.Column(Relations, 1));
            Assert.Equal(new[] { "Color" }, Fixture.Column(StaticData, 3));
            // The grid is sized to exactly the sum of its row heights, so all rows show without an
            // inner scroll.
            Assert.Equal(Entities.Rows.Sum(x => x.Height), Entities.Height);
        }

        [Fact]
        public void ExpandShowsPropertiesRelationEndsRecordsAndFields()
        {
            Fixture.Click(Entities, Fixture.Row(Entities, 3, "Person"), 0);
            // Person is the third data row, so its five child rows come right after it at list
            // positions 3 to 7; the "-" row ends the list.
            Assert.Equal(new[] { "(string) Phone", "(long?) Age", "(string) Name", "(string) Uid", "-" }, Fixture.Column(Entities, 3).Skip(3).Take(5));
            Fixture.Click(Entities, Fixture.Row(Entities, 3, "Person"), 0);
            // The second click collapses Person again and leaves the four top-level rows.
            Assert.Equal(4, Entities.RowsCount - 1);

            Fixture.Click(Relations, 1, 0);
            Assert.Equal(new[] { "PERSON_ASSIGNED_TO", "(List<Person>) Members", "(Project) Project" }, Fixture.Column(Relations, 3).Take(3));
            // Row 1 plus its two relation ends fill rows 1 to 3, so the next relation starts at
            // row 4.
            Fixture.Click(Relations, 4, 0);
            Assert.Equal(new[] { "(List<Person>) Employees", "(Company) Employer" }, Fixture.Column(Relations, 1).Skip(4));

            Fixture.Click(StaticData, 1, 0);
            // The row after Color holds the field chooser, which shows "Uid + Name" before any
            // choice is made; the records follow it.
            Assert.Equal(new[] { "Color", "Uid + Name", "4 (Yellow)", "-", "2 (Lime)" }, Fixture.Column(StaticData, 3));
            Fixture.Pick(StaticData, 2, 3, "All Fields");
            // The trailing space is part of the expected cell text.
            Assert.Contains("Green (Name) ", Fixture.Column(StaticData, 1));
            Assert.Contains("Lime (Name)", Fixture.Column(StaticData, 3));

            // A new comparison takes the entity names of its own XML model.
            File.WriteAllText(path, File.ReadAllText(path).Replace("name=\"Project\" label=\"Project\"", "name=\"Job\" label=\"Project\""));
            control.DiffResult = Fixture.Compare(path);
            Fixture.Click(Relations, 1, 0);
            // The click on row 1 has to expand again, so assigning the new comparison must rebuild
            // the grid with its rows collapsed.
            Assert.Equal("(Job) Project", Fixture.Column(Relations, 3)[2]);
        }

        [Fact]
        public void HideUnchangedHidesAndShowsUnchangedRows()
        {
            CheckBox hide = Fixture.Get<CheckBox>(control, "cbHideUnchanged");
            // The box starts checked; the default view in the first test has no Unchanged rows.
            hide.Checked = false;
            Assert.Contains("Unchanged", Fixture.Column(Entities, 2));
            Assert.Contains("PERSON_LIVES_IN", Fixture.Column(Relations, 1));
            Fixture.Click(StaticData, Fixture.Row(StaticData, 3, "Color"), 0);
            // The field chooser sits on the row just below Color once Color is expanded.
            Fixture.Pick(StaticData, Fixture.Row(StaticData, 3, "Color") + 1, 3, "All Fields");
            var rows = Enumerable.Range(1, StaticData.RowsCount - 1).Select(row => ((string)StaticData[row, 1].Value, (string)StaticData[row, 2].Value, (string)StaticData[row, 3].Value)).ToList();
            Assert.Contains(("1 (Red)", "Unchanged", "1 (Red)"), rows);
            Assert.Contains(("2 (Uid)", "Unchanged", "2 (Uid)"), rows);
            hide.Checked = true;
            Assert.DoesNotContain("Unchanged", Fixture.Column(Entities, 2));
        }

        [Fact]
        public void PickingANameMapsAndUnmapFromStatusUnmaps()
        {
            // Naming the code-side entity Invoice for the new row joins it with the removed
            // Invoice row, so four rows become three.
            Fixture.Pick(Entities, 1, 1, "Invoice");
            Assert.Equal(new[] { "Company", "Invoice", "Person" }, Fixture.Column(Entities, 1));
            // Unmap on row 2 splits the pair again: the new entity is back at the top with "-" and
            // Invoice returns as a separate row.
            Fixture.Pick(Entities, 2, 2, "Unmap");
            Assert.Equal(new[] { "-", "Company", "Person", "Invoice" }, Fixture.Column(Entities, 1));

            // Choosing the added relation as the future model of the removed one leaves a single
            // mapped row.
            Fixture.Pick(Relations, 2, 3, "PERSON_ASSIGNED_TO");
            Assert.Equal(new[] { "PERSON_WORKS_AT" }, Fixture.Column(Relations, 1));

            Fixture.Click(Entities, 3, 0);
            // With Person expanded at row 3, row 4 is its first property row; mapping it to Email
            // must also update the model behind the grid.
            Fixture.Pick(Entities, 4, 1, "Email");
            Assert.Contains("(String) Email", Fixture.Column(Entities, 1));
            Assert.Equal("Changed (name)", control.DiffResult.ChangedEntities.Single(x => x.Previous.Name == "Person").ChangedProperties.Single(x => x.Previous.Name == "Email").Status);
        }

        [Fact]
        public void SynchronizeChoicesPerRowAndFromTheActionsMenu()
        {
            // Row 4 is the removed entity; "-" in its Action column must clear its
            // ShouldSynchronize flag.
            Fixture.Pick(Entities, 4, 4, "-");
            Assert.False(control.DiffResult.RemovedEntities.Single().ShouldSynchronize);
            Assert.Equal("-", Fixture.Column(Entities, 4)[3]);

            HeaderControl header = Fixture.Get<HeaderControl>(control, "headerRelations");
            // Only added relations stay marked, and Toggle synchronization then inverts the mark
            // on each row.
            Fixture.Action(header, "synchronizeNewItemsOnly");
            Assert.Equal(new[] { "Synchronize", "-" }, Fixture.Column(Relations, 4));
            Fixture.Action(header, "toggleSynchronization");
            Assert.Equal(new[] { "-", "Synchronize" }, Fixture.Column(Relations, 4));
        }

        [Fact]
        public void HeaderAndDirectionSwitchWhatIsShown()
        {
            HeaderControl header = Fixture.Get<HeaderControl>(control, "headerEntities");
            Fixture.Get<Button>(header, "btnCollapseExpand").PerformClick();
            Assert.False(Entities.Visible);
            Fixture.Get<Button>(header, "btnCollapseExpand").PerformClick();
            Assert.True(Entities.Visible);

            // With Left as the direction the Action column reads Rollback, Sync is offered and
            // Preview Script is hidden.
            Fixture.Get<DirectionControl>(control, "directionControl1").Direction = DirectionControl.DirectionEnum.Left;
            Assert.Equal("Rollback", StaticData[0, 3].Value);
            Assert.True(Fixture.Get<Button>(control, "btnSync").Visible);
            Assert.False(Fixture.Get<Button>(control, "btnPreviewScript").Visible);
        }

        [Fact]
        public void SaveMappingWritesTheFileAndShowsTheSavedState()
        {
            Fixture.Pick(Entities, 1, 1, "Invoice");
            // The caption list proves that exactly one box was shown during the save.
            Assert.Equal(new[] { "Mapping Saved" }, Fixture.Closing(() => Fixture.Get<Button>(control, "btnSaveMapping").PerformClick()));
            // The mapping is written into the XML copy as a mappingGuid attribute.
            Assert.Contains("mappingGuid=\"11111111-0000-0000-0000-000000000004\"", File.ReadAllText(path));
            // The grid still shows the mapping after SaveMappings has reloaded the comparison from
            // the file.
            Assert.Equal(new[] { "Company", "Invoice", "Person" }, Fixture.Column(Entities, 1));
        }
    
        [Fact]
        public void PreviewScriptShowsTheScriptAndSavesItToTheOutputFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The setters store the dll path and output folder in the registry; the settings
            // control created next reads them, so the object itself is not kept.
            new RegistryStore { DatastoreModelDll = Fixture.SampleDll, OutputFolder = folder };
            control.ScriptProperty = new Blueprint41.Modeller.Compare.Controls.DatastoreSelectionAndSettings();

            Fixture.Get<Button>(control, "btnPreviewScript").PerformClick();
            Form preview = Application.OpenForms.OfType<Blueprint41.Modeller.Compare.Forms.PreviewScript>().Single();
            // The expected version 1.2.4 is the control's proposal, one patch above the stub's
            // latest script, which SettingsTests checks as Script_1_2_3.
            Assert.Contains("ScriptVersion1.2.4.cs", preview.Text);
            Assert.Contains("[Version(1, 2, 4)]", preview.Controls.OfType<TextBox>().Single().Text);

            string file = Path.Combine(folder, "ScriptVersion1.2.4.cs");
            // The preview form's only button saves the script to the output folder and reports the
            // full path in a message box.
            Assert.Equal(new[] { "Script saved to " + file }, Fixture.Closing(() => preview.Controls.OfType<Button>().Single().PerformClick()));
            Assert.Contains("RemoveEntity(\"Invoice\");", File.ReadAllText(file));
            preview.Dispose();
        }

        [Fact]
        public void PreviewScriptWithNothingMarkedOnlySaysSo()
        {
            foreach (string header in new[] { "headerEntities", "headerRelations", "headerStaticData" })
                Fixture.Action(Fixture.Get<HeaderControl>(control, header), "synchronizeNone");

            Assert.Equal(new[] { "Please select an item to synchronize" }, Fixture.Closing(() => Fixture.Get<Button>(control, "btnPreviewScript").PerformClick()));
            Assert.Empty(Application.OpenForms.OfType<Blueprint41.Modeller.Compare.Forms.PreviewScript>());
        }

        [Fact]
        public void SyncWritesTheMarkedCodeSideIntoTheXmlFile()
        {
            // Left sends marked differences from the code model into the XML file.
            Fixture.Get<DirectionControl>(control, "directionControl1").Direction = DirectionControl.DirectionEnum.Left;
            foreach (string header in new[] { "headerEntities", "headerRelations", "headerStaticData" })
                Fixture.Action(Fixture.Get<HeaderControl>(control, header), "synchronizeRemovedItemsOnly");
            // The comparison is kept so that it can be checked as replaced after the sync.
            ModelComparison before = control.DiffResult;
            // Besides the removed items, Person's one changed property and Color's one removed
            // record are marked by hand.
            before.ChangedEntities.Single(x => x.Previous.Name == "Person").ChangedProperties.Single().ShouldSynchronize = true;
            before.ChangedStaticData.Single().RemovedStaticData.Single().ShouldSynchronize = true;

            Assert.Equal(new[] { "Sync Completed" }, Fixture.Closing(() => Fixture.Get<Button>(control, "btnSync").PerformClick()));

            ModelComparison after = control.DiffResult;
            // Sync must finish with a new comparison made from the updated file.
            Assert.NotSame(before, after);
            Assert.Empty(after.RemovedEntities);
            Assert.Empty(after.RemovedRelationships.Concat(after.ChangedRelationships));
            Assert.Equal(new[] { "Project" }, after.AddedEntities.Select(x => x.ChangedTo.name));
            Assert.Equal(new[] { "PERSON_ASSIGNED_TO" }, after.AddedRelationships.Select(x => x.ChangedTo.name));
            Assert.Contains(after.ChangedEntities, x => x.Previous.Name == "Company");
            EntityComparison person = after.ChangedEntities.Single(x => x.Previous.Name == "Person");
            Assert.Equal(("Phone", "Email"), (person.AddedProperties.Single().ChangedTo.name, person.RemovedProperties.Single().Previous.Name));
            Assert.Empty(person.ChangedProperties);
            StaticDataEntityComparison color = after.ChangedStaticData.Single();
            // Only the marked removed record reached the XML, so the removed list is empty while
            // the added and changed records are left.
            Assert.Equal(("4", 0, "2"), (color.AddedStaticData.Single().ChangedTo.Key.value, color.RemovedStaticData.Count, color.ChangedStaticData.Single().ChangedTo.Key.value));
            Assert.Contains("name=\"Invoice\"", File.ReadAllText(path));
        }
    }
}
