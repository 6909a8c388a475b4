using System;
using System.IO;
using System.Windows.Forms;
using Blueprint41.Modeller.Compare.Controls;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// The settings control above a Compare button and the comparison of the XML model file with
    /// the chosen datastore model.
    /// </summary>
    public class MainForm : Form
    {
        readonly string xmlPath;
        readonly DatastoreSelectionAndSettings settings = new DatastoreSelectionAndSettings { Dock = DockStyle.Top };
        readonly Button btnCompare = new Button { Text = "Compare", Dock = DockStyle.Top };
        readonly ModelComparisonControl comparison = new ModelComparisonControl { Dock = DockStyle.Fill };
        DatastoreModel model;

        public MainForm(string xmlPath)
        {
            this.xmlPath = Path.GetFullPath(xmlPath);
            Text = "Compare " + this.xmlPath;
            ClientSize = new System.Drawing.Size(843, 1010);

            Controls.Add(comparison);
            Controls.Add(btnCompare);
            Controls.Add(settings);

            btnCompare.Click += (sender, e) => Compare();
            comparison.SaveMappings += (sender, e) => comparison.DiffResult = new ModelComparison(Schemas.modeller.Load(this.xmlPath), model);
        }

        /// <summary>
        /// Saves the settings, runs the upgrade scripts of the chosen model class and compares the
        /// XML model file with the model they build; without a model .dll it only says so.
        /// </summary>
        void Compare()
        {
            if (!File.Exists(settings.DatastoreModelDll))
            {
                MessageBox.Show("Please choose a valid datastore dll.", "Invalid DLL", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            settings.CreateRegistryKeys();

            var assembly = AssemblyLoader.LoadAssemblyAndPdbByBytes(settings.DatastoreModelDll, Path.ChangeExtension(settings.DatastoreModelDll, "pdb"));
            model = (DatastoreModel)Activator.CreateInstance(AssemblyLoader.GetType(assembly, settings.ClassName));
            model.Execute();

            comparison.StoragePath = xmlPath;
            comparison.ScriptProperty = settings;
            comparison.DiffResult = new ModelComparison(Schemas.modeller.Load(xmlPath), model);
        }
    }
}
