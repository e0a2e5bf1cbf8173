namespace Registry_Manager
{
    partial class FrmDevice
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ListView listDetail;
        private System.Windows.Forms.TreeView treeFolder;
        private System.Windows.Forms.TextBox textPath;
        private System.Windows.Forms.ContextMenuStrip cmnList;
        private System.Windows.Forms.ToolStripMenuItem mitImport;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(FrmDevice));
            this.listDetail = new System.Windows.Forms.ListView();
            this.treeFolder = new System.Windows.Forms.TreeView();
            this.textPath = new System.Windows.Forms.TextBox();
            this.cmnList = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mitImport = new System.Windows.Forms.ToolStripMenuItem();
            this.cmnList.SuspendLayout();
            this.SuspendLayout();
            // 
            // listDetail
            // 
            this.listDetail.ContextMenuStrip = this.cmnList;
            this.listDetail.FullRowSelect = true;
            this.listDetail.HideSelection = false;
            this.listDetail.Location = new System.Drawing.Point(3, 225);
            this.listDetail.Name = "listDetail";
            this.listDetail.Size = new System.Drawing.Size(402, 108);
            this.listDetail.TabIndex = 4;
            this.listDetail.UseCompatibleStateImageBehavior = false;
            this.listDetail.DoubleClick += new System.EventHandler(this.listDetail_DoubleClick);
            // 
            // treeFolder
            // 
            this.treeFolder.HideSelection = false;
            this.treeFolder.Location = new System.Drawing.Point(3, 37);
            this.treeFolder.Name = "treeFolder";
            this.treeFolder.Size = new System.Drawing.Size(402, 176);
            this.treeFolder.TabIndex = 5;
            this.treeFolder.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeFolder_BeforeExpand);
            this.treeFolder.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeFolder_AfterSelect);
            this.treeFolder.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeFolder_AfterExpand);
            // 
            // textPath
            // 
            this.textPath.Location = new System.Drawing.Point(3, 5);
            this.textPath.Name = "textPath";
            this.textPath.Size = new System.Drawing.Size(402, 20);
            this.textPath.TabIndex = 6;
            // 
            // cmnList
            // 
            this.cmnList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mitImport});
            this.cmnList.Name = "cmnList";
            this.cmnList.Size = new System.Drawing.Size(153, 48);
            // 
            // mitImport
            // 
            this.mitImport.Name = "mitImport";
            this.mitImport.Size = new System.Drawing.Size(152, 22);
            this.mitImport.Text = "Import";
            this.mitImport.Click += new System.EventHandler(this.mitImport_Click);
            // 
            // FrmDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(406, 341);
            this.Controls.Add(this.textPath);
            this.Controls.Add(this.listDetail);
            this.Controls.Add(this.treeFolder);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmDevice";
            this.Text = "Device";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmDevice_FormClosed);
            this.Resize += new System.EventHandler(this.FrmDevice_Resize);
            this.Load += new System.EventHandler(this.FrmDevice_Load);
            this.cmnList.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
