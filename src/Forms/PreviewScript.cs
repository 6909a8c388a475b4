/*
 * Shows an upgrade script in a read-only monospaced box and writes it to a file named by
 * ScriptVersion when Save is clicked. A caller sets ScriptVersion, which also sets the window
 * title, and passes the text through SetScriptText before showing the form.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Blueprint41.Modeller.Compare.Forms
{
    /// <summary>
    /// Shows a generated upgrade script read-only, and saves it under ScriptVersion in the output
    /// folder that the settings control saved.
    /// </summary>
    public class PreviewScript : Form
    {
        readonly TextBox txtScript = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9) };
        readonly Button btnSave = new Button { Text = "Save", Dock = DockStyle.Bottom };
        string scriptVersion;

        public PreviewScript()
        {
            Size = new System.Drawing.Size(800, 600);
            Controls.Add(txtScript);
            Controls.Add(btnSave);
            btnSave.Click += btnSave_Click;
        }

        public string ScriptVersion
        {
            get { return scriptVersion; }
            set
            {
                scriptVersion = value;
                Text = "Preview Script - " + value;
            }
        }

        public void SetScriptText(string text)
        {
            // Turns every line break, whether \r\n or a bare \n, into Environment.NewLine;
            // replacing \r\n first keeps it from becoming \r followed by a second break.
            txtScript.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // With no saved output folder the file is written to the current directory, and an
            // existing file of that name is overwritten.
            string path = Path.Combine(new RegistryStore().OutputFolder ?? "", ScriptVersion);
            File.WriteAllText(path, txtScript.Text);
            MessageBox.Show("Script saved to " + Path.GetFullPath(path), "Script Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
