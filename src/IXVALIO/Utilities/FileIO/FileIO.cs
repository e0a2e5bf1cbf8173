/*
 * Writes and reads files that start with a small header and then carry text blocks, each passed
 * through Wrap with a per-file seed. Initialize writes the header (seed, signature byte, data
 * length, file id and optional extra data) at offset 0, and InitRead reads it back and checks the
 * signature and id; Write and Read then pass later bytes through Wrap with the same seed.
 * PutExtraData appends bytes and enlarges the header's length field so InitRead returns them as
 * extra data. The CreateOutputFile overloads open the stream, from a save dialog or a path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace IXVALIO.Utilities.FileIO
	{
	public partial class FileIO
		{
		struct FILEHEADER
			{
			public byte _seed;
			public byte _signature;
			public Int16 _datasize;
			public byte [] _data;
			}



		/// <summary>
		/// Markers that callers join into text records such as BLOCK_BEGIN[SIZE=n
		/// KEY=...]BLOCK_END.
		/// </summary>
		public static String BLOCK_BEGIN
			{
			get { return "BLOCK_BEGIN["; }
			}

		public static String BLOCK_END
			{
			get { return "]BLOCK_END"; }
			}

		public static String BLOCK_SIZE
			{
			get { return "SIZE="; }
			}

		public static String KEY_BEGIN
			{
			get { return "KEY="; }
			}

		public static String NAME_BEGIN
			{
			get { return "NAME="; }
			}

		public static String TYPE_BEGIN
			{
			get { return "TYPE="; }
			}

		public static String VALUE_BEGIN
			{
			get { return "VALUE="; }
			}

		public static String HEADER_EXTRA_DATA
			{
			get { return "_EXTRADATA_"; }
			}

		public static String DEVICE_ID
			{
			get { return "DEVICEID"; }
			}

		public static String HEADER_REGISTRY_KEY
			{
			get { return "REGISTRY_KEY_FILE"; }
			}




		private byte FILE_SIGNATURE = 0xba;

		/// <summary>
		/// Protected, so the static helpers here create an instance just to call Wrap.
		/// </summary>
		protected FileIO ()
			{
			}

		private void Wrap (ref byte[] buffer, byte seed)
			{
			int count = buffer.Length;
			Wrap (buffer, seed, 0, count);
			}

		// Show file save dialog
		// Created a new file
		// Returns stream to write to file.
		// Caller is reponsible to close and delete the strem.
		public static FileStream  
							CreateOutputFile
									(String filterFileTypes, Int32 defaultType, 
													String initialPath)
			{
			String strFilter = filterFileTypes;
			int nType = defaultType;
			String initDir = initialPath;

			// Create directory if necessary
			if (initDir.Length > 0)
				{
				// Failure to create the folder is ignored; the dialog still opens.
				try
					{
					if (!Directory.Exists (initDir))
						Directory.CreateDirectory (initDir);
					}
				catch (Exception)
					{
					}
				}

			// Let user select output file
			SaveFileDialog sf = new SaveFileDialog ();
			sf.Filter = strFilter;
			sf.FilterIndex = nType;
			if (initialPath.Length > 0)
				sf.InitialDirectory = initialPath;
			DialogResult dr = sf.ShowDialog ();
			if (dr != DialogResult.OK) return null;

			// FileMode.Create truncates an existing file of the chosen name.
			FileStream fs = new FileStream (
										sf.FileName, FileMode.Create,
										FileAccess.ReadWrite, FileShare.ReadWrite, 8192);
			if (fs == null) MessageBox.Show ("Failed to create output file");
			return fs;
			}


		// Return stream to write to file.
		// Caller is reponsible to close and delete the strem.
		public static FileStream
							CreateOutputFile
										(String fileName)
			{
			String s = fileName;

			// Check directory
			int index = -1;
			// Example: for C:\data\a.rbk the last separator is at 7, so the folder C:\data\ is
			// created if absent.
			int index2 = 0;
			// Finds the last directory separator; everything up to and including it is the folder to create.
			while ((index2 = s.IndexOf (Path.DirectorySeparatorChar, index2)) >= 0)
				{
				index = index2;
				index2++;
				}

				// With no separator, index stays -1 and s becomes empty, so no folder is created.
				s = s.Substring (0, index + 1);
			if (s.Length > 0)
				{
				try
					{
					if (!Directory.Exists (s)) Directory.CreateDirectory (s);
					}
				catch (Exception)
					{
					}
				}

			FileStream fs = new FileStream (
										fileName, FileMode.Create,
										FileAccess.ReadWrite, FileShare.ReadWrite, 8192);
			if (fs == null)
				MessageBox.Show ("Failed to create output file");
			return fs;
			}



		// Show file save dislog
		// Created a new file
		// Returns stream to write to file. 
		// Caller is reponsible to close and delete the strem.
		public static FileStream
							CreateOutputFile ()
			{
			return CreateOutputFile ("All files (*.*)|*.*", 0, "");
			}

		internal static bool 
							Initialize (
										FileStream fs, String fileID,
										ref byte encrypt, byte[] extraData)
			{
			if (fs == null) return false;
			FileIO fio = new FileIO ();
			byte seed = 0;
			// A nonzero encrypt asks for a random seed from 16 to 255; zero keeps seed 0, and the
			// chosen seed is returned through encrypt so later Write and Read calls use it.
			if (encrypt != 0)
				{
				Random rnd = new Random ();
				seed = (byte) rnd.Next (16, 256);
				}

			encrypt = seed;

			// The fixed part is 8 bytes: seed at 0, signature at 1, the Int32 data length at 2 to
			// 5, bytes 6 and 7 left zero, and the file id from 8; for REGISTRY_KEY_FILE (17
			// characters) len is 25.
			int len = 0;
			len++;
			len++;
			len += 2;
			len += 4;
			len += fileID.Length;
			byte [] init = new byte[len];
			init [0] = seed;
			init [1] = fio.FILE_SIGNATURE;
			Int32 datalen = fileID.Length;
			// The length field counts the id plus any extra data, which InitRead splits back by
			// the id's length.
			if (extraData != null) datalen += extraData.Length;
			BitConverter.GetBytes (datalen).CopyTo (init, 2);
			int i;
			int count = fileID.Length;
			for (i = 0; i < count; i++)
				init [8 + i] = (byte) fileID [i];
			fio.Wrap (ref init, seed);
			// Byte 0 is put back in its plain form after Wrap, because InitRead needs the seed
			// before it can unwrap the rest.
			init [0] = seed;

			fs.Seek (0, SeekOrigin.Begin);
			fs.Write (init, 0, len);

			if (extraData != null)
				{
				len = extraData.Length;
				fio.Wrap (ref extraData, seed);
				fs.Write (extraData, 0, len);
				fio.Wrap (ref extraData, seed);
				}

			return true;
			}

		internal static bool
							InitRead (
										FileStream fs, String strFileID,
											ref byte encrypt, ref byte [] extraData)
			{
			extraData = null;
			if (fs == null) return false;

			fs.Seek (0, SeekOrigin.Begin);
			FileIO fio = new FileIO ();

			int len = 0;
			len++;
			len++;
			len += 2;
			len += 4;
			byte [] init = new byte [len];
			int Count = fs.Read (init, 0, len);
			if (Count != len) return false;
			// The seed is read plain from byte 0, then all 8 bytes are passed to Wrap before the
			// signature is compared.
			encrypt = init [0];
			fio.Wrap (ref init, encrypt);
			if (init [1] != fio.FILE_SIGNATURE) return false;
			// Only the first two of the four length bytes are read.
			Int16 dataCount = BitConverter.ToInt16 (init, 2);
			byte [] fileId = new byte [dataCount];
			Count = fs.Read (fileId, 0, dataCount);
			if (Count != dataCount) return false;
			fio.Wrap (ref fileId, encrypt);

			Int16 tCount = (Int16) strFileID.Length;
			String s = "";
			for (int i = 0; i < tCount; i++)
				s += (char) fileId [i];
			if (strFileID != s) return false;


			// Bytes past the id become extraData; with none, extraData stays null.
			Count = dataCount - tCount;
			if (Count > 0)
				{
				extraData = new byte [Count];
				for (int i = 0; i < Count; i++)
					extraData [i] = fileId [tCount + i];
				}

			return true;
			}


		internal static int Write
										(FileStream fs, String text, byte encrypt)
			{
			int i;
			int len = text.Length;
			byte [] ba = new byte [len];
			// Each character is cast to a byte, so only its low 8 bits are written.
			for (i = 0; i < len; i++) ba [i] = (byte) text [i];
			Int32 rv = Write (fs, ba, encrypt);
			return rv;
			}

		internal static int Write
										(FileStream fs, byte[] data, byte encrypt)
			{
			FileIO fio = new FileIO ();
			int len = data.Length;
			fio.Wrap (ref data, encrypt);
			fs.Write (data, 0, len);
			// Returns data.Length, not a count from the stream.
			return len;
			}

		internal static int Read
									(FileStream fs, byte[] data,
										int bufSize, byte encrypt)
			{
			FileIO fio = new FileIO ();
			int Count = fs.Read (data, 0, bufSize);
			// Only the first Count bytes, the ones actually read, are passed to Wrap.
			fio.Wrap (data, encrypt, 0, Count);
			return Count;
			}


		internal static String HexToString (byte[] data)
			{
			String s = "";
			int len = data.Length;
			for (int i = 0; i < len; i++)
				s += String.Format("{0:X2}", data [i]);
			return s;
			}

		internal static Int32 ParseHexDigit (char c)
			{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			throw new ArgumentException ("Invalid hex character");
			}

		internal static byte[] StringToHex (string s)
			{
			// An odd trailing character is ignored; any non-hex character makes ParseHexDigit
			// throw ArgumentException.
			int count = s.Length / 2;
			byte[] data = new byte [count];

			int index = 0;
			for (int i = 0; i < count; i++)
				data [i] = (byte) (ParseHexDigit (s [index++]) * 16 +
										ParseHexDigit (s [index++]));
			return data;
			}

		internal static bool PutExtraData (
											FileStream fs, string text, byte _encrypt)
			{
			// Empty text returns true without touching the stream or header.
			if (text.Length == 0) return true;
			int nBytesWritten = Write (fs, text, _encrypt);
			if (nBytesWritten == 0) return false;
			long currPos = fs.Position;

			// Offset 2 holds the header's length field; it is read through Read so it is
			// unwrapped, raised by the bytes just written (17 plus 40 gives 57), and passed back
			// through Write.
			fs.Position = 2;
			Int32 len = 2;
			byte [] newHeader = new byte[len];

			Int32 Count = Read (fs, newHeader, len, _encrypt);
			if (Count != len) return false;
			Int16 datasize = BitConverter.ToInt16 (newHeader, 0);
			datasize += (Int16) nBytesWritten;
			BitConverter.GetBytes (datasize).CopyTo (newHeader, 0);

			fs.Position = 2;
			Write (fs, newHeader, _encrypt);
			// Restores the position so later writes follow the appended text.
			fs.Position = currPos;
			return true;
			}



		}
	}
