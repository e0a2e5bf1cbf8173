using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using IXVALIO.PInvoke_InMobDev;

namespace Registry_Manager
{
    public partial class FrmDevice : Form
    {
        /// <summary>
        /// This must be set before the form loads. While it is zero, enumeration and listing do
        /// nothing.
        /// </summary>
        public IntPtr ppInMobDev = IntPtr.Zero;

        string rootName = "My Device";
        private TreeView m_Tree;

        private ListView m_List;

        private TextBox m_Path;

        /// <summary>
        /// This stays null until an item is chosen with double-click or Import.
        /// </summary>
        public ArrayList ItemList;

        /// <summary>
        /// This stays empty until an item is chosen.
        /// </summary>
        private string _path = "";
        public string PATH
        {
            get { return _path; }
        }

        public FrmDevice()
        {
            InitializeComponent();
        }

        #region Event handlers

        private void FrmDevice_Load(object sender, EventArgs e)
        {
            // These aliases must be set before ResizeControls and InitList, which use them.
            m_Tree = treeFolder;
            m_List = listDetail;
            m_Path = textPath;
            ResizeControls();
            // Runs after ResizeControls so the column widths come from the resized list width.
            InitList();
            PopulateTree();
            WindowState = FormWindowState.Maximized;
        }

        /// <summary>
        /// Populates the tree with the file system tree.
        /// </summary>
        void PopulateTree()
        {
            // Keeps the selections made inside EnumDirs from refreshing the list. AfterExpand
            // ignores this flag, so rootNode.Expand still fills the list.
            actOnTreeSelectionChanged = false;

            //tree start update
            m_Tree.BeginUpdate();

            //We clear the previously added items
            ClearTree();

            //Get the name of the device from the dll, if no device then say No device connected
            rootName = ""; //purge
            // With no device, the tree holds only this root, and EnumDirs returns at once.
            if (ppInMobDev == IntPtr.Zero)
            {
                rootName = "No device connected";
            }
            else
            {
                rootName = InMobDevNative.InMobDev_GetDeviceName(ppInMobDev);
            }

            // Setup root node in tree
            TreeNode rootNode = m_Tree.Nodes.Add(rootName);

            // Now get root node's level-one sub directories
            EnumDirs("\\", "*", rootNode);

            //Expand the root node
            rootNode.Expand();

            //tree end update
            m_Tree.EndUpdate();

            actOnTreeSelectionChanged = true;
        }

        /// <summary>
        /// Removes the items from the tree.
        /// </summary>
        void ClearTree()
        {
            while (m_Tree.Nodes.Count > 0)
                m_Tree.Nodes.RemoveAt(0);
        }

