/*
 * Tests the settings control that reads a datastore model dll and its stored settings from the
 * registry when it is constructed. The constructor deletes the ModelCompare registry tree, so each
 * test starts with no stored settings; false means a missing tree raises no error. Control writes
 * a dll path through RegistryStore and then builds a control, which loads that dll. Version and
 * Enabled read the three version spinners after a choice.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Blueprint41.Modeller.Compare;
using Blueprint41.Modeller.Compare.Controls;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ModelCompare", false);
        }

        static DatastoreSelectionAndSettings Control(string dll)
        {
            new RegistryStore().DatastoreModelDll = dll;
            // The path has to be stored before construction, because the control loads the dll
            // when it is created.
            return new DatastoreSelectionAndSettings();
        }

        static (decimal, decimal, decimal) Version(DatastoreSelectionAndSettings control, string choice)
        {
            Fixture.Get<ComboBox>(control, "cbScriptVersion").SelectedItem = choice;
            return (Fixture.Get<NumericUpDown>(control, "numericUpDownMajor").Value, Fixture.Get<NumericUpDown>(control, "numericUpDownMinor").Value, Fixture.Get<NumericUpDown>(control, "numericUpDownPatch").Value);
        }

        static string Enabled(DatastoreSelectionAndSettings control)
        {
            // One digit per spinner in Major, Minor, Patch order: "001" means only Patch can be
            // edited.
            return string.Concat(new[] { "numericUpDownMajor", "numericUpDownMinor", "numericUpDownPatch" }.Select(name => Fixture.Get<NumericUpDown>(control, name).Enabled ? "1" : "0"));
        }

        [Fact]
        public void ValidDllFillsNamespaceClassLatestScriptAndProposesVersions()
        {
            DatastoreSelectionAndSettings control = Control(Fixture.SampleDll);

            Assert.Equal(("Sample", "SampleModel"), (control.Namespace, control.ClassName));
            Assert.Equal("Script_1_2_3", Fixture.Get<Label>(control, "lblLatestUpgradeScript").Text);
            // From the latest script 1.2.3 the control proposes 1.2.4 and leaves only Patch
            // editable.
            Assert.Equal(((decimal)1, (decimal)2, (decimal)4), (control.Major, control.Minor, control.Patch));
            Assert.Equal("001", Enabled(control));
            // Major gives 2.0.0 and Minor gives 1.3.0, each unlocking only its own spinner; Custom
            // shows 1.2.3 and unlocks all three.
            Assert.Equal((2m, 0m, 0m), Version(control, "Major"));
            Assert.Equal("100", Enabled(control));
            Assert.Equal((1m, 3m, 0m), Version(control, "Minor"));
            Assert.Equal("010", Enabled(control));
            Assert.Equal((1m, 2m, 3m), Version(control, "Custom"));
            Assert.Equal("111", Enabled(control));
        }

        [Fact]
        public void DllWithoutPdbOrWithoutModelClassIsRefused()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string dll = Path.Combine(folder, "SampleModel.dll");
            // The dll is copied without its pdb, so loading it must report the missing pdb file by
            // its full path.
            File.Copy(Fixture.SampleDll, dll);

            Assert.Equal(new[] { "File '" + Path.ChangeExtension(dll, "pdb") + "' not found." }, Fixture.Closing(() => Control(dll)));
            // The Blueprint41 assembly loads, but it is refused because it holds no model class.
            Assert.Equal(new[] { "Please choose a valid datastore dll." }, Fixture.Closing(() => Control(typeof(Blueprint41.DatastoreModel).Assembly.Location)));
        }

        [Fact]
        public void StoreInProjectFolderUsesTheFolderWithTheProjectFile()
        {
            new RegistryStore().OutputFolder = "/tmp";
            DatastoreSelectionAndSettings control = Control(Fixture.SampleDll);
            TextBox output = Fixture.Get<TextBox>(control, "txtOutputDirectory");
            CheckBox store = Fixture.Get<CheckBox>(control, "checkBoxStore");

            // Cancelled dialogs keep the chosen dll and output folder.
            Fixture.Closing(() => Fixture.Call(control, "BrowseFile"));
            Fixture.Closing(() => Fixture.Call(control, "BrowseFolder"));
            store.Checked = true;
            // Checking the box points the output at the folder that holds the sample project and
            // disables browsing.
            Assert.Equal((Path.Combine(Fixture.Root, "stubs", "SampleModel"), false), (output.Text, Fixture.Get<Button>(control, "btnBrowseFolder").Enabled));
            store.Checked = false;
            // Unchecking it brings back the stored folder and enables browsing again.
            Assert.Equal(("/tmp", true), (output.Text, Fixture.Get<Button>(control, "btnBrowseFolder").Enabled));
        }

        [Fact]
        public void SavedSettingsComeBackInANewControl()
        {
            DatastoreSelectionAndSettings control = Control(Fixture.SampleDll);
            Fixture.Get<TextBox>(control, "txtOutputDirectory").Text = "/tmp/scripts";
            // Writes the control's current values to the registry.
            control.CreateRegistryKeys();

            // A control built with no dll stored beforehand must read all four values back from
            // the registry.
            DatastoreSelectionAndSettings next = new DatastoreSelectionAndSettings();
            Assert.Equal((Fixture.SampleDll, "SampleModel", "Sample", "/tmp/scripts"), (next.DatastoreModelDll, next.ClassName, next.Namespace, Fixture.Get<TextBox>(next, "txtOutputDirectory").Text));
        }
    }
}
