using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXVALIO.Utilities.FileIO;
using Registry_Manager;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Registry_Manager.Tests
{
    /// <summary>
    /// Reaches the forms' own members and answers their modal windows, as a person would.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, Any).Invoke(owner, args);
        }

        /// <summary>
        /// Clicks a menu item's or button's handler the way the form wires it.
        /// </summary>
        public static void Click(object owner, string handler)
        {
            Call(owner, handler, owner, EventArgs.Empty);
        }

        /// <summary>
        /// Runs run and answers the modal windows that open meanwhile, one answer each, in order;
        /// fails unless each answer was used. Returns the texts of the message boxes among them.
        /// </summary>
        public static List<string> Answer(Action run, params Action<Form>[] answers)
        {
            var texts = new List<string>();
            var seen = new HashSet<Form>();
            var queue = new Queue<Action<Form>>(answers);
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (queue.Count == 0 || !form.Modal || !form.Visible || !seen.Add(form)) continue;
                    FieldInfo text = form.GetType().GetField("msgbox_text", Any);
                    if (text != null) texts.Add((string)text.GetValue(form));
                    queue.Dequeue()(form);
                    return;
                }
            };
            timer.Start();
            try
            {
                run();
            }
            finally
            {
                timer.Dispose();
            }
            Assert.Empty(queue);
            return texts;
        }

        public static Action<Form> Press(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        /// <summary>
        /// Types a path into a file dialog's name box and presses its Open (or Save) button.
        /// </summary>
        public static Action<Form> PickFile(string path, string button = "Open")
        {
            return form =>
            {
                foreach (Control control in form.Controls)
                {
                    var name = control as ComboBox;
                    if (name != null && name.DropDownStyle != ComboBoxStyle.DropDownList) name.Text = path;
                }
                foreach (Control control in form.Controls)
                    if (control is Button && control.Text == button) ((Button)control).PerformClick();
            };
        }

        public static TreeNode Node(TreeView tree, string fullPath)
        {
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            foreach (string part in fullPath.Split('\\'))
            {
                node = null;
                foreach (TreeNode child in nodes)
                    if (child.Text == part) node = child;
                Assert.NotNull(node);
                nodes = node.Nodes;
            }
            return node;
        }

        public static string[] Row(ListViewItem item)
        {
            var cells = new List<string>();
            foreach (ListViewItem.ListViewSubItem cell in item.SubItems) cells.Add(cell.Text);
            return cells.ToArray();
        }
    }

    /// <summary>
    /// A start folder holding FrmMain's working folder c:\InRegMan\ (as Mono reads it under
    /// MONO_IOMAP=all) and a device folder "Phone2" with "Storage Card\InRegMan"; while it lives it
    /// is the current folder and, with a device, INMOBDEV_DEVICE names the device folder.
    /// </summary>
    sealed class Place : IDisposable
    {
        public readonly string Start = Path.Combine(Path.GetTempPath(), "regman-" + Guid.NewGuid().ToString("N"));
        public readonly string Working, Device;
        readonly string oldFolder = Environment.CurrentDirectory;

        public Place(bool deviceConnected)
        {
            Working = Path.Combine(Start, "c:", "InRegMan");
            Device = Path.Combine(Start, "Phone2");
            Directory.CreateDirectory(Working);
            Directory.CreateDirectory(Path.Combine(Device, "Storage Card", "InRegMan"));
            Environment.SetEnvironmentVariable("INMOBDEV_DEVICE", deviceConnected ? Device : null);
            Environment.CurrentDirectory = Start;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldFolder;
            Environment.SetEnvironmentVariable("INMOBDEV_DEVICE", null);
            Directory.Delete(Start, true);
        }
    }

    /// <summary>
    /// Writes backups through BackupReg, as the program saves them.
    /// </summary>
    static class Backup
    {
        public static string Dword(int value)
        {
            return FileIO.HexToString(BitConverter.GetBytes(value));
        }

        public static string Text(string value)
        {
            return FileIO.HexToString(System.Text.Encoding.Unicode.GetBytes(value)) + "0000";
        }

        public static string Item(string name, int type, string value)
        {
            return FileIO.NAME_BEGIN + name + FileIO.TYPE_BEGIN + type + FileIO.VALUE_BEGIN + value;
        }

        /// <summary>
        /// keys holds root, sub key and items, three strings a key.
        /// </summary>
        public static string Write(string path, string deviceName, params string[] keys)
        {
            var bk = new BackupReg();
            Assert.True(bk.Create(path));
            Assert.True(bk.PutExtraData(FileIO.DEVICE_ID, 1, deviceName));
            for (int i = 0; i < keys.Length; i += 3)
                Assert.True(bk.WriteKey(keys[i], keys[i + 1], keys[i + 2]));
            bk.Close();
            return path;
        }

        /// <summary>
        /// A device "Phone1" with a DWORD, a string and a binary value under HKLM and one key under
        /// HKCU.
        /// </summary>
        public static string Sample(string path)
        {
            return Write(path, "Phone1",
                "HKEY_LOCAL_MACHINE", @"Software\Test",
                Item("Count", 4, Dword(-5)) + Item("Title", 1, Text("Hello")) + Item("Blob", 3, "0A0B0C"),
                "HKEY_CURRENT_USER", @"Control\Power", Item("Level", 4, Dword(7)));
        }

        public static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "regman-tests");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }
    }
}
