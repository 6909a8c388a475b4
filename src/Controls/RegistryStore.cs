using System;
using Microsoft.Win32;

namespace Blueprint41.Modeller.Compare
{
    /// <summary>
    /// The settings control's values, kept under one subkey of the current user's registry.
    /// </summary>
    public class RegistryStore
    {
        const string SUB_KEY = @"Software\ModelCompare\DatastoreSelectionAndSettings";

        public RegistryStore()
        {
            SubKey = Registry.CurrentUser.OpenSubKey(SUB_KEY, true);
        }

        /// <summary>
        /// Null while the subkey does not exist.
        /// </summary>
        public RegistryKey SubKey { get; private set; }

        public string DatastoreModelDll { get => GetValue("DatastoreModelDll"); set => CreateRegistryKey("DatastoreModelDll", value); }
        public string OutputFolder { get => GetValue("UpgradeScriptOutputFolder"); set => CreateRegistryKey("UpgradeScriptOutputFolder", value); }
        public string Namespace { get => GetValue("Namespace"); set => CreateRegistryKey("Namespace", value); }
        public string ClassName { get => GetValue("ClassName"); set => CreateRegistryKey("ClassName", value); }
        public int Major { get => Convert.ToInt32(GetValue("Major")); set => CreateRegistryKey("Major", value.ToString()); }
        public int Minor { get => Convert.ToInt32(GetValue("Minor")); set => CreateRegistryKey("Minor", value.ToString()); }
        public int Patch { get => Convert.ToInt32(GetValue("Patch")); set => CreateRegistryKey("Patch", value.ToString()); }

        string GetValue(string name)
        {
            return SubKey?.GetValue(name) as string;
        }

        /// <summary>
        /// Writes one value, creating the subkey when it does not exist yet.
        /// </summary>
        public void CreateRegistryKey(string name, string value)
        {
            if (SubKey == null)
                SubKey = Registry.CurrentUser.CreateSubKey(SUB_KEY);

            SubKey.SetValue(name, value ?? string.Empty);
        }
    }
}
