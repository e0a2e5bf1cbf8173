using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsMobile.SharedSource.Utilities.Registry;
using IXVALIO.Utilities.FileIO;
using IXVALIO.Methods;
using Convert = IXVALIO.Methods.Convert;
using RegValueType = Microsoft.WindowsMobile.SharedSource.Utilities.Registry.ValueType;

namespace Registry_Manager
	{
	public partial class RestoreReg
		{
		/// <summary>
		/// Codes stored in the TYPE= field of each item.
		/// </summary>
		private const int TYPE_STRING = 1;
		private const int TYPE_BINARY = 3;
		private const int TYPE_DWORD = 4;
		private const int TYPE_MULTI_STRING = 7;

		internal byte _encrypt = 0;

		internal String FileName
			{
			get { return _filePathName; }
			}


		internal String DeviceName
			{
			get { return _deviceName; }
			}

		internal FileStream fs = null;
		internal byte [] data = null;
		internal byte [] header = null;
		private Int32 lenLastRead = 0;
		private int bufSize = 0;
		private int bufPtr = 0;
		private String _filePathName = "";
		private String _deviceName = "";

		private string workingFolder = "";
		public string WORKINGFOLDER
			{
			get { return this.workingFolder; }
			set { this.workingFolder = value; }
			}

		public RestoreReg ()
			{
			}

		internal void Close ()
			{
			if (fs == null) return;
			fs.Close ();
			fs = null;
			_filePathName = "";
			}


		internal bool Open ()
			{
			String strFilter = "backup files (*.rbk)|*.rbk|All files (*.*)|*.*";
			int nType = 0;	//backup file


			OpenFileDialog of = new OpenFileDialog ();
			of.Filter = strFilter;
			of.FilterIndex = nType;
			if (this.workingFolder.Length > 0)
				of.InitialDirectory = this.workingFolder;
			DialogResult dr = of.ShowDialog ();
			if (dr != DialogResult.OK) return  false;
			return Open (of.FileName);
			}


		internal bool Open (string file)
			{
			bool b;
			String id = FileIO.HEADER_REGISTRY_KEY;

			_filePathName = file;
			fs = new FileStream (
								_filePathName, FileMode.Open,
								FileAccess.Read, FileShare.ReadWrite, 8192);
			b = FileIO.InitRead (fs, id, ref _encrypt, ref header);

			if (b)
				{
				lenLastRead = 0;
				// Reads go in 10 KB chunks; Read enlarges the buffer when a block needs more.
				bufSize = 1024 * 10;
				data = new byte [bufSize];
				}

			// The device name is taken from the header before any keys are read.
			if (b) ProcessHeaderExtraData (ref header);
			else Close ();
			return b;
			}

		/// <summary>
		/// len passes in how far the caller consumed; the rest of the last chunk is re-read. E.g.
		/// lastRead 10240, len 9000 seeks back 1240 bytes.
		/// </summary>
		internal byte [] Read (ref int len, int sizeHint)
			{
			int offset = 0;
			if (lenLastRead > 0 && len >= 0)
				offset = lenLastRead - len;
			len = 0;
			if (fs == null) return null;
			if (fs.Position >= fs.Length) return null;

			fs.Position -= offset;
			// A block larger than the buffer could never be found whole, so the buffer grows to
			// the hint plus 100.
			if (sizeHint > this.bufSize)
				{
				bufSize = sizeHint + 100;
				data = new byte[bufSize];
				}

			len = FileIO.Read (fs, data, bufSize, _encrypt);
			if (len == 0) return null;
			lenLastRead = len;
			bufPtr = 0;
			return data;
			}

		internal IntPtr RetriveKey (out String subKey, out String items)
			{
			IntPtr hKeyRoot = IntPtr.Zero;
			subKey = "";
			items = "";
			int sizeHint = 0;

			int len = lenLastRead;
			bool readNeeded = (lenLastRead == 0);
			while (true)
				{
				if (readNeeded)
					{
					Read (ref len, sizeHint);
					if (len == 0) return hKeyRoot;
					}

				readNeeded = true;
				if (bufPtr < len)
					{
					int ptr = RetriveKey (data, bufPtr, ref sizeHint,
																out hKeyRoot, out subKey, out items);
					// No whole block from bufPtr: set len to bufPtr so the next Read starts the
					// chunk at that block, using sizeHint if one was found.
					if (ptr <= 0)
						{
						len = bufPtr;
						continue;
						}

					bufPtr = ptr;
					}

				// Returns IntPtr.Zero at end of file; hKeyRoot comes from ResolveKey otherwise.
				return hKeyRoot;
				}
			}



		private void ProcessHeaderExtraData (ref byte[] extraData)
			{
			if (extraData == null) return;
			IntPtr hKeyRoot;
			int sizeHint = header.Length;
			string subKey, items;
			int currIndex = 0;
			int retIndex = RetriveKey (
										header, currIndex, ref sizeHint,
										out hKeyRoot, out subKey, out items);
			if (retIndex > 0)
				{
				currIndex = 0;
				String name;
				int type;
				String value;
				int next = ExtractItem (items, currIndex, out name,
															out type, out value);

				if (next <= 0) return;
				// Only the first item is checked, so the device id must be the first extra data
				// entry.
				if (name == FileIO.DEVICE_ID) _deviceName = value;
				}

			}


		public static Int32 StringToI32 (String s)
			{
			return Convert.StringToInt32 (s);
			}

		/// <summary>
		/// Returns the index of BLOCK_END for a whole block, or 0 with hintSize set when the block
		/// is cut off at the buffer end.
		/// </summary>
		internal static int RetriveKey 
									(byte [] data, int startIndex, ref int hintSize,
											out IntPtr hKeyRoot, out String subKey, out String items)
			{
			int len;

			int index = startIndex;
			hKeyRoot = IntPtr.Zero;
			subKey = "";
			items = "";
			hintSize = 0;

			len = Find (FileIO.BLOCK_BEGIN, data, index);
			if (len < 0) return 0;

			index = len;
			len = Find (FileIO.BLOCK_END, data, len);
			if (len < 0)
				{
				// Gets the declared size from the digits after "SIZE=" so the caller can read a
				// big enough chunk.
				len = Find (FileIO.BLOCK_SIZE, data, index);
				if (len >= 0)
					{
					len += FileIO.BLOCK_SIZE.Length;
					Int32 size = 0;
					for (; len < data.Length; len++)
						{
						char c = (char) data [len];
						if (c >= '0' && c <= '9')
							{
							size *= 10;
							size += c - '0';
							}
						else
							{
							hintSize = size;
							break;
							}
						}
					}

				return 0;
				}

			len = ResolveKey	(out hKeyRoot, out subKey, data, index);
			if (len <= 0) return 0;

			index = len;
			len = Find (FileIO.BLOCK_END, data, index);
			if (len < 0) return 0;
			int bLen = len - index;
			items = Convert.BytesToString (data, index, bLen);
			return len;
			}



		/// <summary>
		/// Item format is NAME=..TYPE=..VALUE=..; returns the start of the next NAME=. Missing type
		/// defaults to binary.
		/// </summary>
		internal static int ExtractItem (string items, int startIndex,
										out string name, out int type, out string rawData)
			{
			name = "";
			type = TYPE_BINARY;
			rawData = "";
			int len, next;

			int index = startIndex;
			// The search starts one past startIndex so the NAME= at the start is skipped.
			next = items.IndexOf (FileIO.NAME_BEGIN, index + 1);
			if (next != -1) len = next - index;
			else len = items.Length - index;

			string itemStr = items.Substring (index, len);
			index += len;

			next = 0;
			next = itemStr.IndexOf (FileIO.TYPE_BEGIN, next);
			if (next != -1) len = next;
			else len = itemStr.Length;
			name = itemStr.Substring (0, len);
			name = name.Replace (FileIO.NAME_BEGIN, "");
			itemStr = itemStr.Remove (0, len);

			if (itemStr.Length >= 1)
				{
				next = 0;
				next = itemStr.IndexOf (FileIO.VALUE_BEGIN, next);
				if (next != -1) len = next;
				else len = itemStr.Length;

				String typeStr = itemStr.Substring (0, len);
				typeStr = typeStr.Replace (FileIO.TYPE_BEGIN, "");
				type = Convert.StringToInt32 (typeStr);
				itemStr = itemStr.Remove (0, len);


				if (itemStr.Length >= 1)
					{
					rawData = itemStr;
					rawData = rawData.Replace (FileIO.VALUE_BEGIN, "");
					}
				}

			return index;
			}


		internal static int ExtractItem (string items, int startIndex,
										out string name, out string type, out string value)
			{
			name = "";
			type = "";
			value = "";

			String raw;
			int typeRaw;
			String sValue;
			Int32 i32;

			int rv = ExtractItem (items, startIndex, out raw, out typeRaw, out sValue);
			if (rv == -1) return -1;
			name = raw;
			byte [] bArray;
			switch  (typeRaw)
				{
				case TYPE_DWORD:
					type = RegValueType.REG_DWORD.ToString ();
					bArray = FileIO.StringToHex (sValue);
					// DWORD values are stored as hex of their bytes; BitConverter reads them in
					// platform byte order.
					i32 = BitConverter.ToInt32 (bArray, 0);
					value = i32.ToString ();
					break;
				// Multi-strings are shown as one string; inner nulls stay, only trailing ones are
				// cut.
				case TYPE_MULTI_STRING: 
				case TYPE_STRING: 
					type = RegValueType.REG_STRING.ToString ();
					bArray = FileIO.StringToHex (sValue);
					String st = Encoding.Unicode.GetString (bArray, 0, bArray.Length);
					char[] trimStr = new char [1];
					// A one-element char array holds '\0', so trailing null terminators are
					// trimmed.
					value = st.TrimEnd (trimStr);
					break;
				default:
					type = RegValueType.REG_BINARY.ToString ();
					value = sValue;
					break;
				}

			return rv;
			}

		/// <summary>
		/// Scans for s's first char, then compares the full text at that point; returns its index
		/// or -1. Searches no more than maxLen bytes from startIndex.
		/// </summary>
		private static int Find (String s, byte[] data, int startIndex, int maxLen)
			{
			byte c;
			int i, index;

			int count, count2;
			String s1;


			index = startIndex;
			count = data.Length - startIndex;
			if (count > maxLen) count = maxLen;
			while (true)
				{
				if (count < s.Length) return -1;
				c = (byte) s [0];
				for (i = 0; i < count; i++)
					{
					if (data [index + i] == c)
						{
						index += i;
						count -= i;
						count2 = s.Length;
						if (count < count2) return -1;

						s1 = "";
						for (i = 0; i < count2; i++)
							s1 += (char) data [index + i];
						if (s1 == s)
							return index;
						// A partial match goes on from the next byte after the match start.
						break;
						}
					}

				index++;
				count--;
				}
			}

		private static int Find (String s, byte[] data, int startIndex)
			{
			int maxLen = data.Length - startIndex;
			return Find (s, data, startIndex, maxLen);
			}



		}
	}
