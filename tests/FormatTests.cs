/*
 * Tests the backup file format at the FileIO and RestoreReg level: the header with its seed and
 * extra data, key blocks read through RetriveKey, items split by ExtractItem, and the number
 * parsers. Files are built either with the Backup helpers or directly with FileIO.Initialize,
 * PutExtraData and Write. Every write after Initialize uses the seed that Initialize hands back.
 * Each file is then read back and compared as "subKey|items" strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IXVALIO.Utilities.FileIO;
using Xunit;
using Conv = IXVALIO.Methods.Convert;

namespace Registry_Manager.Tests
{
    /// <summary>
    /// The backup file format that View, Edit, Import and Export rest on.
    /// </summary>
    public class FormatTests
    {
        /// <summary>
        /// The signature that writer and reader must both pass. InitRead refuses a file written
        /// with any other.
        /// </summary>
        const string Id = "REGISTRY_KEY_FILE";

        [Fact]
        public void TheHeaderGivesBackItsSeedAndExtraDataAndRefusesOtherFiles()
        {
            string path = Backup.TempFile("header.rbk");
            byte seed = 1;
            using (var fs = FileIO.CreateOutputFile(path))
            {
                // Initialize replaces the seed passed in by ref. The test checks that the new seed
                // lies in 16..255 and that InitRead returns the same value.
                Assert.True(FileIO.Initialize(fs, Id, ref seed, null));
                Assert.True(FileIO.PutExtraData(fs, "EXTRA", seed));
            }
            Assert.InRange(seed, 16, 255);
            using (var fs = File.OpenRead(path))
            {
                byte read = 0;
                byte[] extra = null;
                Assert.True(FileIO.InitRead(fs, Id, ref read, ref extra));
                Assert.Equal(seed, read);
                Assert.Equal("EXTRA", Encoding.ASCII.GetString(extra));
                // An id that differs only in its last letter makes InitRead return false.
                Assert.False(FileIO.InitRead(fs, "REGISTRY_KEY_FILX", ref read, ref extra));
            }
            // A header cut short after a good signature.
            File.WriteAllBytes(path, new byte[] { 0x20, 0x20 ^ 0xba, 0x20, 0x20, 0x20 });
            // InitRead must return false on this truncated file rather than throw.
            using (var fs = File.OpenRead(path))
            {
                byte read = 0;
                byte[] extra = null;
                Assert.False(FileIO.InitRead(fs, Id, ref read, ref extra));
            }
        }

        /// <summary>
        /// Collects every key as "subKey|items" until RetriveKey returns IntPtr.Zero. It hands the
        /// reader back so callers can still read DeviceName after Close.
        /// </summary>
        static List<string> ReadKeys(string path, out RestoreReg reg)
        {
            reg = new RestoreReg();
            Assert.True(reg.Open(path));
            var keys = new List<string>();
            string subKey, items;
            // A zero handle marks the end; any other value means subKey and items were filled.
            while (reg.RetriveKey(out subKey, out items) != IntPtr.Zero)
                keys.Add(subKey + "|" + items);
            reg.Close();
            return keys;
        }

        [Fact]
        public void ABackupBiggerThanTheReadBufferGivesEveryKeyOnceInOrder()
        {
            var keys = new List<string>();
            var expected = new List<string>();
            // 200 keys with one DWORD each push the file past 10 KB, so reading must cross buffer
            // refills without losing or repeating a key.
            for (int i = 0; i < 200; i++)
            {
                string item = Backup.Item("V", 4, Backup.Dword(i));
                keys.AddRange(new[] { "HKEY_LOCAL_MACHINE", @"Software\K" + i, item });
                expected.Add(@"Software\K" + i + "|" + item);
            }
            string path = Backup.Write(Backup.TempFile("many.rbk"), "Phone1", keys.ToArray());
            Assert.True(new FileInfo(path).Length > 10 * 1024);
            RestoreReg reg;
            Assert.Equal(expected, ReadKeys(path, out reg));
        }

        [Fact]
        public void AKeyBlockBiggerThanTheReadBufferIsReadWhole()
        {
            // One 12000-character binary item makes a single block bigger than the buffer. The key
            // written after it must still come out intact.
            string big = Backup.Item("Blob", 3, new string('A', 12000));
            string small = Backup.Item("V", 4, Backup.Dword(1));
            string path = Backup.Write(Backup.TempFile("big.rbk"), "Phone1",
                "HKEY_LOCAL_MACHINE", "Big", big, "HKEY_USERS", "After", small);
            RestoreReg reg;
            // The root name is not part of subKey: each key reads back as its path plus its items
            // only.
            Assert.Equal(new[] { "Big|" + big, "After|" + small }, ReadKeys(path, out reg));
        }

        [Fact]
        public void ABackupWithNoKeysGivesOnlyTheDeviceName()
        {
            string path = Backup.Write(Backup.TempFile("empty.rbk"), "Phone1");
            RestoreReg reg;
            // The file holds only the device header, so the first RetriveKey already returns zero.
            Assert.Empty(ReadKeys(path, out reg));
            Assert.Equal("Phone1", reg.DeviceName);
        }

        [Fact]
        public void AHeaderBlockWithNoItemsAndAKeyOnARootAloneAreRead()
        {
            string path = Backup.TempFile("root.rbk");
            string item = Backup.Item("V", 4, Backup.Dword(1));
            byte seed = 1;
            using (var fs = FileIO.CreateOutputFile(path))
            {
                Assert.True(FileIO.Initialize(fs, Id, ref seed, null));
                // An extra-data block keyed \_EXTRADATA_ with no items, which leaves DeviceName as
                // an empty string.
                Assert.True(FileIO.PutExtraData(fs, FileIO.BLOCK_BEGIN + "SIZE=0 " + FileIO.KEY_BEGIN + @"\_EXTRADATA_" + FileIO.BLOCK_END, seed));
                // A key that is the root alone with no path after it, so it reads back with an
                // empty subKey.
                FileIO.Write(fs, FileIO.BLOCK_BEGIN + "SIZE=0 " + FileIO.KEY_BEGIN + "HKEY_USERS" + item + FileIO.BLOCK_END, seed);
            }
            RestoreReg reg;
            Assert.Equal(new[] { "|" + item }, ReadKeys(path, out reg));
            Assert.Equal("", reg.DeviceName);
        }

        [Fact]
        public void ExtractItemShowsEachTypeAsTheListDoes()
        {
            // Type codes 4, 1, 7 and 3 show as REG_DWORD, REG_STRING, REG_STRING and REG_BINARY.
            // The string drops its trailing 0000 and the multi-string keeps its inner null. A bare
            // name with no type or data shows as REG_BINARY with an empty value.
            string items = Backup.Item("D", 4, Backup.Dword(-5))
                + Backup.Item("S", 1, Backup.Text("Hi") + "0000")
                + Backup.Item("M", 7, Backup.Text("a\0b"))
                + Backup.Item("B", 3, "0A0B")
                + FileIO.NAME_BEGIN + "N";
            var rows = new List<string>();
            int index = 0;
            while (index < items.Length)
            {
                string name, type, value;
                // ExtractItem returns the index just past the item it read, so the loop ends once
                // the whole string is consumed.
                index = RestoreReg.ExtractItem(items, index, out name, out type, out value);
                // Nulls spelled out: xunit compares strings in arrays by culture, which skips them.
                rows.Add(name + "|" + type + "|" + value.Replace("\0", "\\0"));
            }
            Assert.Equal(new[] { "D|REG_DWORD|-5", "S|REG_STRING|Hi", "M|REG_STRING|a\\0b",
                "B|REG_BINARY|0A0B", "N|REG_BINARY|" }, rows);
        }

        [Fact]
        public void ParsersStopAtANonDigitReadAMinusSignAndRefuseANonHexCharacter()
        {
            // StringToInt32 stops at the first non-digit, so "12x4" gives 12. StringToHex throws
            // ArgumentException on the G.
            Assert.Equal(12, Conv.StringToInt32("12x4"));
            Assert.Equal(-5, Conv.StringToInt32("-5"));
            Assert.Throws<ArgumentException>(() => FileIO.StringToHex("0G"));
        }
    }
}