        /// <summary>
        /// Reads the directories children from the file system and populates the tree.
        /// </summary>
        int EnumDirs(string strPath, string strFilter, TreeNode nodeParent)
        {
            using (new CWaitCursor())
            {
                if (ppInMobDev == IntPtr.Zero)
                    return 0;

                //We set this to 0 because we want to calculate the number of subdirs below for each tree item we expand later, yes, quite tricky.
                int nCnt = 0;

                //We clear the tree's nodes.
                //We need to do this when the parent node is expanded, we remove all subitems.
                while (nodeParent.Nodes.Count > 0) nodeParent.Nodes.RemoveAt(0);

                //This structure is filled in with data used to initialize our file search.
                var WFD = new InMobDevNative.CE_FIND_DATA();

                //InMobDev_FindFirstFile Retrieves the name and 
                //attributes of the first file in the specified directory that matches the specified name. 
                string tmpPath = strPath + strFilter;
                IntPtr hFindFile = InMobDevNative.InMobDev_FindFirstFile(ppInMobDev, tmpPath, ref WFD);
                // An invalid handle means nothing matched, so the loop is skipped and no nodes are
                // added.
                bool fResult = (hFindFile != InMobDevNative.INVALID_HANDLE_VALUE);

                //The arraylist holds the directory names in our current level
                var arrDirs = new ArrayList();

                while (fResult)
                {
                    //if the directory attribute is set we do not have a file, we have a folder.
                    if (((WFD.dwFileAttributes & InMobDevNative.FILE_ATTRIBUTE_DIRECTORY) > 0))
                    {
                        //add the folder names to the array.
                        arrDirs.Add(WFD.Name);
                        nCnt++;
                    }
                    fResult = InMobDevNative.InMobDev_FindNextFile(ppInMobDev, hFindFile, ref WFD);
                }

                //cannot use m_tree.sort for arraylist
                arrDirs.Sort();

                //Loop thru the arraylist and get the subfolders in each folder.
                foreach (string name in arrDirs)
                {
                    //for each entry of the array list we create a tree node.
                    m_Tree.SelectedNode = nodeParent;
                    // Setting SelectedNode raises AfterSelect, which is why callers clear
                    // actOnTreeSelectionChanged around EnumDirs.
                    TreeNode newNode = m_Tree.SelectedNode.Nodes.Add(name);

                    // Paths passed in always end in a backslash, so root "\\" and folder "Windows"
                    // give "\Windows\*.*".
                    string strPath2 = string.Format("{0}{1}\\*.*", strPath, name);

                    //start a new search in the current tree node dir.
                    IntPtr hFindFile2 = InMobDevNative.InMobDev_FindFirstFile(ppInMobDev, strPath2, ref WFD);

                    //continue only if search is not equal to invalid handle
                    if (hFindFile2 != InMobDevNative.INVALID_HANDLE_VALUE)
                    {
                        // The outer loop left fResult false, so it must be reset before reusing it
                        // for this search.
                        fResult = true;
                        while (fResult)
                        {
                            //if the directory attribute is set we do not have a file, we have a folder.
                            if (((WFD.dwFileAttributes & InMobDevNative.FILE_ATTRIBUTE_DIRECTORY) > 0))
                            {
                                //We add the directory to the parent tree node and set its tag value to 1, 
                                //1 means that the subdirectories of this node still have to be read when it is expanded.
                                newNode.Nodes.Add(WFD.Name);
                                // Tag 1 plus this single placeholder child makes the node show an
                                // expand glyph without reading the whole subtree. BeforeExpand
                                // swaps the placeholder for the real children. Folders with no
                                // subfolders get no child and no tag.
                                newNode.Tag = 1;
                                break;
                            }
                            fResult = InMobDevNative.InMobDev_FindNextFile(ppInMobDev, hFindFile2, ref WFD);
                        }

                        //close the search file.
                        InMobDevNative.InMobDev_FindClose(ppInMobDev, hFindFile2); // Close the find handle.
                    }
                }

                //close the search file.
                if (hFindFile != InMobDevNative.INVALID_HANDLE_VALUE) InMobDevNative.InMobDev_FindClose(ppInMobDev, hFindFile);
                // This is the number of subfolders found at this level.
                return nCnt;
            }
        }

        /// <summary>
        /// True only outside tree rebuilds, so that AfterSelect refreshes the list only for user
        /// selections.
        /// </summary>
        bool actOnTreeSelectionChanged = false;

