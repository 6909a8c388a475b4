namespace Blueprint41.Modeller.Compare.Templates
{
    public class Diff2CSharp
    {
        public ModelComparison ModelComparison { get; set; }
        public string DatastoreModelClassName { get; set; }
        public string DatastoreModelNamespace { get; set; }
        public int ScriptVersionMajor { get; set; }
        public int ScriptVersionMinor { get; set; }
        public int ScriptVersionPatch { get; set; }

        public string TransformText()
        {
            return "";
        }
    }
}
