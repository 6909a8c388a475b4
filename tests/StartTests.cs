using System.Linq;
using System.Windows.Forms;
using Blueprint41.Modeller.Compare;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void CompareRunsTheChosenModelsScriptsAndShowsTheComparison()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\ModelCompare", false);
            new RegistryStore().DatastoreModelDll = Fixture.SampleDll;
            string path = Fixture.XmlCopy();

            using (MainForm form = new MainForm(path))
            {
                form.Show();
                Fixture.Get<Button>(form, "btnCompare").PerformClick();

                ModelComparisonControl control = Fixture.Get<ModelComparisonControl>(form, "comparison");
                Assert.Equal(new[] { "Project" }, control.DiffResult.AddedEntities.Select(x => x.ChangedTo.name));
                Assert.Equal(path, control.StoragePath);
                Assert.Equal("SampleModel", new RegistryStore().ClassName);

                ModelComparison compared = control.DiffResult;
                Assert.Equal(new[] { "Mapping Saved" }, Fixture.Closing(() => Fixture.Get<Button>(control, "btnSaveMapping").PerformClick()));
                Assert.NotSame(compared, control.DiffResult);
                Assert.Contains(control.DiffResult.UnchangedEntities, x => x.Previous.Name == "City" && x.ChangedTo.mappingGuid != null);
            }
        }
    }
}
