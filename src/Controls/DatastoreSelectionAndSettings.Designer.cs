namespace Blueprint41.Modeller.Compare.Controls
{
    partial class DatastoreSelectionAndSettings
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnBrowseFile = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnBrowseFolder = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtDatastoreModelDll = new System.Windows.Forms.TextBox();
            this.txtOutputDirectory = new System.Windows.Forms.TextBox();
            this.numericUpDownMajor = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDownMinor = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDownPatch = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.lblLatestUpgradeScript = new System.Windows.Forms.Label();
            this.checkBoxStore = new System.Windows.Forms.CheckBox();
            this.gbDll = new System.Windows.Forms.GroupBox();
            this.txtClassName = new System.Windows.Forms.TextBox();
            this.cbNamespace = new System.Windows.Forms.ComboBox();
            this.gbScript = new System.Windows.Forms.GroupBox();
            this.cbScriptVersion = new System.Windows.Forms.ComboBox();
            this.gbOutput = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMajor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinor)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPatch)).BeginInit();
            this.gbDll.SuspendLayout();
            this.gbScript.SuspendLayout();
            this.gbOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnBrowseFile
            // 
            this.btnBrowseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseFile.Location = new System.Drawing.Point(429, 41);
            this.btnBrowseFile.Name = "btnBrowseFile";
            this.btnBrowseFile.Size = new System.Drawing.Size(33, 20);
            this.btnBrowseFile.TabIndex = 1;
            this.btnBrowseFile.Text = "...";
            this.btnBrowseFile.UseVisualStyleBackColor = true;
            this.btnBrowseFile.Click += new System.EventHandler(this.btnBrowseFile_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Namespace:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 108);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Class Name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(134, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Generated Upgrade Script:";
            // 
            // btnBrowseFolder
            // 
            this.btnBrowseFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBrowseFolder.Location = new System.Drawing.Point(427, 61);
            this.btnBrowseFolder.Name = "btnBrowseFolder";
            this.btnBrowseFolder.Size = new System.Drawing.Size(35, 20);
            this.btnBrowseFolder.TabIndex = 11;
            this.btnBrowseFolder.Text = "...";
            this.btnBrowseFolder.UseVisualStyleBackColor = true;
            this.btnBrowseFolder.Click += new System.EventHandler(this.btnBrowseFolder_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 45);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(87, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Output Directory:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 25);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(120, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Dynamic-link Library (dll)";
            // 
            // txtDatastoreModelDll
            // 
            this.txtDatastoreModelDll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDatastoreModelDll.Location = new System.Drawing.Point(9, 41);
            this.txtDatastoreModelDll.Name = "txtDatastoreModelDll";
            this.txtDatastoreModelDll.ReadOnly = true;
            this.txtDatastoreModelDll.Size = new System.Drawing.Size(414, 20);
            this.txtDatastoreModelDll.TabIndex = 2;
            this.txtDatastoreModelDll.TextChanged += new System.EventHandler(this.txtDatastoreModelDll_TextChanged);
            // 
            // txtOutputDirectory
            // 
            this.txtOutputDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtOutputDirectory.Location = new System.Drawing.Point(10, 61);
            this.txtOutputDirectory.Name = "txtOutputDirectory";
            this.txtOutputDirectory.Size = new System.Drawing.Size(413, 20);
            this.txtOutputDirectory.TabIndex = 10;
            // 
            // numericUpDownMajor
            // 
            this.numericUpDownMajor.Location = new System.Drawing.Point(185, 85);
            this.numericUpDownMajor.Name = "numericUpDownMajor";
            this.numericUpDownMajor.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownMajor.TabIndex = 6;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(143, 87);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(36, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Major:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(231, 87);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(33, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "Minor";
            // 
            // numericUpDownMinor
            // 
            this.numericUpDownMinor.Location = new System.Drawing.Point(270, 85);
            this.numericUpDownMinor.Name = "numericUpDownMinor";
            this.numericUpDownMinor.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownMinor.TabIndex = 7;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(316, 87);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(35, 13);
            this.label8.TabIndex = 16;
            this.label8.Text = "Patch";
            // 
            // numericUpDownPatch
            // 
            this.numericUpDownPatch.Location = new System.Drawing.Point(357, 85);
            this.numericUpDownPatch.Name = "numericUpDownPatch";
            this.numericUpDownPatch.Size = new System.Drawing.Size(40, 20);
            this.numericUpDownPatch.TabIndex = 8;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 25);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(118, 13);
            this.label9.TabIndex = 18;
            this.label9.Text = "Current Upgrade Script:";
            // 
            // lblLatestUpgradeScript
            // 
            this.lblLatestUpgradeScript.AutoSize = true;
            this.lblLatestUpgradeScript.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLatestUpgradeScript.Location = new System.Drawing.Point(142, 20);
            this.lblLatestUpgradeScript.Name = "lblLatestUpgradeScript";
            this.lblLatestUpgradeScript.Size = new System.Drawing.Size(59, 20);
            this.lblLatestUpgradeScript.TabIndex = 19;
            this.lblLatestUpgradeScript.Text = "0_0_0";
            // 
            // checkBoxStore
            // 
            this.checkBoxStore.AutoSize = true;
            this.checkBoxStore.Location = new System.Drawing.Point(9, 25);
            this.checkBoxStore.Name = "checkBoxStore";
            this.checkBoxStore.Size = new System.Drawing.Size(202, 17);
            this.checkBoxStore.TabIndex = 9;
            this.checkBoxStore.Text = "Store upgrade script in project folder?";
            this.checkBoxStore.UseVisualStyleBackColor = true;
            this.checkBoxStore.CheckedChanged += new System.EventHandler(this.checkBoxStore_CheckedChanged);
            // 
            // gbDll
            // 
            this.gbDll.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbDll.Controls.Add(this.txtClassName);
            this.gbDll.Controls.Add(this.cbNamespace);
            this.gbDll.Controls.Add(this.label5);
            this.gbDll.Controls.Add(this.txtDatastoreModelDll);
            this.gbDll.Controls.Add(this.btnBrowseFile);
            this.gbDll.Controls.Add(this.label1);
            this.gbDll.Controls.Add(this.label2);
            this.gbDll.Location = new System.Drawing.Point(3, 3);
            this.gbDll.Name = "gbDll";
            this.gbDll.Size = new System.Drawing.Size(468, 158);
            this.gbDll.TabIndex = 1;
            this.gbDll.TabStop = false;
            this.gbDll.Text = "Datastore Model";
            // 
            // txtClassName
            // 
            this.txtClassName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtClassName.Location = new System.Drawing.Point(9, 124);
            this.txtClassName.Name = "txtClassName";
            this.txtClassName.Size = new System.Drawing.Size(414, 20);
            this.txtClassName.TabIndex = 4;
            // 
            // cbNamespace
            // 
            this.cbNamespace.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbNamespace.FormattingEnabled = true;
            this.cbNamespace.Location = new System.Drawing.Point(9, 82);
            this.cbNamespace.Name = "cbNamespace";
            this.cbNamespace.Size = new System.Drawing.Size(414, 21);
            this.cbNamespace.TabIndex = 3;
            // 
            // gbScript
            // 
            this.gbScript.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbScript.Controls.Add(this.cbScriptVersion);
            this.gbScript.Controls.Add(this.label9);
            this.gbScript.Controls.Add(this.lblLatestUpgradeScript);
            this.gbScript.Controls.Add(this.label3);
            this.gbScript.Controls.Add(this.label6);
            this.gbScript.Controls.Add(this.numericUpDownPatch);
            this.gbScript.Controls.Add(this.label8);
            this.gbScript.Controls.Add(this.numericUpDownMajor);
            this.gbScript.Controls.Add(this.label7);
            this.gbScript.Controls.Add(this.numericUpDownMinor);
            this.gbScript.Location = new System.Drawing.Point(3, 167);
            this.gbScript.Name = "gbScript";
            this.gbScript.Size = new System.Drawing.Size(468, 120);
            this.gbScript.TabIndex = 23;
            this.gbScript.TabStop = false;
            this.gbScript.Text = "Script";
            // 
            // cbScriptVersion
            // 
            this.cbScriptVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbScriptVersion.FormattingEnabled = true;
            this.cbScriptVersion.Location = new System.Drawing.Point(146, 53);
            this.cbScriptVersion.Name = "cbScriptVersion";
            this.cbScriptVersion.Size = new System.Drawing.Size(277, 21);
            this.cbScriptVersion.TabIndex = 5;
            this.cbScriptVersion.SelectedIndexChanged += new System.EventHandler(this.cbScriptVersion_SelectedIndexChanged);
            // 
            // gbOutput
            // 
            this.gbOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbOutput.Controls.Add(this.label4);
            this.gbOutput.Controls.Add(this.txtOutputDirectory);
            this.gbOutput.Controls.Add(this.checkBoxStore);
            this.gbOutput.Controls.Add(this.btnBrowseFolder);
            this.gbOutput.Location = new System.Drawing.Point(3, 293);
            this.gbOutput.Name = "gbOutput";
            this.gbOutput.Size = new System.Drawing.Size(468, 104);
            this.gbOutput.TabIndex = 24;
            this.gbOutput.TabStop = false;
            this.gbOutput.Text = "Output";
            // 
            // DatastoreSelectionAndSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbOutput);
            this.Controls.Add(this.gbScript);
            this.Controls.Add(this.gbDll);
            this.Name = "DatastoreSelectionAndSettings";
            this.Size = new System.Drawing.Size(474, 402);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMajor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinor)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPatch)).EndInit();
            this.gbDll.ResumeLayout(false);
            this.gbDll.PerformLayout();
            this.gbScript.ResumeLayout(false);
            this.gbScript.PerformLayout();
            this.gbOutput.ResumeLayout(false);
            this.gbOutput.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnBrowseFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnBrowseFolder;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtDatastoreModelDll;
        private System.Windows.Forms.TextBox txtOutputDirectory;
        private System.Windows.Forms.NumericUpDown numericUpDownMajor;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numericUpDownMinor;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDownPatch;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblLatestUpgradeScript;
        private System.Windows.Forms.CheckBox checkBoxStore;
        private System.Windows.Forms.GroupBox gbDll;
        private System.Windows.Forms.GroupBox gbScript;
        private System.Windows.Forms.GroupBox gbOutput;
        private System.Windows.Forms.ComboBox cbNamespace;
        private System.Windows.Forms.TextBox txtClassName;
        private System.Windows.Forms.ComboBox cbScriptVersion;
    }
}
