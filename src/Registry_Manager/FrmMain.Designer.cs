using System.Windows.Forms;
using IXVALIO.PInvoke_InMobDev;
namespace Registry_Manager
{
    partial class FrmMain
    {
       
        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.listDetail = new System.Windows.Forms.ListView();
            this.treeRegistry = new System.Windows.Forms.TreeView();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuRegView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuRegEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.textPath = new System.Windows.Forms.TextBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuExport = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // listDetail
            // 
            this.listDetail.FullRowSelect = true;
            this.listDetail.Location = new System.Drawing.Point(0, 238);
            this.listDetail.Name = "listDetail";
            this.listDetail.Size = new System.Drawing.Size(402, 108);
            this.listDetail.TabIndex = 2;
            this.listDetail.UseCompatibleStateImageBehavior = false;
            // 
            // treeRegistry
            // 
            this.treeRegistry.Location = new System.Drawing.Point(0, 24);
            this.treeRegistry.Name = "treeRegistry";
            this.treeRegistry.Size = new System.Drawing.Size(402, 176);
            this.treeRegistry.TabIndex = 3;
            this.treeRegistry.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeRegistry_AfterSelect);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(402, 24);
            this.menuStrip1.TabIndex = 4;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuRegView,
            this.menuRegEdit,
            this.toolStripSeparator1,
            this.menuImport,
            this.menuExport});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(45, 20);
            this.toolStripMenuItem1.Text = "Menu";
            // 
            // menuRegView
            // 
            this.menuRegView.Name = "menuRegView";
            this.menuRegView.Size = new System.Drawing.Size(152, 22);
            this.menuRegView.Text = "View";
            this.menuRegView.Click += new System.EventHandler(this.menuRegView_Click);
            // 
            // menuRegEdit
            // 
            this.menuRegEdit.Name = "menuRegEdit";
            this.menuRegEdit.Size = new System.Drawing.Size(152, 22);
            this.menuRegEdit.Text = "Edit";
            this.menuRegEdit.Click += new System.EventHandler(this.menuRegEdit_Click);
            // 
            // menuImport
            // 
            this.menuImport.Name = "menuImport";
            this.menuImport.Size = new System.Drawing.Size(152, 22);
            this.menuImport.Text = "Import";
            this.menuImport.Click += new System.EventHandler(this.menuImport_Click);
            // 
            // textPath
            // 
            this.textPath.Location = new System.Drawing.Point(0, 369);
            this.textPath.Name = "textPath";
            this.textPath.Size = new System.Drawing.Size(402, 20);
            this.textPath.TabIndex = 5;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
            // 
            // menuExport
            // 
            this.menuExport.Name = "menuExport";
            this.menuExport.Size = new System.Drawing.Size(152, 22);
            this.menuExport.Text = "Export";
            this.menuExport.Click += new System.EventHandler(this.menuExport_Click);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(402, 391);
            this.Controls.Add(this.textPath);
            this.Controls.Add(this.listDetail);
            this.Controls.Add(this.treeRegistry);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(410, 425);
            this.Name = "FrmMain";
            this.Text = "InRegMan";
            this.Resize += new System.EventHandler(this.FrmMain_Resize);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Window Controls

        private System.ComponentModel.IContainer components = null;
        private ListView listDetail;
        private TreeView treeRegistry;

        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem menuRegView;
        private TextBox textPath;
        private ToolStripMenuItem menuImport;
        private ToolStripMenuItem menuRegEdit;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuExport;

        #endregion
    }
}
