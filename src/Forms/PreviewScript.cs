using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare.Forms
{
    public class PreviewScript : Form
    {
        public string ScriptVersion { get; set; }

        public void SetScriptText(string text)
        {
        }
    }
}
