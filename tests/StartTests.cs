/*
 * Checks the compare flow of the main form, opened on a copied XML model. With the registry
 * settings cleared, pressing compare must show only the datastore message and leave no result.
 * After the sample dll is stored and the settings control is reinitialized, compare must report
 * Project as added, keep the model path and store SampleModel as the class name.
 */
using System.Linq;
using System.Windows.Forms;
using Blueprint41.Modeller.Compare;
using Blueprint41.Modeller.Compare.Controls;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void CompareRunsTheChosenModelsScriptsAndShowsTheComparison()
        {
            // Passing false means a missing key raises no error.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ModelCompare", false);
            string path = Fixture.XmlCopy();

            using (MainForm form = new MainForm(path))
            {
                form.Show();
                ModelComparisonControl control = Fixture.Get<ModelComparisonControl>(form, "comparison");
                Assert.Equal(new[] { "Please choose a valid datastore dll." }, Fixture.Closing(() => Fixture.Get<Button>(form, "btnCompare").PerformClick()));
                Assert.Null(control.DiffResult);

                new RegistryStore().DatastoreModelDll = Fixture.SampleDll;
                // Reinitializing the settings control after the registry write comes before the
                // second compare.
                Fixture.Call(Fixture.Get<DatastoreSelectionAndSettings>(form, "settings"), "Initialize");
                Fixture.Get<Button>(form, "btnCompare").PerformClick();

                Assert.Equal(new[] { "Project" }, control.DiffResult.AddedEntities.Select(x => x.ChangedTo.name));
                Assert.Equal(path, control.StoragePath);
                Assert.Equal("SampleModel", new RegistryStore().ClassName);

                ModelComparison compared = control.DiffResult;
                Assert.Equal(new[] { "Mapping Saved" }, Fixture.Closing(() => Fixture.Get<Button>(control, "btnSaveMapping").PerformClick()));
                // After saving the mapping, the control must hold a new comparison in which City
                // stays unchanged and has a mapping GUID.
                Assert.NotSame(compared, control.DiffResult);
                Assert.Contains(control.DiffResult.UnchangedEntities, x => x.Previous.Name == "City" && x.ChangedTo.mappingGuid != null);
            }
        }
    }
}
