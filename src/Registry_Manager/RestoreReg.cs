/*
 * Reads a registry backup file one key block at a time. Open checks the file through
 * FileIO.InitRead, which also yields the encryption byte and the header bytes, and takes a device
 * name from the header's first item. Each RetriveKey call then parses the next key block from the
 * chunk buffer that Read fills. That gives a root handle, a sub key and the block's item text,
 * which ExtractItem splits into name, type and value one item at a time. Read and RetriveKey share
 * the stream, the buffer, bufPtr and lenLastRead, so Open must succeed before keys are read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IXVALIO;
using IXVALIO.PInvoke_InMobDev;
using System.IO;
using System.Windows.Forms;
using Conv = IXVALIO.Methods.Convert;
using FileIO = IXVALIO.Utilities.FileIO.FileIO ;
using Microsoft.WindowsMobile.SharedSource.Utilities;

namespace Registry_Manager
{
    public class RestoreReg
    {
        /// <summary>
        /// Type codes as stored in the file; they equal the Win32 REG_SZ, REG_BINARY, REG_DWORD and
        /// REG_MULTI_SZ numbers.
        /// </summary>
        private const int REG_TYPE_STRING = 1;
        private const int REG_TYPE_BINARY = 3;
        private const int REG_TYPE_DWORD = 4;
        private const int REG_TYPE_MULTI_STRING = 7;

        internal FileStream fs;
        /// <summary>
        /// Filled by InitRead in Open and handed to every FileIO.Read call.
        /// </summary>
        internal byte _encrypt;
        /// <summary>
        /// Chunk buffer, 10240 bytes at first and reallocated larger when a block size hint exceeds
        /// it; the instance RetriveKey parses from it.
        /// </summary>
        internal byte[] data;
        /// <summary>
        /// Header bytes from InitRead, parsed once as a key block to find the device name.
        /// </summary>
        internal byte[] header;

        /// <summary>
        /// lenLastRead is the byte count of the current chunk, bufSize the buffer length, and
        /// bufPtr the offset in data where the next key search starts.
        /// </summary>
        int lenLastRead, bufSize, bufPtr;

        private string _filePathName = "";
        private string _deviceName = "";
        internal string FileName { get { return _filePathName; } }
        internal string DeviceName { get { return _deviceName; } }

        private string workingFolder = "";
        public string WORKINGFOLDER
        {
            get { return workingFolder; }
            set { workingFolder = value; }
        }

        public RestoreReg()
        {
        }
        /// <summary>
        /// Does nothing when no file is open; clears the path but keeps the device name and the
        /// buffer state.
        /// </summary>
        internal void Close()
        {
            if (fs == null)
            {
                return;
            }
            fs.Close();
            fs = null;
            _filePathName = "";
        }
        /// <summary>
        /// Lets the user pick a file, starting in WORKINGFOLDER when it is set; cancelling returns
        /// false without touching an open file.
        /// </summary>
        internal bool Open()
        {
            string filter = "backup files (*.rbk)|*.rbk|All files (*.*)|*.*";
            int index = 0;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filter;
            dlg.FilterIndex = index;
            if( workingFolder.Length > 0)
            {
                dlg.InitialDirectory = workingFolder;
            }
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            return Open(dlg.FileName);
        }
        /// <summary>
        /// Opening a missing file throws from the FileStream constructor, and FileShare.ReadWrite
        /// lets others keep the file open for writing. When the header check fails, the stream is
        /// closed and false is returned.
        /// </summary>
        internal bool Open(string file)
        {
            _filePathName = file;
            _deviceName = "";
            fs = new FileStream(_filePathName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 8192);
            bool fStatus;
            string id = FileIO.HEADER_REGISTRY_KEY;
            fStatus = FileIO.InitRead(fs, id, ref _encrypt, ref header);
            if (fStatus)
            {
                // Setting lenLastRead to zero makes the first RetriveKey call read a fresh chunk.
                lenLastRead = 0;
                bufSize = 1024 * 10;
                data = new byte[bufSize];
            }
            if (fStatus )
            {
                this.ProcessHeaderExtraData(ref header);
            }
            else
            {
                this.Close();
            }
            return fStatus;
        }
        /// <summary>
        /// Returns the next chunk in data with len set to its byte count, or null with len 0 at end
        /// of file or when closed. On entry, len is how many bytes of the previous chunk were used;
        /// the rest are read again.
        /// </summary>
        internal byte[] Read(ref int len, int sizeHint)
        {
            int posn = 0;
            if (lenLastRead > 0 && len >= 0)
            {
                // Example: the last chunk had 10240 bytes and len is 8000, so posn is 2240 and the
                // stream steps back 2240 bytes, making the new chunk begin where parsing stopped.
                posn = lenLastRead - len;
            }
            len = 0;
            if (fs == null)
            {
                return null;
            }
            // The end check comes before the step back, so once the stream is at its end no unused
            // tail is read again.
            if (fs.Position >= fs.Length )
            {
                return null;
            }
            fs.Position -= posn;
            // Grows the buffer when a block announced a larger size; a hint of 15000 gives a
            // 15100-byte buffer.
            if (sizeHint > this.bufSize)
            {
                this.bufSize = sizeHint + 100;
                this.data = new byte[this.bufSize];
            }
            len = FileIO.Read(fs, data, this.bufSize, _encrypt);
            // A shorter last read leaves the previous chunk's bytes past len; they are cleared so
            // that the key search finds no stale block there.
            Array.Clear(data, len, data.Length - len);
            if (len == 0)
            {
                return null;
            }
            lenLastRead = len;
            // The new chunk starts at the old bufPtr position, so parsing restarts at its first
            // byte.
            bufPtr = 0;
            return data;
        }
        /// <summary>
        /// Returns the next key's root handle with its sub key and item text, or IntPtr.Zero with
        /// empty strings when the data runs out.
        /// </summary>
        internal IntPtr RetriveKey( out string subKey, out string items)
        {
            IntPtr hKeyRoot = IntPtr.Zero;
            subKey = "";
            items = "";
            int hintSize = 0;
            int lenData = lenLastRead;
            if (lenLastRead == 0)
            {
                Read(ref lenData, hintSize);
                if (lenData == 0)
                {
                    return hKeyRoot;
                }
            }
            while (true)
            {
                if (bufPtr >= lenData)
                {
                    return hKeyRoot;
                }
                // A positive result is the offset of the block's end marker, which becomes the
                // start of the next search.
                int newBufPtr = RetriveKey(this.data, bufPtr, ref hintSize, out hKeyRoot, out subKey, out items);
                if (newBufPtr > 0)
                {
                    bufPtr = newBufPtr;
                    return hKeyRoot;
                }
                /* if we did not got the key */
                lenData = this.bufPtr;
                Read(ref lenData, hintSize);
                if (lenData == 0)
                {
                    return hKeyRoot;
                }
            }
        }
        /// <summary>
        /// Reads the header as one key block and, when its first item is named FileIO.DEVICE_ID,
        /// keeps that item's value text as the device name; the int-typed ExtractItem is used, so
        /// the value is not decoded by type.
        /// </summary>
        private void ProcessHeaderExtraData(ref byte[] extraData)
        {
            if (extraData == null)
            {
                return;
            }
            int startIndex = 0;
            IntPtr hKeyRoot;
            int items_bufSize = this.header.Length ;
            string subKey, items_buf;
            int ret = RetriveKey(header, startIndex, ref items_bufSize, out hKeyRoot, out subKey, out items_buf);
            if (ret <= 0)
            {
                return;
            }
            startIndex = 0;
            string name;
            int type;
            string value;
            int newStartIndex = ExtractItem(items_buf, startIndex, out name, out type, out value);
            if (newStartIndex <= 0)
            {
                return;
            }
            if (name == FileIO.DEVICE_ID)
            {
                this._deviceName = value;
            }
        }
        #region "Helper functions
        public static int StringToI32(string s)
        {
            return Conv.StringToInt32(s);
        }
        /// <summary>
        /// Parses one block at or after startIndex: BLOCK_BEGIN, a key from ResolveKey, item text,
        /// then BLOCK_END. Returns the BLOCK_END offset, or 0 when no whole block is found;
        /// hintSize stays 0 unless a begin had no end but did have a BLOCK_SIZE number.
        /// </summary>
        internal static int RetriveKey(byte[] data, int startIndex, ref int hintSize, out IntPtr hKeyRoot, out string subKey, out string items)
        {
            int newStartIndex;
            int index = startIndex;
            hKeyRoot  = IntPtr.Zero;
            subKey = "";
            items = "";
            hintSize = 0;
            newStartIndex = Find(FileIO.BLOCK_BEGIN, data, index);
            if (newStartIndex < 0)
            {
                return 0;
            }
            index = newStartIndex;
            newStartIndex = Find(FileIO.BLOCK_END, data, newStartIndex);
            if (newStartIndex < 0)
            {
                newStartIndex = Find(FileIO.BLOCK_SIZE, data, index);
                if (newStartIndex >= 0)
                {
                    newStartIndex += FileIO.BLOCK_SIZE.Length;
                    int blockSize = 0;
                    // Reads the decimal digits after BLOCK_SIZE; "4096" followed by another byte
                    // gives a hintSize of 4096. Digits that run to the buffer's end leave hintSize
                    // at 0.
                    for (; newStartIndex < data.Length; newStartIndex++)
                    {
                        char ch = (char)data[newStartIndex];
                        if (ch >= '0' && ch <= '9')
                        {
                            blockSize *= 10;
                            blockSize += ch - '0';
                        }
                        else
                        {
                            hintSize = blockSize;
                            break;
                        }
                    }
                }
                return 0;
            }
            newStartIndex = ResolveKey(out hKeyRoot, out subKey, data, index);
            if (newStartIndex <= 0)
            {
                return 0;
            }
            index = newStartIndex;
            newStartIndex = Find(FileIO.BLOCK_END, data, index);
            if (newStartIndex < 0)
            {
                return 0;
            }
            // Items are the bytes from the end of the key text up to the next BLOCK_END.
            int items_bufSize = (newStartIndex - index);
            items = Conv.BytesToString(data, index, items_bufSize);
            return newStartIndex;
        }
        /// <summary>
        /// Takes one item from startIndex up to the next NAME_BEGIN or the end of the text, and
        /// returns where it stops, which is where the next item begins. Example: with NAME_BEGIN at
        /// 0 and again at 20, the item is characters 0 to 19 and 20 is returned.
        /// </summary>
        internal static int ExtractItem(string items, int startIndex, out string name, out int type, out string rawData)
        {
            name = "";
            type = REG_TYPE_BINARY;
            rawData = "";
            int lenSubset, index;
            int newStartIndex = startIndex;
            // Starts the search one place later so the name marker at startIndex does not end the
            // item straight away; at the end of the text there is nothing to search.
            index = newStartIndex < items.Length ? items.IndexOf(FileIO.NAME_BEGIN, newStartIndex + 1) : -1;
            if( index != -1 )
            {
                lenSubset = index - newStartIndex;
            }
            else
            {
                lenSubset = items.Length - newStartIndex;
            }
            string buf, theData;
            theData = items.Substring(newStartIndex, lenSubset);
            newStartIndex += lenSubset;
            index = 0;
            // The name runs up to TYPE_BEGIN; when there is no TYPE_BEGIN, the whole item is the
            // name.
            index = theData.IndexOf(FileIO.TYPE_BEGIN, index);
            if (index != -1)
            {
                lenSubset = index;
            }
            else
            {
                lenSubset = theData.Length;
            }
            name = theData.Substring(0, lenSubset);
            // Removes every NAME_BEGIN in the name text, not only the leading one.
            name = name.Replace(FileIO.NAME_BEGIN, "");
            theData = theData.Remove(0, lenSubset);
            // With no type part, the type stays REG_TYPE_BINARY and the value stays empty.
            if (theData.Length >= 1 )
            {
                index = 0;
                // The type number runs up to VALUE_BEGIN; whatever follows, with VALUE_BEGIN
                // removed, is the raw value text.
                index = theData.IndexOf(FileIO.VALUE_BEGIN, index);
                if (index != -1)
                {
                    lenSubset = index;
                }
                else
                {
                    lenSubset = theData.Length;
                }
                buf = theData.Substring(0, lenSubset);
                buf = buf.Replace(FileIO.TYPE_BEGIN, "");
                type = Conv.StringToInt32(buf);
                theData = theData.Remove(0, lenSubset);
                if (theData.Length >= 1)
                {
                    rawData = theData;
                    rawData = rawData.Replace(FileIO.VALUE_BEGIN, "");
                }
            }
            // At the end of the text the item is empty and the returned index equals startIndex.
            return newStartIndex;
        }
        /// <summary>
        /// Wraps the raw overload and turns the type code and the value text into display strings;
        /// the name passes through unchanged.
        /// </summary>
        internal static int ExtractItem(string items, int startIndex, out string name, out string type, out string value)
        {
            name = "";
            type = "";
            value = "";
            string rawName;
            int rawType;
            string rawData;
            int newStartIndex = ExtractItem(items, startIndex, out rawName, out rawType, out rawData);
            if (newStartIndex == -1)
            {
                return -1;
            }
            name = rawName ;
            byte[] buf;
            string sVal;
            switch (rawType)
            {
                case REG_TYPE_DWORD:
                    type = Registry.ValueType.REG_DWORD.ToString();
                    // BitConverter reads the first four bytes that StringToHex makes, in the
                    // platform's byte order; bytes 0A 00 00 00 on a little-endian device give 10.
                    buf = FileIO.StringToHex(rawData);
                    value = BitConverter.ToInt32(buf,0).ToString();
                    break;
                case REG_TYPE_STRING:
                // Multi-strings are shown as plain strings: the bytes are decoded as UTF-16
                // little-endian and only trailing NULs are trimmed, so inner separators stay in
                // the text.
                case REG_TYPE_MULTI_STRING:
                    type = Registry.ValueType.REG_STRING.ToString();
                    buf = FileIO.StringToHex(rawData);
                    sVal = System.Text.UnicodeEncoding.Unicode.GetString(buf, 0, buf.Length);
                    value = sVal.TrimEnd(new char[] { '\0' });
                    break;
                // Every other code, binary included, keeps the raw value text as the value.
                default:
                    type = Registry.ValueType.REG_BINARY.ToString();
                    value = rawData;
                    break;
            }
            return newStartIndex;
        }
        #endregion
        
        #region "Local helper functions"
        /// <summary>
        /// Byte-wise search for s in data that looks only at maxLen bytes from startIndex and
        /// returns the absolute index of the first whole match, or -1. Each byte is compared as one
        /// char, so s must be single-byte text.
        /// </summary>
        private static int Find(string s, byte[] data, int startIndex, int maxLen)
        {
            byte b1st;
            string str;
            int i, lenStr;
            int strIndex = startIndex;
            int lenBuf = data.Length - startIndex;
            if (lenBuf > maxLen)
            {
                lenBuf = maxLen;
            }
            while (true)
            {
                // find first byte
                if (lenBuf < s.Length)
                {
                    return -1;
                }
                b1st = (byte)s[0];
                for (i = 0; i < lenBuf; i++)
                {
                    // Example: searching for "ABC" in "xAxABC", the A at 1 fails the compare, the
                    // search resumes at 2, and the match at 3 is returned.
                    if (data[strIndex + i] == b1st)
                    {
                        strIndex += i;
                        lenBuf -= i;
                        // found first byte
                        lenStr = s.Length;
                        if (lenBuf < lenStr)
                        {
                            return -1;
                        }
                        str = "";
                        for (i = 0; i < lenStr; i++)
                        {
                            str += (char)data[strIndex + i];
                        }
                        if (str == s)
                        {
                            return strIndex;
                        }
                        break;
                    }
                }
                strIndex++;
                lenBuf--;
            }
        }
        private static int Find(string s, byte[] data, int startIndex)
        {
            // Searches the whole rest of the buffer.
            int maxLen = data.Length - startIndex;
            return Find(s, data, startIndex, maxLen);
        }
        // returns < =0 if error
        // otherwise the update index
        private static int ResolveKey(out IntPtr hKeyRoot, out string subKey, byte[] data, int startIndex)
        {
            int start,lenBuf, lenBuf1;
            string str;
            int index = startIndex;
            hKeyRoot = IntPtr.Zero;
            subKey = "";
            start = Find(FileIO.KEY_BEGIN, data, index);
            if (start < 0)
            {
                return 0;
            }
            index = start;
            lenBuf = FileIO.KEY_BEGIN.Length ;
            index += lenBuf;
            start = Find(FileIO.BLOCK_END, data, index);
            if (start <= 0)
            {
                return -1;
            }
            lenBuf = start - index;
            // The NAME_BEGIN search is limited to the key's span, so a later block's marker cannot
            // cut the key.
            lenBuf1 = Find(FileIO.NAME_BEGIN, data, index, lenBuf);
            if (lenBuf1 > 0)
            {
                lenBuf = lenBuf1 - index;
            }
            str = Conv.BytesToString(data, index, lenBuf);
            index += lenBuf;
            // The text before the first backslash is the root name. A key with no backslash is a
            // root key alone, with an empty sub key.
            lenBuf1  = str.IndexOf('\\');
            if (lenBuf1 < 0)
            {
                lenBuf1 = str.Length;
                str += "\\";
            }
            subKey = str.Substring(lenBuf1+1);
            str = str.Substring(0, lenBuf1);
            // Example: "HKEY_LOCAL_MACHINE\Software\X" gives HKEY.LOCAL_MACHINE and the sub key
            // "Software\X". Names match case-sensitively, and any other root name leaves
            // IntPtr.Zero while the returned index is still positive.
            if (str == "HKEY_CLASSES_ROOT")
            {
                hKeyRoot = HKEY.CLASSES_ROOT;
            }
            if (str == "HKEY_CURRENT_USER")
            {
                hKeyRoot = HKEY.CURRENT_USER;
            }
            if (str == "HKEY_LOCAL_MACHINE")
            {
                hKeyRoot = HKEY.LOCAL_MACHINE;
            }
            if (str == "HKEY_USERS")
            {
                hKeyRoot = HKEY.USERS;
            }
            return index;
        }
        #endregion
    }
    
}