        /// <summary>
        /// This method is called when: 1. A tree node is selected, 
        /// 2. A tree node is expanded (this is done in treeFolder_AfterExpand). 
        /// The goal is to show the contents of the selected directory in the list view.
        /// </summary>
        private void OnTreeSelectionChanged()
        {
            if (ppInMobDev == IntPtr.Zero)
                return;

            using (new CWaitCursor())
            {
                //Clear the list view
                listDetail.BeginUpdate();
                listDetail.Items.Clear();

                //Set the path => Mydevice/dir
                TreeNode selNode = m_Tree.SelectedNode;
                // Shows the full node path, including the device name, unlike DirPath.
                textPath.Text = selNode.FullPath;

                string strPath;
                strPath = DirPath(selNode);
                // For example "\Windows\" becomes "\Windows\*".
                strPath = string.Format("{0}*", strPath);

                var WFD = new InMobDevNative.CE_FIND_DATA();
                var findHandle = InMobDevNative.InMobDev_FindFirstFile(ppInMobDev, strPath, ref WFD);
                bool fResult = (findHandle != InMobDevNative.INVALID_HANDLE_VALUE);

                var arrayDirLst = new ArrayList(); //dir
                var arrayFileLst = new ArrayList(); //file

                int nCnt = -1;
                while (fResult)
                {
                    // Folders and files are collected apart so that all folders are listed before
                    // any file.
                    if ((WFD.dwFileAttributes & InMobDevNative.FILE_ATTRIBUTE_DIRECTORY) != 0)
                    {
                        arrayDirLst.Add(WFD); //folder
                    }
                    else
                    {
                        arrayFileLst.Add(WFD); //file
                    }
                    fResult = InMobDevNative.InMobDev_FindNextFile(ppInMobDev, findHandle, ref WFD);
                }

                // Only a valid handle is closed; an empty or unreadable folder yields no items.
                if (findHandle != InMobDevNative.INVALID_HANDLE_VALUE) InMobDevNative.InMobDev_FindClose(ppInMobDev, findHandle);

                //arrayDirLst and arrayFileLst is sorted for alphabetical order

                //FOLDERS//
                arrayDirLst = Sort(arrayDirLst);

                //Place the sorted dir in list view
                foreach (InMobDevNative.CE_FIND_DATA findData in arrayDirLst)
                {
                    nCnt++;
                    //format columns with values
                    var lvItem = new ListViewItem();
                    lvItem.Text = findData.Name;
                    listDetail.Items.Add(lvItem);
                    lvItem.SubItems.Add(""); //no size for folder
                    lvItem.SubItems.Add("Folder");
                    lvItem.SubItems.Add(""); //no datetime for folder
                }

                //FILE//
                arrayFileLst = Sort(arrayFileLst);
                //Place the file in list view
                foreach (InMobDevNative.CE_FIND_DATA findata in arrayFileLst)
                {
                    nCnt++;
                    //format columns with values
                    var lvItem = new ListViewItem();
                    lvItem.Text = findata.Name;
                    listDetail.Items.Add(lvItem);

                    string strSize = InMobDevNative.InMobDev_FileSizeToString(findata.nFileSizeHigh, findata.nFileSizeLow);
                    lvItem.SubItems.Add(strSize);
                    lvItem.SubItems.Add("File");

                    strSize = InMobDevNative.InMobDev_FileDateTimeToString(findata.ftLastWriteTime);
                    lvItem.SubItems.Add(strSize);
                }
                listDetail.EndUpdate();
            }

        }

        string DirPath(TreeNode node)
        {
            string path = node.FullPath;
            // Strips the root node's text (the device name) from FullPath. Root "My Device" and
            // node "My Device\Windows" give "\Windows\", and the root itself gives "\". This
            // relies on the tree's path separator being a backslash.
            int len = m_Tree.Nodes[0].Text.Length;
            if (len > 0) path = path.Substring(len);
            path += "\\";
            return path;
        }

        /// <summary>
        /// Called when the tree view is used to expand a tree item just before fetching the directories children.
        /// The subdirectories of a node marked by EnumDirs are read here, so that the tree is filled one level at a time.
        /// </summary>
        private void treeFolder_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            TreeNode node = e.Node;
            // A null Tag means the children were already read, or the node has none.
            if (node.Tag == null) return;

            actOnTreeSelectionChanged = false;
            string strPath = DirPath(node);
            EnumDirs(strPath, "*", node);
            // Cleared so that later expansions keep the nodes already read instead of enumerating
            // again.
            node.Tag = null;
            actOnTreeSelectionChanged = true;
        }

