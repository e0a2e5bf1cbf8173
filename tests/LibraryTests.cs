/*
 * Tests library pieces the app uses: CApp's About box, FileDlg in save and open modes, and
 * FileIO.CreateOutputFile called through a dialog or with a path. Ui.Answer drives the modal
 * windows, handing them to its answers in the order they open, and returns the texts of any
 * message boxes.
 */
using System.IO;
using System.Windows.Forms;
using IXVALIO.Utilities;
using IXVALIO.Utilities.FileIO;
using Xunit;

namespace Registry_Manager.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void AboutShowsTheNameAndVersion()
        {
            var app = new CApp("RegMan", "A1B2C3", "1.0");
            string caption = null;
            var texts = Ui.Answer(app.AppAbout, form =>
            {
                caption = form.Text;
                form.DialogResult = DialogResult.OK;
            });
            Assert.Equal("About RegMan", caption);
            // The message begins with the name line and the version line, each ending in \n.
            Assert.StartsWith("RegMan\nVersion 1.0\n", Assert.Single(texts));
        }

        [Fact]
        public void FileDlgAsksBeforeOverwritingOpensOnlyAFileThatIsThereAndCancelGivesNo()
        {
            // The trailing slash lets expected file names be built by plain concatenation.
            string folder = Path.GetDirectoryName(Backup.TempFile("x")) + "/";
            File.WriteAllText(folder + "old.rbk", "old");
            // FileDlg(false) is the save mode: choosing a name that already exists asks before
            // overwriting.
            using (var dlg = new FileDlg(false) { InitialDirectory = folder, Type = "rbk" })
            {
                DialogResult result = DialogResult.None;
                var asked = Ui.Answer(() => result = dlg.ShowDialog(), form =>
                {
                    Ui.Field<TextBox>(form, "tbName").Text = "old";
                    // BeginInvoke posts the OK click to the dialog's message queue, so the
                    // overwrite question it raises opens while the dialog is running and goes to
                    // the next answer.
                    form.BeginInvoke((MethodInvoker)(() => Ui.Click(form, "btnOK_Click")));
                }, Ui.Press(DialogResult.Yes));
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(folder + "old.rbk", dlg.FileName);
                Assert.Equal("Overwrite existing file?\n", Assert.Single(asked));
            }
            // FileDlg(true) is the open mode: a missing name raises "File not found" and leaves
            // the chooser open for another try.
            using (var dlg = new FileDlg(true) { InitialDirectory = folder, Type = "rbk" })
            {
                DialogResult result = DialogResult.None;
                var asked = Ui.Answer(() => result = dlg.ShowDialog(), form =>
                {
                    Ui.Field<TextBox>(form, "tbName").Text = "missing";
                    form.BeginInvoke((MethodInvoker)(() => Ui.Click(form, "btnOK_Click")));
                }, form =>
                {
                    // OK dismisses the message. Then an existing name and an OK click are posted
                    // to the chooser, which ends with OK.
                    form.DialogResult = DialogResult.OK;
                    dlg.BeginInvoke((MethodInvoker)(() =>
                    {
                        Ui.Field<TextBox>(dlg, "tbName").Text = "old";
                        Ui.Click(dlg, "btnOK_Click");
                    }));
                });
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(folder + "old.rbk", dlg.FileName);
                Assert.Equal("File not found\n", Assert.Single(asked));
            }
            // Cancel makes ShowDialog return No, not Cancel.
            using (var dlg = new FileDlg(true))
            {
                DialogResult result = DialogResult.None;
                Ui.Answer(() => result = dlg.ShowDialog(), form => Ui.Click(form, "btnCancel_Click"));
                Assert.Equal(DialogResult.No, result);
            }
        }

        [Fact]
        public void CreateOutputFileByDialogOrByPathCreatesTheMissingFolder()
        {
            // Deleting the folder first means the dialog path has to create it.
            string folder = Backup.TempFile("new-folder");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            FileStream stream = null;
            // The dialog overload is answered by picking saved.rbk in the missing folder with the
            // Save button. It returns an open stream, which is closed below.
            Ui.Answer(() => stream = FileIO.CreateOutputFile("backup files (*.rbk)|*.rbk", 0, folder),
                Ui.PickFile(Path.Combine(folder, "saved.rbk"), "Save"));
            Assert.True(Directory.Exists(folder));
            Assert.Equal(Path.Combine(folder, "saved.rbk"), stream.Name);
            stream.Close();

            // The folder exists by now, but its "new" subfolder does not, so the path overload
            // must create it.
            string byPath = Path.Combine(folder, "new", "out.rbk");
            FileIO.CreateOutputFile(byPath).Close();
            Assert.True(File.Exists(byPath));
        }
    }
}
