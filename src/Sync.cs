namespace Blueprint41.Modeller.Compare
{
    public class Sync
    {
        public ModelComparison ModelComparison { get; set; }
        public string StoragePath { get; set; }

        public void PerformSync()
        {
        }
    }
}
