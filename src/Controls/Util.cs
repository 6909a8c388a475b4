using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare
{
    public static class Util
    {
        /// <summary>
        /// Asks for a .dll; null when cancelled.
        /// </summary>
        public static string BrowseFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Title = "Browse File", Filter = "Dynamic-link Library (*.dll)|*.dll" })
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Asks for a folder; null when cancelled.
        /// </summary>
        public static string BrowseFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }
    }
}
