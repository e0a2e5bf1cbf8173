/*
 * Writes a registry backup file: Create opens the file by dialog or path and writes the
 * REGISTRY_KEY_FILE header, PutExtraData adds a NAME/TYPE/VALUE record counted as header extra
 * data, WriteKey appends a key block, and Close or DeleteFile end the session.
 */
using System;
using System.IO;
using System.Windows.Forms;
using IXVALIO.Utilities.FileIO;

namespace Registry_Manager
	{
	class BackupReg
		{
		FileStream fs = null;
		/// <summary>
		/// Nonzero, so Initialize picks a random seed and stores it here for every later write.
		/// </summary>
		byte _encrypt = 1;
		private string fileName = "";

		private string workingFolder = "";
		public string WORKINGFOLDER
			{
			get { return this.workingFolder; }
			set { this.workingFolder = value; }
			}

		public BackupReg ()
			{
			}

		internal bool Create ()
			{
			String filterFileTypes = "backup files (*.rbk)|*.rbk|All files (*.*)|*.*";
			int defaultType = 0;	//backup file
			fileName = "";
			FileStream stream = FileIO.CreateOutputFile (
									filterFileTypes, defaultType, this.workingFolder);
			if (stream == null) return false;
			return  Create (stream);
			}

		internal bool Create (string fileName)
			{
			FileStream stream = FileIO.CreateOutputFile (fileName);
			if (stream == null) return false;
			return Create (stream);
			}

		internal bool Create (FileStream stream)
			{
			fileName = "";
			fs = stream;
			String id = FileIO.HEADER_REGISTRY_KEY;
			bool b = FileIO.Initialize (fs, id, ref _encrypt, null);

			if (!b)
				{
				// DeleteFile closes the stream first; an open file can't be deleted.
				fileName = fs.Name;
				DeleteFile ();
				String s1 = "Registry information could not be saved";
				MessageBox.Show (s1, "File error");
				return b;
				}

			// fileName is kept only after a good header, so DeleteFile never removes a file this
			// object failed to create.
			fileName = fs.Name;
			return b;
			}



		/// <summary>
		/// Its bytes land at the current position but are counted in the header length, so InitRead
		/// returns them as extra data only if this runs before any WriteKey; here SIZE counts only
		/// the NAME to BLOCK_END part.
		/// </summary>
		internal bool PutExtraData (
										String name, Int32 type, String value)
			{
			String s;
			String str;

			str = "";
			str += FileIO.NAME_BEGIN + name;
			str += FileIO.TYPE_BEGIN + type.ToString ();
			str += FileIO.VALUE_BEGIN + value;
			str += FileIO.BLOCK_END;

			s = "";
			s += FileIO.BLOCK_BEGIN;
			s += String.Format ("{0}{1} ", FileIO.BLOCK_SIZE, str.Length);
			s += FileIO.KEY_BEGIN;
			s += String.Format ("\\{0}", FileIO.HEADER_EXTRA_DATA);
			str = String.Format ("{0}{1}", s, str);
			bool rv = FileIO.PutExtraData (fs, str, _encrypt);
			return rv;
			}



		internal bool WriteKey (String keyRoot, String subKey, String items)
			{
			String strBlockBegin;
			int dataCount = 0;
			items += FileIO.BLOCK_END;
			String hKey = FileIO.KEY_BEGIN;
			hKey += String.Format ("{0}\\{1}", keyRoot, subKey);
			strBlockBegin = String.Format ("{0}{1}",
							FileIO.BLOCK_BEGIN, FileIO.BLOCK_SIZE);
			// SIZE counts the BLOCK_BEGIN[SIZE= prefix, the KEY= part and the items with
			// BLOCK_END, but not the digits or the space; root HKCU, subkey Soft and empty items
			// give 17+13+10=40, so BLOCK_BEGIN[SIZE=40 KEY=HKCU\Soft]BLOCK_END.
			dataCount = items.Length + hKey.Length + strBlockBegin.Length;
			strBlockBegin += String.Format ("{0} ", dataCount);
			items = String.Format ("{0}{1}{2}", strBlockBegin, hKey, items);
			int len = FileIO.Write (fs, items, _encrypt);
			return (len > 0);
			}

		internal void Close ()
			{
			if (fs == null) return;
			fs.Close ();
			// Clearing fs makes a second Close do nothing.
			fs = null;
			}

		internal void DeleteFile ()
			{
			Close ();
			if (fileName.Length > 0) File.Delete (fileName);
			fileName = "";
			}


		}
	}