        /// <summary>
        /// Sorts find data entries by name.
        /// </summary>
        ArrayList Sort(ArrayList list)
        {
            //This array contains the names
            var arSort = new ArrayList();
            var arList = new ArrayList();
            foreach (InMobDevNative.CE_FIND_DATA findData in list)
            {
                arSort.Add(findData.Name);
            }
            //Sort the names
            arSort.Sort();

            // Each sorted name takes the first entry with that name, so a duplicate name would
            // repeat the first entry. The matching is quadratic in the entry count.
            foreach (string name in arSort)
            {
                foreach (InMobDevNative.CE_FIND_DATA findData in list)
                {
                    if (findData.Name == name)
                    {
                        arList.Add(findData);
                        break;
                    }
                }
            }
            return arList;
        }

        /// <summary>
        /// When a tree node is expanded, the list view is updated with the contents of the selected directory.
        /// </summary>
        private void treeFolder_AfterExpand(object sender, TreeViewEventArgs e)
        {
            OnTreeSelectionChanged();
        }

        private void listDetail_DoubleClick(object sender, EventArgs e)
        {
            OnItemSelected();
        }

        private void OnItemSelected()
        {

            // PATH is the device-side folder in DirPath form, such as "\Windows\".
            _path = DirPath(m_Tree.SelectedNode);

            ListView.SelectedListViewItemCollection mList = m_List.SelectedItems;
            this.ItemList = new ArrayList();
            foreach (ListViewItem item in mList)
            {
                // Folders are skipped, so selecting only folders still returns OK with an empty
                // ItemList.
                if (!IsFolder(item))
                {
                    this.ItemList.Add(item.Text);
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        bool IsFolder(ListViewItem item)
        {
            // Index 2 is the Type column, and this only works while it holds the exact text
            // "Folder" set when the list is filled.
            return (item.SubItems[2].Text == "Folder");
        }

        #endregion

        private void ResizeControls()
        {
            Rectangle rcUsable = this.ClientRectangle;
            m_Path.Width = rcUsable.Width;

            int nHeight, nWidth;
            int nLeft = rcUsable.Left;
            int nTop = rcUsable.Top;
            m_Path.Left = nLeft;
            m_Path.Top = nTop;
            nTop += m_Path.Height;
            // Both panes fill the height below the path box.
            nHeight = rcUsable.Height - m_Path.Height;
            // The tree gets 40% of the width and the list the rest. A client 406 wide gives a tree
            // of 162 (406 * 0.4 = 162.4, truncated) and a list of 244 starting at x 162.
            nWidth = (int)(rcUsable.Width * 0.4);
            m_Tree.Width = nWidth;
            m_Tree.Height = nHeight;
            m_Tree.Left = nLeft;
            m_Tree.Top = nTop;
            nWidth = rcUsable.Width - m_Tree.Width;
            m_List.Width = nWidth;
            m_List.Height = nHeight;
            m_List.Left = nLeft + m_Tree.Width;
            m_List.Top = nTop;
        }

        private void FrmDevice_Resize(object sender, EventArgs e)
        {
            // Scaling to the screen's font resizes the form inside InitializeComponent, before
            // Load has set the controls that ResizeControls lays out.
            if (m_Path == null) return;
            ResizeControls();
        }

        /// <summary>
        /// Initializes the list.
        /// </summary>
        void InitList()
        {
            //view mode == report
            listDetail.View = View.Details;

            int nListWidth = listDetail.ClientRectangle.Width;
            // The columns take 3+2+1+3 = 9 fifths, which is 180% of the width. A list 240 wide
            // gives nCol 48 and columns of 144, 96, 48 and 144.
            float fltCol = nListWidth * 0.2f;
            int nCol = (int)fltCol;

            listDetail.Columns.Add("Name", nCol * 3, HorizontalAlignment.Left);
            listDetail.Columns.Add("Size", nCol * 2, HorizontalAlignment.Right);
            listDetail.Columns.Add("Type", nCol, HorizontalAlignment.Left);
            listDetail.Columns.Add("Date Modified", nCol * 3, HorizontalAlignment.Left);

        }

        private void treeFolder_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (!actOnTreeSelectionChanged) return;
            OnTreeSelectionChanged();
        }

        private void FrmDevice_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void mitImport_Click(object sender, EventArgs e)
        {
            OnItemSelected();
        }
    }
}
