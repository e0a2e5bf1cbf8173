/*
 * Tests viewing a backup in FrmMain and editing one in FrmRegEdit. FrmMain opens a file through
 * OpenRegistryFile and shows the device as the tree root with the root keys under it. FrmRegEdit
 * takes an already opened RestoreReg, changes values through FrmModifyValue, and writes them back
 * to the same file. Modify and AssertSaved are the shared steps: one edits a row, the other
 * rereads the saved file.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Registry_Manager.Tests
{
    public class ViewEditTests
    {
        [Fact]
        public void ViewShowsTheDeviceItsKeysAndTheirValues()
        {
            string file = Backup.Sample(Backup.TempFile("view.rbk"));
            using (var frm = new FrmMain())
            {
                frm.Show();
                // Called by name, so no file dialog is needed.
                Ui.Call(frm, "OpenRegistryFile", file);

                var tree = Ui.Field<TreeView>(frm, "treeRegistry");
                Assert.Single(tree.Nodes);
                Assert.Equal("Phone1", tree.Nodes[0].Text);
                // The sample holds keys under two roots, HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
                Assert.Equal(2, tree.Nodes[0].Nodes.Count);
                Ui.Node(tree, @"Phone1\HKEY_CURRENT_USER\Control\Power");

                tree.SelectedNode = Ui.Node(tree, @"Phone1\HKEY_LOCAL_MACHINE\Software\Test");
                var list = Ui.Field<ListView>(frm, "listDetail");
                Assert.Equal(3, list.Items.Count);
                // Each row is name, type and value as text: a DWORD shows signed in decimal, and
                // binary data shows as hex digits.
                Assert.Equal(new[] { "Count", "REG_DWORD", "-5" }, Ui.Row(list.Items[0]));
                Assert.Equal(new[] { "Title", "REG_STRING", "Hello" }, Ui.Row(list.Items[1]));
                Assert.Equal(new[] { "Blob", "REG_BINARY", "0A0B0C" }, Ui.Row(list.Items[2]));
                // Selecting a node also fills textPath with the node's full path.
                Assert.Equal(@"Phone1\HKEY_LOCAL_MACHINE\Software\Test", Ui.Field<TextBox>(frm, "textPath").Text);

                // A file that is not a backup opens nothing: the tree stays as it was.
                string other = Backup.TempFile("other.txt");
                File.WriteAllText(other, "not a backup file");
                Ui.Call(frm, "OpenRegistryFile", other);
                Assert.Equal("Phone1", tree.Nodes[0].Text);
            }
        }

        /// <summary>
        /// Selects Software\Test in an open FrmRegEdit and modifies the given row as Modify does.
        /// </summary>
        static void Modify(FrmRegEdit frm, int row, string value)
        {
            var tree = Ui.Field<TreeView>(frm, "treeRegistry");
            tree.SelectedNode = Ui.Node(tree, @"Phone1\HKEY_LOCAL_MACHINE\Software\Test");
            var list = Ui.Field<ListView>(frm, "listDetail");
            // Modify acts on the selected row, so the row is selected before the menu click.
            list.Items[row].Selected = true;
            Ui.Answer(() => Ui.Click(frm, "mitModify_Click"), form =>
            {
                var modify = Assert.IsType<FrmModifyValue>(form);
                // The dialog opens already filled with the row's name and type.
                Assert.Equal(list.Items[row].Text, modify.NAME);
                Assert.Equal(list.Items[row].SubItems[1].Text, modify.TYPE);
                modify.VALUE = value;
                modify.DialogResult = DialogResult.OK;
            });
            // OK puts the new value into the list row and sets MODIFIED.
            Assert.Equal(value, list.Items[row].SubItems[2].Text);
            Assert.True(frm.MODIFIED);
        }

        /// <summary>
        /// Reads the backup again: its device name stays, and Software\Test holds these items.
        /// </summary>
        static void AssertSaved(string file, string items)
        {
            var again = new RestoreReg();
            Assert.True(again.Open(file));
            Assert.Equal("Phone1", again.DeviceName);
            string subKey, saved;
            // Only the first key is read, which in these files is Software\Test.
            again.RetriveKey(out subKey, out saved);
            Assert.Equal(@"Software\Test", subKey);
            Assert.Equal(items, saved);
            again.Close();
        }

        [Fact]
        public void EditModifiesAValueAndSaveWritesItToTheSameFileKeepingTheOtherValuesAsRead()
        {
            // An expandable and a multi-string value, which the list shows as binary and string.
            string others = Backup.Item("Path", 2, Backup.Text("%windir%")) + Backup.Item("List", 7, Backup.Text("a\0b") + "0000");
            // The extra values are written with type codes 2 and 7. After the save they must still
            // match, byte for byte, the items as they were read.
            string file = Backup.Write(Backup.TempFile("edit.rbk"), "Phone1", "HKEY_LOCAL_MACHINE", @"Software\Test",
                Backup.Item("Count", 4, Backup.Dword(-5)) + Backup.Item("Title", 1, Backup.Text("Hello")) + others);
            var reg = new RestoreReg();
            Assert.True(reg.Open(file));
            using (var frm = new FrmRegEdit(reg))
            {
                frm.Show();
                // Row 1 is Title, changed from Hello to Bye.
                Modify(frm, 1, "Bye");
                // Save writes back to the file that was opened and clears MODIFIED.
                Ui.Click(frm, "mitFileSave_Click");
                Assert.False(frm.MODIFIED);
            }
            AssertSaved(file, Backup.Item("Count", 4, Backup.Dword(-5)) + Backup.Item("Title", 1, Backup.Text("Bye")) + others);
            // No ~bktmp file may be left beside the backup after the save.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(file), "~bktmp")));
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksAndSaves()
        {
            string file = Backup.Sample(Backup.TempFile("close.rbk"));
            var reg = new RestoreReg();
            Assert.True(reg.Open(file));
            // Created without using, because the Close call below ends the form.
            var frm = new FrmRegEdit(reg);
            frm.Show();
            // Row 0 is Count, changed from -5 to 12.
            Modify(frm, 0, "12");
            // Closing with MODIFIED set asks whether to save. Yes writes the file before the form
            // closes.
            var asked = Ui.Answer(frm.Close, Ui.Press(DialogResult.Yes));
            Assert.Equal("Save Modifications?\n", Assert.Single(asked));
            // Title and Blob keep the sample's contents; only Count changes.
            AssertSaved(file, Backup.Item("Count", 4, Backup.Dword(12)) + Backup.Item("Title", 1, Backup.Text("Hello"))
                + Backup.Item("Blob", 3, "0A0B0C"));
        }
    }
}
