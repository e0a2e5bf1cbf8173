/*
 * Shows registry keys obtained from a RestoreReg in a tree, lists the values of the selected key,
 * lets one value be edited, and writes the tree back out as a backup file through BackupReg. Each
 * key node's Tag holds that key's values as one encoded string. On selection the string is split
 * with RestoreReg.ExtractItem into list rows. An edit rebuilds the Tag from those rows and sets
 * MODIFIED. Saving walks the tree and writes every tagged node. The Load handler must run before
 * any layout, since it sets the control fields that ResizeControls uses.
 */
using System;

namespace Registry_Manager
{
	public class FrmRegEdit : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		private System.Windows.Forms.TextBox textPath;
		private System.Windows.Forms.ListView listDetail;
		private System.Windows.Forms.TreeView treeRegistry;
		private System.Windows.Forms.ContextMenuStrip cmnRegEditList;
		private System.Windows.Forms.ToolStripMenuItem mitModify;
		private System.Windows.Forms.MenuStrip mainManu;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem mitFileSave;
		private System.Windows.Forms.ToolStripMenuItem mitFileSaveAs;
		/// <summary>
		/// False while PopulateTreee rebuilds the tree, so AfterSelect ignores the selections the
		/// rebuild causes.
		/// </summary>
		private bool actOnTreeSelectionChanged;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmRegEdit));
      this.textPath = new System.Windows.Forms.TextBox();
      this.listDetail = new System.Windows.Forms.ListView();
      this.cmnRegEditList = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.mitModify = new System.Windows.Forms.ToolStripMenuItem();
      this.treeRegistry = new System.Windows.Forms.TreeView();
      this.mainManu = new System.Windows.Forms.MenuStrip();
      this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.mitFileSave = new System.Windows.Forms.ToolStripMenuItem();
      this.mitFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
      this.cmnRegEditList.SuspendLayout();
      this.mainManu.SuspendLayout();
      this.SuspendLayout();
      // 
      // textPath
      // 
      this.textPath.Location = new System.Drawing.Point(0, 323);
      this.textPath.Name = "textPath";
      this.textPath.Size = new System.Drawing.Size(402, 20);
      this.textPath.TabIndex = 8;
      // 
      // listDetail
      // 
      this.listDetail.ContextMenuStrip = this.cmnRegEditList;
      this.listDetail.FullRowSelect = true;
      this.listDetail.Location = new System.Drawing.Point(0, 209);
      this.listDetail.Name = "listDetail";
      this.listDetail.Size = new System.Drawing.Size(402, 108);
      this.listDetail.TabIndex = 6;
      this.listDetail.UseCompatibleStateImageBehavior = false;
      // 
      // cmnRegEditList
      // 
      this.cmnRegEditList.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mitModify});
      this.cmnRegEditList.Name = "cmnList";
      this.cmnRegEditList.Size = new System.Drawing.Size(118, 26);
      // 
      // mitModify
      // 
      this.mitModify.Name = "mitModify";
      this.mitModify.Size = new System.Drawing.Size(117, 22);
      this.mitModify.Text = "Modify";
      this.mitModify.Click += new System.EventHandler(this.mitModify_Click);
      // 
      // treeRegistry
      // 
      this.treeRegistry.Location = new System.Drawing.Point(0, 27);
      this.treeRegistry.Name = "treeRegistry";
      this.treeRegistry.Size = new System.Drawing.Size(402, 176);
      this.treeRegistry.TabIndex = 7;
      this.treeRegistry.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeRegistry_AfterSelect);
      // 
      // mainManu
      // 
      this.mainManu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem});
      this.mainManu.Location = new System.Drawing.Point(0, 0);
      this.mainManu.Name = "mainManu";
      this.mainManu.Size = new System.Drawing.Size(402, 24);
      this.mainManu.TabIndex = 9;
      this.mainManu.Text = "menuStrip1";
      // 
      // fileToolStripMenuItem
      // 
      this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mitFileSave,
            this.mitFileSaveAs});
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
      this.fileToolStripMenuItem.Text = "File";
      // 
      // mitFileSave
      // 
      this.mitFileSave.Name = "mitFileSave";
      this.mitFileSave.Size = new System.Drawing.Size(124, 22);
      this.mitFileSave.Text = "Save";
      this.mitFileSave.Click += new System.EventHandler(this.mitFileSave_Click);
      // 
      // mitFileSaveAs
      // 
      this.mitFileSaveAs.Name = "mitFileSaveAs";
      this.mitFileSaveAs.Size = new System.Drawing.Size(124, 22);
      this.mitFileSaveAs.Text = "Save As";
      this.mitFileSaveAs.Click += new System.EventHandler(this.mitFileSaveAs_Click);
      // 
      // FrmRegEdit
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(402, 347);
      this.Controls.Add(this.mainManu);
      this.Controls.Add(this.treeRegistry);
      this.Controls.Add(this.textPath);
      this.Controls.Add(this.listDetail);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MainMenuStrip = this.mainManu;
      this.Name = "FrmRegEdit";
      this.Text = "Registry Edit";
      this.Resize += new System.EventHandler(this.FrmRegEdit_Resize);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmRegEdit_FormClosing);
      this.Load += new System.EventHandler(this.FrmRegEdit_Load);
      this.cmnRegEditList.ResumeLayout(false);
      this.mainManu.ResumeLayout(false);
      this.mainManu.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
		}
		#endregion
		
		/// <summary>
		/// Set to the designer controls in Load and null until then; the Resize handler checks
		/// m_Path for that reason.
		/// </summary>
		System.Windows.Forms.TreeView m_Tree=null;
		System.Windows.Forms.ListView m_List=null;
		System.Windows.Forms.TextBox m_Path=null;

		RestoreReg restoreReg;

		/// <summary>
		/// Set by ModifyRegItems and cleared only after OnFileSave completes; Save As leaves it
		/// set, so closing still asks.
		/// </summary>
		private bool _modified;
		public bool MODIFIED
		{
			get
			{
				return _modified;
			}
			set
			{
				_modified = value;
			}
		}


		/// <summary>
		/// Text of the single top node; replaced by the device name when that name is not empty.
		/// </summary>
		string rootName="My Device";

		public
			FrmRegEdit(
				RestoreReg		reg
			)
		{
			restoreReg = reg;
			InitializeComponent();
		}
		void
			FrmRegEdit_Load(
				object		sender, 
				EventArgs	e
			)
		{
			m_Tree = treeRegistry;
			m_List = listDetail;
			m_Path = textPath;

			// Layout comes before InitList because the column widths are taken from the list's
			// width at this moment and are not recomputed when the form is later maximized.
			ResizeControls();

			InitList();

			ViewDeviceRegFile();

			WindowState = System.Windows.Forms.FormWindowState.Maximized;
		}
		void
			FrmRegEdit_FormClosing(
				object							sender,
				System.Windows.Forms.FormClosingEventArgs	e
			)
		{
			// The close is never cancelled here: declining simply closes without saving, and a
			// failed save still lets the form close.
			if(MODIFIED == false) return;

			string msg="";
			msg += string.Format("Save Modifications?\n");

			if(System.Windows.Forms.DialogResult.Yes !=
				System.Windows.Forms.MessageBox.Show(
					msg, "Confirm",
					System.Windows.Forms.MessageBoxButtons.YesNo,
					System.Windows.Forms.MessageBoxIcon.Question,
					System.Windows.Forms.MessageBoxDefaultButton.Button1)) return;

			OnFileSave();
		}

		void
			FrmRegEdit_Resize(
				object		sender, 
				EventArgs	e
			)
		{
			// Scaling to the screen's font resizes the form inside InitializeComponent, before
			// Load has set the controls that ResizeControls lays out.
			if(m_Path == null) return;
			ResizeControls();
		}
		void
			treeRegistry_AfterSelect(
				object							sender, 
				System.Windows.Forms.TreeViewEventArgs	e
			)
		{
			if(actOnTreeSelectionChanged == false)
				return;

			System.Windows.Forms.ListViewItem item;
			System.Windows.Forms.TreeNode node;
			CWaitCursor wait = new CWaitCursor();

			string AllRegValues;
			int index, start, count;

			string regName, regValue, regType;
			
			try
			{
				listDetail.Items.Clear();

				node = e.Node;
				// The path is shown even for nodes that have no values, such as the hive nodes.
				textPath.Text = node.FullPath;
				
				if(null==node.Tag) 
					return;

				AllRegValues = (string) node.Tag;

				listDetail.BeginUpdate();

				// count starts at -1 so that after the increment it equals the index of the row
				// about to be added; the list was cleared above, so rows and indices match.
				start = 0;
				count = -1;
				while(start < AllRegValues.Length)
				{
					count ++;

					index = RestoreReg.ExtractItem(
						AllRegValues, start, out regName, out regType ,out regValue );

					// ExtractItem returns the position after the item it read; if that does not
					// move forward, the loop stops instead of spinning on malformed text.
					if(index <= start)
						break;

					start = index;

					item = new System.Windows.Forms.ListViewItem();

					index = 0;
					item.Text = regName;
					listDetail.Items.Add(item);
					listDetail.Items[count].SubItems.Add(regType);
					listDetail.Items[count].SubItems.Add(regValue);

				}
				listDetail.EndUpdate();
			}
			finally
			{
				// Disposing in finally restores the cursor on the early return for an untagged
				// node as well.
				wait.Dispose();
			}
		}
		private void mitFileSave_Click(
				object		sender, 
				EventArgs	e
			)
		{
			OnFileSave();
		}

		private void mitFileSaveAs_Click(
				object		sender, 
				EventArgs	e
			)
		{
			string	filter = ("backup files (*.rbk)|*.rbk|All files (*.*)|*.*");
			int		filterIndex= 0;

			System.Windows.Forms.SaveFileDialog		dlg;

			dlg = new System.Windows.Forms.SaveFileDialog();

			dlg.Filter = filter;
			dlg.FilterIndex = filterIndex;

			System.Windows.Forms.DialogResult result;
			
			result = dlg.ShowDialog();

			if(result != System.Windows.Forms.DialogResult.OK) return;

			// The chosen file receives the whole tree, but MODIFIED is left unchanged.
			FileSaveAs(dlg.FileName);
		}
		void
			ResizeControls()
		{
			int height;
			int width;
			int xLoc;
			int yLoc;

			System.Drawing.Rectangle rect;

			// Lays out the path box across the top under the menu, the tree in the left 40% and
			// the list in the rest. For a 402x347 client area and a 24-pixel menu: the path box
			// sits at y 24, the tree is 160 wide and the list 242 wide at x 160, both 303 high
			// (323 minus a 20-pixel box).
			rect = this.ClientRectangle;

			height = MainMenuStrip.Height ;

			rect.Height -= height;
			rect.Offset(0, height);

			m_Path.Width = rect.Width;

			xLoc = rect.Left;
			yLoc = rect.Top;

			m_Path.Left = xLoc;
			m_Path.Top = yLoc;
			yLoc += m_Path.Height;

			height = rect.Height - m_Path.Height;

			width = (int)( ((float)rect.Width) * 0.4  );

			m_Tree.Width = width;
			m_Tree.Height = height;
			m_Tree.Left = xLoc;
			m_Tree.Top = yLoc;

			width = rect.Width - m_Tree.Width;

			m_List.Width = width ;
			m_List.Height = height;
			m_List.Left = xLoc + m_Tree.Width;
			m_List.Top = yLoc;
		}
		void 
			InitList()
		{
			listDetail.View = System.Windows.Forms.View.Details;

			System.Drawing.Rectangle rect = listDetail.ClientRectangle;
			// Columns take 3, 2 and 4 fifths of the width, 1.8 times the list's width in all. A
			// 240-pixel list gives colw 48 and widths 144, 96 and 192.
			float   fcolw = rect.Width * 0.2f;
			int     colw;

			colw =  (int)fcolw;
			listDetail.Columns.Add("Name", colw*3, 
				System.Windows.Forms.HorizontalAlignment.Left );
			listDetail.Columns.Add("Type", colw*2,
				System.Windows.Forms.HorizontalAlignment.Left );
			listDetail.Columns.Add("Data", colw*4,
				System.Windows.Forms.HorizontalAlignment.Left );
		}
		void
			ViewDeviceRegFile()
		{
			
			RestoreReg		reg = restoreReg;

			string					deviceName;
			
			deviceName = reg.DeviceName;
			if(deviceName.Length > 0)
			{
				rootName = reg.DeviceName;
			}
			else
			{
				rootName = "My Device";
			}

			using(new CWaitCursor() )
			{
				listDetail.Items.Clear();
				textPath.Text = "";
				
				PopulateTreee(reg);
			}
		}
		void
			PopulateTreee(RestoreReg reg)
		{
			
			actOnTreeSelectionChanged = false;

			bool rc = false;

			ClearTree();

			treeRegistry.BeginUpdate();
			System.Windows.Forms.TreeNode topNode = treeRegistry.Nodes.Add(rootName);
			System.IntPtr hKeyRoot;
			string subKey="";
			string items="";

			// RetriveKey hands back one key per call, with its hive handle, sub key path and
			// encoded values, and returns IntPtr.Zero when there are none left.
			while( System.IntPtr.Zero != (hKeyRoot = reg.RetriveKey(out subKey,out items)) )
			{
				AddResigtry(hKeyRoot, subKey, items);
			}
			rc = true;
			topNode.Expand();
			treeRegistry.EndUpdate();

			actOnTreeSelectionChanged = true;
			
			if(rc == false)
				System.Windows.Forms.MessageBox.Show("Registry could not be retrieved");

		}
		void
			AddResigtry(
				System.IntPtr	hKeyRoot, 
				string		subKey, 
				string		items
			)
		{
			System.Windows.Forms.TreeNode node;

			string defName="";
			// Only the four hive handles tested here are placed; a key under any other handle is
			// dropped.
			if(hKeyRoot == IXVALIO.PInvoke_InMobDev.HKEY.CLASSES_ROOT)
			{
				defName = "HKEY_CLASSES_ROOT";
			}
			else if(hKeyRoot == IXVALIO.PInvoke_InMobDev.HKEY.CURRENT_USER)
			{
				defName = "HKEY_CURRENT_USER";
			}
			else if(hKeyRoot == IXVALIO.PInvoke_InMobDev.HKEY.LOCAL_MACHINE)
			{
				defName = "HKEY_LOCAL_MACHINE";
			}
			else if(hKeyRoot == IXVALIO.PInvoke_InMobDev.HKEY.USERS)
			{
				defName = "HKEY_USERS";
			}
			else
			{
				return;
			}

			// Empty segments from leading, trailing or doubled backslashes are skipped. For
			// example, CURRENT_USER with "Software\\A" ends at My Device > HKEY_CURRENT_USER >
			// Software > A.
			string[] keys =  subKey.Split( '\\');

			node = GetNode( m_Tree.Nodes[0], defName );

			foreach( string s in keys )
			{
				if( s.Length > 0 ) node = GetNode(node, s);	
			}

			if(node==null) return;

			// A key reported with no values keeps any Tag it already has; a later report with
			// values for the same path replaces the Tag.
			if(items.Length > 0) node.Tag = items;

		}
		void
			ClearTree()
		{
			while(treeRegistry.Nodes.Count > 0)
			{
				treeRegistry.Nodes.RemoveAt(0);
			}
		}
		System.Windows.Forms.TreeNode
			GetNode(		
				System.Windows.Forms.TreeNode		rootNode,
				string								nodeText
			)
		{
			System.Windows.Forms.TreeNode		node=null;

			// Matches the first child whose text is exactly equal (case-sensitive), else adds one,
			// so repeated paths share nodes.
			for(int index=0, count =  rootNode.Nodes.Count;
					index < count; index ++)
			{
				if(rootNode.Nodes[index].Text == nodeText)
				{
					node = rootNode.Nodes[index];
					break;
				}
			}
			if(node==null)
				node = rootNode.Nodes.Add(nodeText);

			return node;
		}
		void
			OnFileSave()
		{
			if(MODIFIED==false) return;

			RestoreReg reg = restoreReg;


			int		pos = 100;
			string	tempFileName;
			tempFileName = reg.FileName;

			// The temporary file goes in the backup's directory; if the name has no separator, pos
			// is -1 and the result is just "~bktmp" in the current directory.
			pos = tempFileName.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
			
			tempFileName = tempFileName.Substring(0, pos+1);
			tempFileName = tempFileName + "~bktmp";

			// The backup is written to a temporary file beside it and replaced only once that is
			// whole, so a failed save leaves the backup as it was.
			if(FileSaveAs( tempFileName )==false) return;
			// Copying the bytes over the existing file, rather than renaming, keeps the original
			// path; the temporary file is then removed.
			System.IO.File.WriteAllBytes(reg.FileName, System.IO.File.ReadAllBytes(tempFileName));
			System.IO.File.Delete(tempFileName);
			MODIFIED = false;
		}
		bool
			FileSaveAs(
				string			fileName
			)
		{
			BackupReg		bk = new BackupReg();
			if(bk.Create(fileName )==false) return false;

			RestoreReg		reg = restoreReg;

			System.Windows.Forms.TreeNode		root;

			int		index;
			int		count;

			string			deviceName;
			bool			rc = false;

			using(new CWaitCursor() )
			{
				deviceName = reg.DeviceName;
				// The device name is written as extra data before any key, so it precedes the key
				// data in the file.
				if(bk.PutExtraData( IXVALIO.Utilities.FileIO.FileIO.DEVICE_ID, 1, deviceName )== false ) goto EXIT;

				root = treeRegistry.Nodes[0];

				count = root.GetNodeCount(false);

				rc = false;

				// Each child of the top node is a hive; EnumSaveKey walks each one depth-first,
				// and the first failure stops the save.
				for(index=0; index < count; index ++)
				{
					rc = EnumSaveKey(bk, root.Nodes[index]);
					if(rc==false) goto EXIT;
				}
				rc = true;
			}

EXIT:
			bk.Close();

			if(rc==false)
			{
				// A partly written file is deleted, so a failed save leaves no file at that name;
				// Save writes to a temporary file, so the backup itself stays.
				bk.DeleteFile();
				string message = "Registry information could not be saved";
				System.Windows.Forms.MessageBox.Show(message, "File error" );
			}

			return rc;
		}
		bool
			EnumSaveKey(
				BackupReg							bk, 
				System.Windows.Forms.TreeNode		node
			)
		{
			string			items;
			bool			rc= true;

			// Each node's own values are written before its children. Untagged nodes write
			// nothing, but their children are still visited.
			if(node.Tag != null)
			{
				items = (string) node.Tag;
				
				string		subKey;
				string		keyRoot;

				GetNodeRegistryStrings(out keyRoot, out subKey, node);

				rc = WriteKeyValues(
					bk, 
					items, 
					keyRoot,
					subKey
				);
				if(rc==false) return false;

			}
			for(int index = 0, count = node.Nodes.Count; 
				index < count; index ++)
			{
				rc = EnumSaveKey(bk, node.Nodes[index]);
				if(rc==false) return false;
			}
			return rc;
		}
		bool
			WriteKeyValues(
				BackupReg			bk,
				string				items,
				string				keyRoot,
				string				subKey
			)
		{
			string		line="";
			
			string		name="";
			int			type=0;
			string		value="";

			int 		index = 0;
			int			count = 0;

			// A null value string is treated as empty and yields an empty line. Here the type
			// comes out of ExtractItem as a number.
			if(items != null)
				count = items.Length;
			

			while(index < count)
			{
				index = RestoreReg.ExtractItem(items, index, 
					out name, out type, out value );
				
				// All values of the key are joined into one line, each as name, type and value
				// behind the FileIO markers.
				line += IXVALIO.Utilities.FileIO.FileIO.NAME_BEGIN;
				line += name;
				line += IXVALIO.Utilities.FileIO.FileIO.TYPE_BEGIN;
				line += type;
				line += IXVALIO.Utilities.FileIO.FileIO.VALUE_BEGIN;
				line += value;
				
			}
			
			return bk.WriteKey( keyRoot, subKey, line);
		}
		void
			GetNodeRegistryStrings(
				out string							keyRoot, 
				out string							subKey, 
				System.Windows.Forms.TreeNode		node
			)
		{
			keyRoot = "";
			subKey = "";

			System.Collections.ArrayList		path = GetFullPath(node);
			
			// The first path element is the hive name and the rest is joined with backslashes.
			// Path [HKEY_LOCAL_MACHINE, Software, A] gives keyRoot "HKEY_LOCAL_MACHINE" and subKey
			// "Software\\A"; a hive node gives an empty subKey.
			if(path.Count ==0) return;

			foreach( string s in path)
			{
				keyRoot = s;
				break;
			}
			path.RemoveAt(0);
			subKey = "";
			foreach( string s in path)
			{
				if (subKey.Length != 0)
					subKey = subKey + "\\";
				subKey = subKey + s;
			}
			
		}
		System.Collections.ArrayList
			GetFullPath(
				System.Windows.Forms.TreeNode		nodeCurrent
			)
		{
			System.Collections.ArrayList			fullPath = new System.Collections.ArrayList();

			// Climbs parents up to but not including the top device node, inserting at the front
			// so the hive comes first.
			for(System.Windows.Forms.TreeNode node = nodeCurrent, stop = treeRegistry.Nodes[0]; 
				node != stop; node = node.Parent)
			{
				fullPath.Insert(0, node.Text);
			}

			return fullPath;
		}
		void 
			mitModify_Click(
				object sender, 
				EventArgs e
			)
		{
			if(listDetail.SelectedIndices.Count==0) return;
			// Only the first selected row is edited.
			int selectedItemI = listDetail.SelectedIndices[0];

			System.Windows.Forms.ListViewItem		item;
			
			string	name;
			string	type;
			string	value;

			item = listDetail.Items[selectedItemI];
			name = item.Text;
			type = item.SubItems[1].Text;
			value = item.SubItems[2].Text;

			FrmModifyValue		frm = new FrmModifyValue();

			frm.NAME = name;
			frm.TYPE = type;
			frm.VALUE = value;

			System.Windows.Forms.DialogResult result;

			result = frm.ShowDialog();
			// The value is read before Dispose; cancelling the dialog or returning the same text
			// changes nothing and leaves MODIFIED as it was.
			string newValue = frm.VALUE;
			frm.Dispose();

			if(result != System.Windows.Forms.DialogResult.OK) return;

			if(value == newValue) return;
			value = newValue;

			item.SubItems[2].Text = value;
			ModifyRegItems();
		}
		void
			ModifyRegItems()
		{

			System.Windows.Forms.TreeNode		node;
			// Rebuilds the selected node's Tag from every list row in order. This relies on the
			// rows still matching the Tag's items one for one, as AfterSelect created them.
			node = treeRegistry.SelectedNode;
			
			string items = "";

			string type;

			System.Windows.Forms.ListViewItem		item;

			// A row whose value is shown as it was read keeps its item as read, so values of the
			// types that the list shows as another type keep their type and data.
			string	read = (string) node.Tag;
			int		start = 0, next;
			string	readName, readType, readValue;

			for(int index =0, count = listDetail.Items.Count;
				index < count; index ++)
			{
				item = listDetail.Items[index];

				next = RestoreReg.ExtractItem(read, start, out readName, out readType, out readValue);
				if(readValue == item.SubItems[2].Text)
				{
					items += read.Substring(start, next - start);
					start = next;
					continue;
				}
				start = next;

				items += IXVALIO.Utilities.FileIO.FileIO.NAME_BEGIN;
				items += item.Text;
				
				type = item.SubItems[1].Text;
				int t;
				// The type name shown in the list is turned back into its numeric type for
				// storage.
				t = Microsoft.WindowsMobile.SharedSource.Utilities.Registry.RegValueTypeToInt32( type );
				items += IXVALIO.Utilities.FileIO.FileIO.TYPE_BEGIN;
				items += t;

				// From here the variable type holds the row's value text, which is re-encoded
				// according to the numeric type.
				type = item.SubItems[2].Text;

				switch(t)
				{
					// Binary data is written exactly as shown in the list.
					case (int)Microsoft.WindowsMobile.SharedSource.Utilities.Registry.ValueType.REG_BINARY:
						break;
					case (int)Microsoft.WindowsMobile.SharedSource.Utilities.Registry.ValueType.REG_DWORD:
						int		numI;
						byte[]	numB;
						// A DWORD row is parsed as a number and stored as the hex text of its
						// BitConverter bytes.
						numI = IXVALIO.Methods.Convert.StringToInt32(type);
						numB = System.BitConverter.GetBytes(numI);
						type = IXVALIO.Utilities.FileIO.FileIO.HexToString(numB);
						break;
					case (int)Microsoft.WindowsMobile.SharedSource.Utilities.Registry.ValueType.REG_STRING:
						// String rows are stored as the hex text of their UTF-16 bytes, with
						// "0000" appended as a terminator.
						numB = System.Text.Encoding.Unicode.GetBytes(type);
						type = IXVALIO.Utilities.FileIO.FileIO.HexToString(numB);
						type += "0000";
						break;
					default:
						// An edited value of any other type is written with empty data.
						type = "";
						break;
				}
				items += IXVALIO.Utilities.FileIO.FileIO.VALUE_BEGIN;
				items += type;				
			}

			node.Tag = items;

			MODIFIED = true;
		}
	}
}
