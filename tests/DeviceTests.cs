/*
 * Tests FrmMain's Import and Export menus against a Place, which provides a device folder and a
 * working folder, with or without a connected device. Ui.Answer runs a menu click and answers the
 * windows that click opens. The tests check what the device browser shows and which bytes are
 * copied where.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Registry_Manager.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void ImportShowsTheDeviceAndCopiesTheChosenBackupIntoTheWorkingFolder()
        {
            using (var place = new Place(true))
            using (var frm = new FrmMain())
            {
                // The backup sits in Docs on the device, so the browser must list Docs as the
                // first folder under the device root, next to Storage Card.
                Directory.CreateDirectory(Path.Combine(place.Device, "Docs"));
                string onDevice = Backup.Sample(Path.Combine(place.Device, "Docs", "phone.rbk"));
                frm.Show();

                Ui.Answer(() => Ui.Click(frm, "menuImport_Click"), form =>
                {
                    var dev = Assert.IsType<FrmDevice>(form);
                    var tree = Ui.Field<TreeView>(dev, "treeFolder");
                    Assert.Equal("Phone2", tree.Nodes[0].Text);
                    TreeNode card = Ui.Node(tree, @"Phone2\Storage Card");
                    Assert.Equal("Docs", tree.Nodes[0].Nodes[0].Text);
                    // Expands the card node before the lookup, to check that InRegMan shows under
                    // the expanded card.
                    card.Expand();
                    Ui.Node(tree, @"Phone2\Storage Card\InRegMan");

                    tree.SelectedNode = Ui.Node(tree, @"Phone2\Docs");
                    var list = Ui.Field<ListView>(dev, "listDetail");
                    Assert.Single(list.Items);
                    // A row gives name, size as a byte count (a 300-byte file shows "300 bytes"),
                    // kind, and the UTC write time to the minute.
                    Assert.Equal(new[] { "phone.rbk", new FileInfo(onDevice).Length + " bytes", "File",
                        File.GetLastWriteTimeUtc(onDevice).ToString("yyyy-MM-dd HH:mm") }, Ui.Row(list.Items[0]));
                    list.Items[0].Selected = true;
                    // Called by name as a row choice would be; the assertions after Answer expect
                    // the browser closed and the file copied.
                    Ui.Call(dev, "OnItemSelected");
                });

                // Import copies the chosen file into the working folder byte for byte and then
                // opens it. The main tree therefore shows the backup's device name, Phone1, not
                // the browser's root name, Phone2.
                Assert.Equal(File.ReadAllBytes(onDevice), File.ReadAllBytes(Path.Combine(place.Working, "phone.rbk")));
                var tree2 = Ui.Field<TreeView>(frm, "treeRegistry");
                Assert.Equal("Phone1", tree2.Nodes[0].Text);
                Ui.Node(tree2, @"Phone1\HKEY_LOCAL_MACHINE\Software\Test");
            }
        }

        [Fact]
        public void ExportCopiesTheChosenBackupToTheStorageCard()
        {
            using (var place = new Place(true))
            using (var frm = new FrmMain())
            {
                string backup = Backup.Sample(Path.Combine(place.Working, "out.rbk"));
                frm.Show();
                // PickFile answers the file dialog with the backup. Export copies it under the
                // same name into Storage Card\InRegMan on the device.
                Ui.Answer(() => Ui.Click(frm, "menuExport_Click"), Ui.PickFile(backup));
                Assert.Equal(File.ReadAllBytes(backup),
                    File.ReadAllBytes(Path.Combine(place.Device, "Storage Card", "InRegMan", "out.rbk")));
            }
        }

        [Fact]
        public void WithoutADeviceImportAndExportSayNoDeviceIsConnected()
        {
            using (new Place(false))
            using (var frm = new FrmMain())
            {
                frm.Show();
                string root = null;
                Ui.Answer(() => Ui.Click(frm, "menuImport_Click"), form =>
                {
                    root = Ui.Field<TreeView>(form, "treeFolder").Nodes[0].Text;
                    // Cancel closes the browser without choosing a file, so nothing is copied.
                    form.DialogResult = DialogResult.Cancel;
                });
                Assert.Equal("No device connected", root);

                // Without a device, Import still opens the browser with a placeholder root, but
                // Export shows only a message box, which is answered with OK.
                var texts = Ui.Answer(() => Ui.Click(frm, "menuExport_Click"), Ui.Press(DialogResult.OK));
                Assert.Equal("No device is connected", Assert.Single(texts).Trim());
            }
        }
    }
}
