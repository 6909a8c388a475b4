/*
 * Lets the user pick a compiled datastore model assembly and an output folder, and proposes the
 * version numbers for the next upgrade script. The constructor calls Initialize only outside the
 * designer; Initialize and BrowseFile validate a dll path with ValidateDll, which loads the
 * assembly into _dataStoreAssembly. Populate then fills the namespace list and class name from
 * that assembly. Setting the script-kind combo runs PopulateComboBox, which finds the highest
 * VersionAttribute on the class named in txtClassName and fills the three spinners. ValidateDll
 * must therefore run before Populate, and Populate before PopulateComboBox. CreateRegistryKeys
 * writes the chosen values back through RegistryStore.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Linq;
using Blueprint41.Modeller.Schemas;
using System.Collections.Generic;
using System.CodeDom;
using System.ComponentModel;

namespace Blueprint41.Modeller.Compare.Controls
{
    public partial class DatastoreSelectionAndSettings : UserControl
    {
        /// <summary>
        /// Registry value names that CreateRegistryKeys uses for the dll path and the output
        /// folder.
        /// </summary>
        private const string DATASTORE_MODEL_REGISTRY_KEY = "DatastoreModelDll";
        private const string OUTPUT_FOLDER_REGISTRY_KEY = "UpgradeScriptOutputFolder";
        private const string DIALOG_TITLE = "Browse File";

        public RegistryStore RegistryStore { get; set; }
        /// <summary>
        /// Highest version found by GetLatestUpgradeScript during the last PopulateComboBox run; it
        /// stays unchanged if that run returned early.
        /// </summary>
        public VersionAttribute VersionAttribute { get; set; }

        public string DatastoreModelDll => txtDatastoreModelDll.Text;
        public string ClassName => txtClassName.Text;
        public string Namespace => cbNamespace.Text;
        /// <summary>
        /// The spinners hold decimals, so each version part is converted to int on every read.
        /// </summary>
        public int Major => Convert.ToInt32(numericUpDownMajor.Value);
        public int Minor => Convert.ToInt32(numericUpDownMinor.Value);
        public int Patch => Convert.ToInt32(numericUpDownPatch.Value);

        private Assembly _dataStoreAssembly;

        public DatastoreSelectionAndSettings()
        {
            InitializeComponent();

            // Under the Visual Studio designer the usage mode is Designtime, so registry access
            // and assembly loading are skipped there.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            RegistryStore = new RegistryStore();

            if (RegistryStore.SubKey == null)
            {
                txtOutputDirectory.Clear();
            }

            if (!string.IsNullOrEmpty(RegistryStore.DatastoreModelDll))
            {
                // A missing file shows an error and leaves Initialize, so the output folder,
                // namespaces and script-kind list are not filled.
                if (!File.Exists(RegistryStore.DatastoreModelDll))
                {
                    if (MessageBox.Show($"File not found: {RegistryStore.DatastoreModelDll}", "File Not Found", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                    {
                        return;
                    }
                }

                string errorMessage = null;
                // ValidateDll returns false without an exception when the type checks fail,
                // leaving errorMessage null, so the generic text is shown instead.
                if (!ValidateDll(RegistryStore.DatastoreModelDll, ref errorMessage))
                {
                    if (MessageBox.Show(errorMessage ?? "Please choose a valid datastore dll.", "Invalid DLL", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                    {
                        return;
                    }
                }

                // Setting Text raises TextChanged, which runs Populate before the explicit call
                // below.
                txtDatastoreModelDll.Text = RegistryStore.DatastoreModelDll;
            }

            if (!string.IsNullOrEmpty(RegistryStore.OutputFolder))
            {
                txtOutputDirectory.Text = RegistryStore.OutputFolder;
            }

            Populate();

            // Setting the selected index here raises SelectedIndexChanged, which computes the
            // proposed version.
            PopulateScriptVersionComboBox();
        }

        private void BrowseFile()
        {
            var fileName = Util.BrowseFile();

            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // The stored path is replaced before validation, so after a rejected file
            // RegistryStore holds the new path while the text box still shows the previous one.
            RegistryStore.DatastoreModelDll = fileName;

            string errorMessage = null;
            if (!ValidateDll(RegistryStore.DatastoreModelDll, ref errorMessage))
            {
                if (MessageBox.Show(errorMessage ?? "Please choose a valid datastore dll.", "Invalid DLL", MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK)
                {
                    return;
                }
            }

            txtDatastoreModelDll.Text = RegistryStore.DatastoreModelDll;

            Populate();

            PopulateScriptVersionComboBox();
        }

        private void BrowseFolder()
        {
            var directory = Util.BrowseFolder();

            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            txtOutputDirectory.Text = directory;
            RegistryStore.OutputFolder = directory;
        }

        /// <summary>
        /// Returns early, without touching the spinners, when the stored dll path is empty or
        /// missing, or when no versioned method is found.
        /// </summary>
        private void PopulateComboBox()
        {
            if (string.IsNullOrEmpty(RegistryStore.DatastoreModelDll) || !File.Exists(RegistryStore.DatastoreModelDll))
            {
                return;
            }

            this.VersionAttribute = GetLatestUpgradeScript(RegistryStore.DatastoreModelDll);

            if (this.VersionAttribute == null)
                return;

            lblLatestUpgradeScript.Text = this.VersionAttribute.ToString();

            // Expects ToString to give at least four parts joined by '_'; parts 1 to 3 are read as
            // major, minor and patch, and part 0 is ignored.
            string[] tokens = this.VersionAttribute.ToString().Split('_');

            var major = Convert.ToInt32(tokens[1]);
            var minor = Convert.ToInt32(tokens[2]);
            var patch = Convert.ToInt32(tokens[3]);

            // Minimums are reset to 0 first, because NumericUpDown throws when Value is set below
            // Minimum, and a previous run may have left a higher Minimum.
            numericUpDownMajor.Minimum = 0;
            numericUpDownMinor.Minimum = 0;
            numericUpDownPatch.Minimum = 0;

            switch (cbScriptVersion.Text)
            {
                case "Major":
                    numericUpDownMajor.Enabled = true;
                    numericUpDownMinor.Enabled = false;
                    numericUpDownPatch.Enabled = false;

                    // With major 2, Value becomes 2 and Minimum becomes 3; NumericUpDown raises
                    // Value to a Minimum above it, so the spinner ends at 3. The second increment
                    // is not used afterwards.
                    numericUpDownMajor.Value = major++;
                    numericUpDownMajor.Minimum = major++;

                    numericUpDownMinor.Value = 0;
                    numericUpDownMinor.Minimum = 0;

                    numericUpDownPatch.Value = 0;
                    numericUpDownPatch.Minimum = 0;
                    break;
                case "Minor":
                    numericUpDownMajor.Enabled = false;
                    numericUpDownMinor.Enabled = true;
                    numericUpDownPatch.Enabled = false;

                    numericUpDownMajor.Value = major;

                    // Same pattern as Major: minor 4 gives Value 4, then Minimum 5, so the spinner
                    // shows 5.
                    numericUpDownMinor.Value = minor++;
                    numericUpDownMinor.Minimum = minor++;

                    numericUpDownPatch.Value = 0;
                    numericUpDownPatch.Minimum = 0;
                    break;
                case "Patch":
                    numericUpDownMajor.Enabled = false;
                    numericUpDownMinor.Enabled = false;
                    numericUpDownPatch.Enabled = true;

                    numericUpDownMajor.Value = major;
                    numericUpDownMinor.Value = minor;

                    // With patch 7 the spinner ends at 8, with 8 as its lowest allowed value,
                    // while major and minor keep the current version.
                    numericUpDownPatch.Value = patch++;
                    numericUpDownPatch.Minimum = patch++;
                    break;
                // Custom shows the current version unchanged, enables all three spinners, and
                // keeps the minimums at 0.
                case "Custom":
                    numericUpDownMajor.Enabled = true;
                    numericUpDownMinor.Enabled = true;
                    numericUpDownPatch.Enabled = true;

                    numericUpDownMajor.Value = major;
                    numericUpDownMinor.Value = minor;
                    numericUpDownPatch.Value = patch;
                    break;
            }
        }

        /// <summary>
        /// Clears the output box and re-enables manual entry first, so unchecking always starts
        /// from an editable, empty field.
        /// </summary>
        private void StoreInProjectFolder()
        {
            txtOutputDirectory.Clear();
            txtOutputDirectory.Enabled = true;
            btnBrowseFolder.Enabled = true;

            if (checkBoxStore.Checked)
            {
                var directory = RegistryStore.DatastoreModelDll;
                var directoryFound = false;
                // Walks up from the dll's own folder until a folder contains a .csproj file. For
                // C:\src\App\bin\Debug\App.dll it checks bin\Debug, then bin, then App; if App
                // holds App.csproj, App becomes the output folder.
                while (true)
                {
                    if (!directoryFound)
                    {
                        var parent = Directory.GetParent(directory);
                        if (parent == null)
                        {
                            // Reaching the drive root without finding a project file throws, and
                            // this exception is not caught in this control.
                            throw new Exception($"No '.csproj' file found along the file path '{RegistryStore.DatastoreModelDll}'");
                        }

                        directory = parent.FullName;

                        if (DirectoryHasProjectFile(directory))
                        {
                            directoryFound = true;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                txtOutputDirectory.Text = directory;
                txtOutputDirectory.Enabled = false;
                btnBrowseFolder.Enabled = false;
            }
            else
            {
                // When unchecked, the saved output folder is restored if there is one; otherwise
                // the box stays empty.
                if (!string.IsNullOrEmpty(RegistryStore.OutputFolder))
                {
                    txtOutputDirectory.Text = RegistryStore.OutputFolder;
                }
            }
        }

        private bool ValidateDll(string fileName, ref string errorMessage)
        {
            try
            {
                // A .pdb with the same name must sit next to the dll; otherwise the
                // FileNotFoundException below is caught and its message returned.
                string debugPath = Path.ChangeExtension(fileName, "pdb");
                if (!File.Exists(debugPath))
                {
                    throw new FileNotFoundException("File '" + debugPath + "' not found.");
                }

                // The loaded assembly is kept even when the checks below fail, so later reads use
                // whatever was loaded last.
                _dataStoreAssembly = AssemblyLoader.LoadAssemblyAndPdbByBytes(fileName, debugPath);

                // The `1 suffix is the runtime name of a generic type with one type parameter.
                var datastoreModel = AssemblyLoader.GetType(_dataStoreAssembly, "DatastoreModel`1");

                var className = GetSubclassDataStoremodel();

                // Valid only when the generic base type resolves and a concrete class derived from
                // it exists. Exceptions other than the two caught below propagate to the caller.
                return datastoreModel != null && !string.IsNullOrEmpty(className);
            }
            catch (ReflectionTypeLoadException rtLoadEx)
            {
                errorMessage = rtLoadEx.Message;
                return false;
            }
            catch (FileNotFoundException fnfEx)
            {
                errorMessage = fnfEx.Message;
                return false;
            }
        }

        private VersionAttribute GetLatestUpgradeScript(string fileName)
        {
            VersionAttribute version = null;

            if (File.Exists(fileName))
            {
                // Looks the class up by the name in txtClassName, so Populate must have filled
                // that box first; the file name is used only for the existence check.
                var type = AssemblyLoader.GetType(_dataStoreAssembly, txtClassName.Text);

                if (type == null)
                    return null;

                // Attributes are matched by type name alone, across methods of any visibility.
                var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).Where(x => x.CustomAttributes.FirstOrDefault(attr => attr.AttributeType.Name == "VersionAttribute") != null);

                if (methods.Count() > 0)
                {
                    var versions = new List<VersionAttribute>();

                    foreach (var method in methods)
                    {
                        CustomAttributeData attributes = method.CustomAttributes.Where(x => x.AttributeType.Name == "VersionAttribute").FirstOrDefault();

                        // The first three constructor arguments are cast to int as major, minor
                        // and patch.
                        var major = (int)attributes.ConstructorArguments[0].Value;
                        var minor = (int)attributes.ConstructorArguments[1].Value;
                        var patch = (int)attributes.ConstructorArguments[2].Value;

                        versions.Add(new VersionAttribute
                        {
                            Major = major,
                            Minor = minor,
                            Patch = patch
                        });
                    }

                    // After sorting with the default comparer of VersionAttribute, the last item
                    // is the highest version.
                    versions.Sort();

                    version = versions.Last();
                }
            }

            return version;
        }

        private bool DirectoryHasProjectFile(string path)
        {
            var projFiles = Directory.GetFiles(path, "*.csproj");
            if (projFiles.Length == 0)
            {
                return false;
            }

            return true;
        }

        private void Populate()
        {
            PopulateNamespace(RegistryStore.DatastoreModelDll);
            // An empty string or null here means no concrete DatastoreModel subclass was found.
            txtClassName.Text = GetSubclassDataStoremodel();
        }

        /// <summary>
        /// Writes the current screen values, not the values read at start-up, so the caller decides
        /// when choices are saved.
        /// </summary>
        public void CreateRegistryKeys()
        {
            RegistryStore.CreateRegistryKey(DATASTORE_MODEL_REGISTRY_KEY, txtDatastoreModelDll.Text);
            RegistryStore.CreateRegistryKey(OUTPUT_FOLDER_REGISTRY_KEY, txtOutputDirectory.Text);
            RegistryStore.Namespace = cbNamespace.Text;
            RegistryStore.ClassName = txtClassName.Text;
            RegistryStore.Major = Convert.ToInt32(numericUpDownMajor.Value);
            RegistryStore.Minor = Convert.ToInt32(numericUpDownMinor.Value);
            RegistryStore.Patch = Convert.ToInt32(numericUpDownPatch.Value);
        }

        private void PopulateScriptVersionComboBox()
        {
            cbScriptVersion.Items.Clear();
            cbScriptVersion.Items.Add("Major");
            cbScriptVersion.Items.Add("Minor");
            cbScriptVersion.Items.Add("Patch");
            cbScriptVersion.Items.Add("Custom");

            // Index 2 is Patch, the default proposal; Custom is index 3.
            cbScriptVersion.SelectedIndex = 2;
        }

        private void PopulateNamespace(string fileName)
        {
            if (_dataStoreAssembly == null)
                return;

            try
            {
                // Types without a namespace are skipped and duplicates removed; the first
                // namespace found is then selected.
                var types = _dataStoreAssembly.GetTypes().Where(x => x.Namespace != null).Select(x => x.Namespace).Distinct();

                cbNamespace.Items.Clear();

                foreach (var item in types)
                {
                    cbNamespace.Items.Add(item);
                }

                cbNamespace.SelectedIndex = 0;
            }
            catch (FileNotFoundException)
            {
                cbNamespace.Items.Clear();
            }
        }

        private string GetSubclassDataStoremodel()
        {
            var dataStoreModel = AssemblyLoader.GetType(_dataStoreAssembly, "DatastoreModel`1");
            // Returns the first non-abstract class that IsSubclassOfOrSelf accepts against the
            // generic type; with no loaded assembly the result is null.
            var subClassDataStoreModel = _dataStoreAssembly?.GetTypes().FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.IsSubclassOfOrSelf(dataStoreModel));

            return subClassDataStoreModel?.Name;
        }

        private void btnBrowseFile_Click(object sender, EventArgs e)
        {
            BrowseFile();
        }

        private void btnBrowseFolder_Click(object sender, EventArgs e)
        {
            BrowseFolder();
        }

        /// <summary>
        /// The text box is read-only, so this fires only when code sets the path, in Initialize or
        /// BrowseFile.
        /// </summary>
        private void txtDatastoreModelDll_TextChanged(object sender, EventArgs e)
        {
            Populate();
        }

        private void cbScriptVersion_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateComboBox();
        }

        private void checkBoxStore_CheckedChanged(object sender, EventArgs e)
        {
            StoreInProjectFolder();
        }
    }
}
