/*
 * Loads registry backup files and shows them as a tree of keys with a list of values. Each view
 * path opens a RestoreReg, sets the root caption in ViewDeviceRegFile and rebuilds the tree in
 * PopulateTreee. That loop drains keys from the reader, and AddResigtry turns each one into a
 * chain of nodes under a hive node, keeping the key's raw item text in the node's Tag. Selecting a
 * node parses that text into list rows. The Import and Export menus share one lazily opened device
 * handle to copy backup files between the device and the local working folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using IXVALIO.PInvoke_InMobDev;

namespace Registry_Manager
{
    public partial class FrmMain : Form
    {
        protected byte _encrypt = 0;

        /// <summary>
        /// Device handle from InMobDev_Connect; zero means not connected, so Import and Export
        /// connect on first use and then reuse it.
        /// </summary>
        IntPtr inMobDev = IntPtr.Zero;

        /// <summary>
        /// Kept false while the tree is rebuilt, so selection changes caused by clearing and adding
        /// nodes do not reach treeRegistry_AfterSelect.
        /// </summary>
        private bool actOnTreeSelectionChanged = false;
        private Rectangle rcForm;
        private Rectangle rcTree;
        private Rectangle rcList;
        private Rectangle rcText;
        /// <summary>
        /// Parent of the hive nodes; AddResigtry relies on PopulateTreee having created it first.
        /// </summary>
        private TreeNode rootNode = null;
        private TreeView m_Tree = null;

        private string rootName = "";
        /// <summary>
        /// Files are named by appending to this folder, so it must end with a backslash.
        /// </summary>
        private string workingFolder = @"c:\InRegMan\";
        private string filter = "backup files (*.rbk)|*.rbk|All files (*.*)|*.*";
        private int filterIndex = 0;


        public FrmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens one specific local file; if Open fails, the current tree is left as it was.
        /// </summary>
        private void OpenRegistryFile( string file )
        {
            RestoreReg reg = new RestoreReg();
            if ( !reg.Open( file ) )
                return;
            
            ViewDeviceRegFile( reg );
        }

        private void PopulateTreee( RestoreReg reg )
        {
            bool ok = false;

            actOnTreeSelectionChanged = false;
            // Each view replaces the previous one, so the old tree is cleared before the new root
            // is added.
            ClearTree();

            treeRegistry.BeginUpdate();
            rootNode = treeRegistry.Nodes.Add( rootName );
            IntPtr hKeyRoot;
            string subKey = "";
            string items = "";

            // The reader hands out keys one at a time, and a zero root handle ends the loop.
            while ( IntPtr.Zero != ( hKeyRoot = reg.RetriveKey( out subKey, out items ) ) )
            {
                AddResigtry( hKeyRoot, subKey, items );
            }

            ok = true;
            rootNode.Expand();
            treeRegistry.EndUpdate();
            actOnTreeSelectionChanged = true;

            if ( !ok )
                MessageBox.Show( "Registry could not be retrieved" );
        }

        private void ClearTree()
        {
            while ( treeRegistry.Nodes.Count > 0 )
            {
                treeRegistry.Nodes.RemoveAt( 0 );
            }
        }

        /// <summary>
        /// Reads one key from a raw buffer at offset ptr, adds it to the tree and returns the
        /// number of bytes consumed. For example, ptr 100 and a returned offset of 160 give 60.
        /// </summary>
        private int RestoreKey( byte[] data, int ptr, ref int bufSize )
        {
            int start = ptr;
            int ptrNew;
            int length;

            IntPtr hKeyRoot;
            string subKey = "";
            string items = "";

            ptrNew = RestoreReg.RetriveKey( data, ptr, ref bufSize, out hKeyRoot, out subKey, out items );
            length = ptrNew - ptr;

            AddResigtry( hKeyRoot, subKey, items );

            ptr += length;
            return ( ptr - start );
        }

        /// <summary>
        /// A key whose root handle is not one of the four known hives is dropped without a message.
        /// </summary>
        private void AddResigtry( IntPtr hKeyRoot, string subKey, string items )
        {
            TreeNode parentNode;
            string topNode;
            if ( hKeyRoot == HKEY.CLASSES_ROOT )
                topNode = "HKEY_CLASSES_ROOT";
            else if ( hKeyRoot == HKEY.CURRENT_USER )
                topNode = "HKEY_CURRENT_USER";
            else if ( hKeyRoot == HKEY.LOCAL_MACHINE )
                topNode = "HKEY_LOCAL_MACHINE";
            else if ( hKeyRoot == HKEY.USERS )
                topNode = "HKEY_USERS";
            else
            {
                // error in file !!!
                return;
            }

            string keyStr = subKey;
            // Empty segments are skipped, so "Software\\Foo\\" and "\\Software\\Foo" both end at
            // the same Software > Foo node.
            string[] keyEntry = keyStr.Split( '\\' );
            parentNode = GetNode( rootNode, topNode );
            foreach( string key in keyEntry )
            {
                if ( key.Length == 0 )
                    continue;
                // GetNode creates missing levels, so keys that share a prefix share their nodes.
                parentNode = GetNode( parentNode, key );
            }

            if ( parentNode == null )
                return;

            // Empty item text leaves the node without a Tag, and a later key with the same path
            // replaces an earlier Tag.
            if ( items.Length > 0 )
                parentNode.Tag = items;
        }


        /// <summary>
        /// Searches only the direct children, comparing text exactly and case-sensitively. It
        /// returns the first match, or adds and returns a new child, so it never returns null.
        /// </summary>
        private TreeNode GetNode( TreeNode rootNode, string nodeText )
        {
            TreeNode expectedNode = null;
            int nodeCount = rootNode.Nodes.Count;
            for ( int i = 0; i < nodeCount; i++ )
            {
                if ( rootNode.Nodes[ i ].Text == nodeText )
                {
                    expectedNode = rootNode.Nodes[ i ];
                    break;
                }
            }

            if ( expectedNode == null )
                expectedNode = rootNode.Nodes.Add( nodeText );

            return expectedNode;
        }

        /// <summary>
        /// Name and Type each get a quarter of the list's client width, and Data gets the rest, so
        /// a width of 400 gives 100, 100 and 200. Columns are added and never removed, so this must
        /// run only once.
        /// </summary>
        private void InitList()
        {
            listDetail.View = View.Details;
            int width = listDetail.ClientRectangle.Width;

            int col0 = width / 4;
            listDetail.Columns.Add( "Name", col0, HorizontalAlignment.Left );
            width -= col0;

            int col1 = col0;
            listDetail.Columns.Add( "Type", col1, HorizontalAlignment.Left );
            width -= col1;

            int col2 = width;
            listDetail.Columns.Add( "Data", col2, HorizontalAlignment.Left );
        }

        private void ResizeControls()
        {
            Rectangle rcClient = this.ClientRectangle;

            int height;

            height = ( rcClient.Height - textPath.Height - treeRegistry.Top );
            // The tree gets 60% of the height left over after the menu bar and the path box. The
            // list gets the rest, so any rounding loss goes to the list. For example,
            // 391 - 20 - 24 = 347 gives 208 for the tree and 139 for the list.
            height = (int)( (float)height * 0.6 );
            // The tree height must be set before the list is sized, because the list is measured
            // from treeRegistry.Bottom.
            treeRegistry.Width = rcClient.Width;
            treeRegistry.Height = height;

            height = rcClient.Height - textPath.Height - treeRegistry.Bottom;
            listDetail.Width = rcClient.Width;
            listDetail.Height = height;

            listDetail.Top = treeRegistry.Bottom;

            textPath.Width = rcClient.Width;
            // Pins the path box to the bottom edge of the client area.
            int top = rcClient.Bottom - textPath.Height;
            textPath.Top = top;

        }

        #region Device
        /// <summary>
        /// Copies a device file into the working folder under its last backslash-separated name. On
        /// success the ref argument is replaced by the local path, so the caller goes on to use the
        /// local copy.
        /// </summary>
        private bool CopyFileFromDevice( ref string filePathName )
        {
            string localfilename;
            bool ok = false;

            localfilename = filePathName;

            string[] fn = localfilename.Split('\\');
            int nfn = fn.Length - 1;
            if( nfn < 0 )
                return false;

            string destPath = workingFolder + fn[ nfn ].ToString();

            ok = InMobDevNative.InMobDev_CopyFileFromDevice(
                filePathName,
                destPath
                );

            if ( ok )
                filePathName = destPath;
            else
            {
                string strMsg = "";
                strMsg += String.Format( "Failed to copy file: \n{0}\n", filePathName );
                strMsg += "\nFrom device to PC\n";
                strMsg += destPath;
                MessageBox.Show( strMsg );
            }

            return ok;
        }

        #endregion

        /// <summary>
        /// InitList must run before ResizeControls, because it reads the list's width at design
        /// size to split the columns.
        /// </summary>
        private void FrmMain_Load( object sender, EventArgs e )
        {
            rcForm = this.ClientRectangle;
            rcList = listDetail.ClientRectangle;
            rcText = textPath.ClientRectangle;
            rcTree = treeRegistry.ClientRectangle;
            m_Tree = treeRegistry;

            InitList();

            ResizeControls();
        }

        private void FrmMain_Resize( object sender, EventArgs e )
        {
            ResizeControls();
        }

        private void menuExport_Click( object sender, EventArgs e )
        {
           
            // Connection failure aborts here, before any file dialog is shown.
            if( inMobDev == IntPtr.Zero )
            {
                inMobDev = InMobDevNative.InMobDev_Connect();
                if ( inMobDev == IntPtr.Zero )
                {
                    MessageBox.Show( "  No device is connected  \n", "Error" );
                    return;
                }
            }
      
            OpenFileDialog dlgOpen = new OpenFileDialog();
            
            dlgOpen.InitialDirectory = this.workingFolder;
            dlgOpen.Filter = this.filter;
            dlgOpen.FilterIndex = filterIndex;
            dlgOpen.Multiselect = true;
            dlgOpen.Title = "Export File to Device";

            DialogResult res = dlgOpen.ShowDialog();
            if ( res != DialogResult.OK )
                return;

            int slashIndex;
            int numOfFiles = dlgOpen.FileNames.Length;
            string fn;

            // Every chosen file goes into this one fixed device folder, keeping only its file
            // name.
            string destPath = @"\Storage Card\InRegMan\";
            string destFile = "";
            using ( new CWaitCursor() )
            {
                for ( int i = 0; i < numOfFiles; i++ )
                {
                    fn = dlgOpen.FileNames[ i ];
                    slashIndex = fn.LastIndexOf( Path.DirectorySeparatorChar );
                    // The name is cut at the PC's own separator, a backslash on Windows and '/' under
                    // Mono on Linux. If there is none, LastIndexOf returns -1 and the whole name is used.
                    destFile = fn.Substring( slashIndex + 1 );
                    destFile = String.Format( "{0}{1}", destPath, destFile );

                    // A failed copy is shown, and the remaining files are still sent.
                    if ( !InMobDevNative.InMobDev_CopyFileToDevice( fn, destFile ) )
                        MessageBox.Show( String.Format( "Failed to copy file: \n{0}\n\nFrom PC to device\n{1}", fn, destFile ) );
                }
            }
        }

        private void menuImport_Click( object sender, EventArgs e )
        {
            // The connect result is not checked here; FrmDevice receives the handle even when it
            // is zero.
            if ( inMobDev == IntPtr.Zero )
            {
                inMobDev = InMobDevNative.InMobDev_Connect();
            }

            FrmDevice dev = new FrmDevice();
            dev.ppInMobDev = inMobDev;
            DialogResult res = dev.ShowDialog();
            if ( res != DialogResult.OK )
                return;

            string fn;
            using ( new CWaitCursor() )
            {
                fn = "";
                string srcPath = dev.PATH;
                foreach ( string file in dev.ItemList )
                {
                    // The source path and file name are joined by plain concatenation, so dev.PATH
                    // must end with a separator.
                    fn = String.Format( "{0}{1}", srcPath, file );

                    // The first failed copy ends the import, skipping the remaining files and the
                    // automatic open.
                    if ( !CopyFileFromDevice( ref fn ) )
                        return;
                }

                // Only a single imported file is opened. fn then holds its local path, because
                // CopyFileFromDevice rewrote it.
                if ( dev.ItemList.Count == 1 )
                    OpenRegistryFile( fn );
            }
        }

        private void menuRegView_Click( object sender, EventArgs e )
        {
            RestoreReg reg = new RestoreReg();
            reg.WORKINGFOLDER = this.workingFolder;
            // When Open returns false, nothing on the form changes.
            if ( !reg.Open() )
                return;

            ViewDeviceRegFile( reg );
        }

        private void menuRegEdit_Click( object sender, EventArgs e )
        {
            RestoreReg reg = new RestoreReg();
            reg.WORKINGFOLDER = this.workingFolder;
            if ( !reg.Open() )
                return;

            // The opened reader goes to the edit form, which runs modally, and this method does
            // not close it.
            FrmRegEdit frm = new FrmRegEdit( reg );

            frm.ShowDialog();
        }

        private void treeRegistry_AfterSelect( object sender, TreeViewEventArgs e )
        {
            if ( !actOnTreeSelectionChanged ) return;

            ListViewItem item;

            using ( new CWaitCursor() )
            {
                listDetail.Items.Clear();

                TreeNode node = e.Node;

                // The path and the cleared list are updated even for nodes that have no values.
                textPath.Text = node.FullPath;
                if ( node.Tag == null )
                    return;

                string list = (string)node.Tag;

                listDetail.BeginUpdate();
                int index = 0;
                int idx = -1;
                int ListIndex = -1;
                string name, type, data;

                while ( index < list.Length )
                {
                    ListIndex++;
                    // ExtractItem returns the offset where the next item starts; an offset that
                    // does not move forward stops the loop, so malformed text cannot make it spin
                    // forever.
                    idx = RestoreReg.ExtractItem( list, index, out name, out type, out data );
                    if ( idx <= index )
                        break;

                    index = idx;

                    item = new ListViewItem();

                    idx = 0;
                    item.Text = name;
                    listDetail.Items.Add( item );
                    // ListIndex matches the row just added, because the list was cleared before
                    // the loop and gains one row per pass.
                    listDetail.Items[ ListIndex ].SubItems.Add( type );
                    listDetail.Items[ ListIndex ].SubItems.Add( data );
                }
                listDetail.EndUpdate();
            }
        }

        private void ViewDeviceRegFile( RestoreReg reg )
        {
            // An empty device name shows as "My Device"; rootName must be set before
            // PopulateTreee, which uses it for the root node.
            this._encrypt = reg._encrypt;
            string str = reg.DeviceName;
            if ( str.Length > 0 )
                this.rootName = reg.DeviceName;
            else
                this.rootName = "My Device";

            using ( new CWaitCursor() )
            {
                listDetail.Items.Clear();
                textPath.Text = "";
                PopulateTreee( reg );
                // The reader is closed only after the tree is built, since by then all item text
                // lives in node Tags.
                reg.Close();
            }
        }
    }
}
