namespace Blueprint41.Modeller.Compare
{
    partial class HeaderControl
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
            this.components = new System.ComponentModel.Container();
            this.lblCaption = new System.Windows.Forms.Label();
            this.btnCollapseExpand = new System.Windows.Forms.Button();
            this.cmsActions = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.synchronizeAll = new System.Windows.Forms.ToolStripMenuItem();
            this.synchronizeNone = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleSynchronization = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.synchronizeNewItemsOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.synchronizeUpdatedItemsOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.synchronizeRemovedItemsOnly = new System.Windows.Forms.ToolStripMenuItem();
            this.mBtnAction = new MenuButton();
            this.cmsActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblCaption
            // 
            this.lblCaption.AutoSize = true;
            this.lblCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCaption.Location = new System.Drawing.Point(30, 4);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(64, 20);
            this.lblCaption.TabIndex = 0;
            this.lblCaption.Text = "Caption";
            // 
            // btnCollapseExpand
            // 
            this.btnCollapseExpand.Location = new System.Drawing.Point(4, 4);
            this.btnCollapseExpand.Name = "btnCollapseExpand";
            this.btnCollapseExpand.Size = new System.Drawing.Size(20, 21);
            this.btnCollapseExpand.TabIndex = 1;
            this.btnCollapseExpand.UseVisualStyleBackColor = true;
            this.btnCollapseExpand.Click += new System.EventHandler(this.btnCollapseExpand_Click);
            // 
            // cmsActions
            // 
            this.cmsActions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.synchronizeAll,
            this.synchronizeNone,
            this.toggleSynchronization,
            this.toolStripSeparator1,
            this.synchronizeNewItemsOnly,
            this.synchronizeUpdatedItemsOnly,
            this.synchronizeRemovedItemsOnly});
            this.cmsActions.Name = "contextMenuStrip1";
            this.cmsActions.Size = new System.Drawing.Size(252, 142);
            this.cmsActions.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmsActions_ItemClicked);
            // 
            // synchronizeAll
            // 
            this.synchronizeAll.Name = "synchronizeAll";
            this.synchronizeAll.Size = new System.Drawing.Size(251, 22);
            this.synchronizeAll.Text = "Synchronize All";
            // 
            // synchronizeNone
            // 
            this.synchronizeNone.Name = "synchronizeNone";
            this.synchronizeNone.Size = new System.Drawing.Size(251, 22);
            this.synchronizeNone.Text = "Synchronize None";
            // 
            // toggleSynchronization
            // 
            this.toggleSynchronization.Name = "toggleSynchronization";
            this.toggleSynchronization.Size = new System.Drawing.Size(251, 22);
            this.toggleSynchronization.Text = "Toggle Synchronization";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(248, 6);
            // 
            // synchronizeNewItemsOnly
            // 
            this.synchronizeNewItemsOnly.Name = "synchronizeNewItemsOnly";
            this.synchronizeNewItemsOnly.Size = new System.Drawing.Size(251, 22);
            this.synchronizeNewItemsOnly.Text = "Synchronize New Items Only";
            // 
            // synchronizeUpdatedItemsOnly
            // 
            this.synchronizeUpdatedItemsOnly.Name = "synchronizeUpdatedItemsOnly";
            this.synchronizeUpdatedItemsOnly.Size = new System.Drawing.Size(251, 22);
            this.synchronizeUpdatedItemsOnly.Text = "Synchronize Updated Items Only";
            // 
            // synchronizeRemovedItemsOnly
            // 
            this.synchronizeRemovedItemsOnly.Name = "synchronizeRemovedItemsOnly";
            this.synchronizeRemovedItemsOnly.Size = new System.Drawing.Size(251, 22);
            this.synchronizeRemovedItemsOnly.Text = "Synchronize Removed Items Only";
            // 
            // mBtnAction
            // 
            this.mBtnAction.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mBtnAction.Location = new System.Drawing.Point(335, 3);
            this.mBtnAction.Menu = this.cmsActions;
            this.mBtnAction.Name = "mBtnAction";
            this.mBtnAction.Size = new System.Drawing.Size(75, 23);
            this.mBtnAction.TabIndex = 2;
            this.mBtnAction.Text = "Actions";
            this.mBtnAction.UseVisualStyleBackColor = true;
            // 
            // HeaderControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mBtnAction);
            this.Controls.Add(this.btnCollapseExpand);
            this.Controls.Add(this.lblCaption);
            this.Name = "HeaderControl";
            this.Size = new System.Drawing.Size(413, 29);
            this.cmsActions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.Button btnCollapseExpand;
        private MenuButton mBtnAction;
        private System.Windows.Forms.ContextMenuStrip cmsActions;
        private System.Windows.Forms.ToolStripMenuItem synchronizeAll;
        private System.Windows.Forms.ToolStripMenuItem synchronizeNone;
        private System.Windows.Forms.ToolStripMenuItem toggleSynchronization;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem synchronizeNewItemsOnly;
        private System.Windows.Forms.ToolStripMenuItem synchronizeUpdatedItemsOnly;
        private System.Windows.Forms.ToolStripMenuItem synchronizeRemovedItemsOnly;
    }
}
