using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;


namespace IXVALIO.Utilities.FileIO
{
	public class FileIO
	{
        private struct FILEHEADER
        {
            public byte _seed;
            public byte _signature;
            public short _datasize;
            public byte[] _data;
        };

      
        public static string BLOCK_BEGIN
        {
            get
            {
                return "BLOCK_BEGIN[";
            }
        }

        public static string BLOCK_END
        {
            get 
            {
                return "]BLOCK_END";
            }
        }

        public static string BLOCK_SIZE
        {
            get 
            {
                return "SIZE=";
            }
        }

        
        public static string KEY_BEGIN
        {
            get 
            {
                return "KEY=";
            }
        }

        public static string NAME_BEGIN
        {
            get 
            {
                return "NAME=";
            }
        }

        public static string TYPE_BEGIN
        {
            get 
            {
                return "TYPE=";
            }
        }

        public static string VALUE_BEGIN
        {
            get 
            {
                return "VALUE=";
            }
        }
        
        public static string HEADER_EXTRA_DATA
        {
            get 
            {
                return "_EXTRADATA_";
            }
        }

        public static string DEVICE_ID
        {
            get 
            {
                return "DEVICEID";
            }
        }

        byte FILE_SIGNATURE = 0xba;
        
        protected FileIO()
        {
        }

        void Wrap(ref byte[] buffer, byte seed)
        {
            Wrap(buffer, seed, 0, buffer.Length);
        }

        void Wrap(byte[] data, byte encrypt, int start, int len)
        {
            int     pos;
            byte    seed = encrypt;

            int datalen = data.Length;
            datalen -= start;
            if (len < datalen)
            {
                datalen = len;
            }

            pos = start;
            for ( ;datalen > 0; datalen--)
            {
                data[pos] ^= seed;
                pos++;
            }
        }


        public static FileStream CreateOutputFile(string filterFileTypes, int defaultType, string initialPath)
        {
            string szFilterFileTypes = filterFileTypes;
            int defaultFileType = defaultType;
            string strInitialPath = initialPath;

            if (strInitialPath.Length > 0)
            {
 				try 
				{
					if ( !Directory.Exists(strInitialPath) ) 
					{
						Directory.CreateDirectory(strInitialPath);
					}
				} 
				catch (Exception) 
				{
                }
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = szFilterFileTypes;
            sfd.FilterIndex = defaultFileType;
            if (initialPath.Length > 0)
            {
                sfd.InitialDirectory = initialPath;
            }
            DialogResult dr = sfd.ShowDialog();
            if (dr != DialogResult.OK)
            {
                return null;
            }
            FileStream fs = new FileStream(sfd.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 8192);
            if (fs == null)
            {
                MessageBox.Show("Failed to create output file");
            }
            return fs;
        }

        public static FileStream CreateOutputFile(string fileName)
        {
			string FilePath = fileName;
			int Idx = -1;
			int I = 0;
			while ((I = FilePath.IndexOf('\\', I)) >= 0) 
			{
				Idx = I;
				I++;
			}
			FilePath = FilePath.Substring(0, Idx + 1);

			if( FilePath.Length > 0 )
			{
				try 
				{
					if ( !Directory.Exists( FilePath ) ) 
					{
						Directory.CreateDirectory( FilePath );
					}
				} 
				catch (Exception) 
				{
				}
			}
			FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 8192);
            if (fs == null)
            {
                MessageBox.Show("Failed to create output file");
            }
            return fs;

        }

        public static FileStream CreateOutputFile()
        {
            return (CreateOutputFile("All files (*.*)|*.*", 0, ""));
        }

        internal static bool Initialize(FileStream fs, string fileID, ref byte encrypt, byte[] extraData)
        {
            if (fs == null)
            {
                return false;
            }
            FileIO fio = new FileIO();

            byte _encrypt = 0;
            if (encrypt != 0)
            {
                Random rand = new Random();
                _encrypt = (byte)rand.Next(16, 256);
            }
            encrypt = _encrypt;
            int len = 0;
            len += 1;
            len += 1;
            len += 2;
            len += 4;
            len += fileID.Length;

            byte[] data = new byte[len];

            data[0] = _encrypt;
            data[1] = fio.FILE_SIGNATURE;
            int strlen = fileID.Length;
            if (extraData != null)
            {
                strlen += extraData.Length;
            }
            BitConverter.GetBytes(strlen).CopyTo(data, 2);

            for (int I = 0; I < fileID.Length; I++)
            {
                data[8 + I] = (byte)fileID[I];
            }

            fio.Wrap(ref data, _encrypt);
            data[0] = _encrypt;         // reset first byte so as to stay plain text
            fs.Seek(0, SeekOrigin.Begin);
            fs.Write(data, 0, len);
            if (extraData != null)
            {
                len = extraData.Length;
                fio.Wrap(ref extraData, _encrypt);
                fs.Write(extraData, 0, len);
                fio.Wrap(ref extraData, _encrypt);       // unwrap for subsequent use
            }
           
            return true;
        }

        internal static bool InitRead(FileStream fs, string strFileID, ref byte encrypt, ref byte[] extraData)
        {
            extraData = null;
            if (fs == null)
            {
                return false;
            }

            fs.Seek(0, SeekOrigin.Begin);
            FileIO    fio = new FileIO();

            int len = 0;
            len += 1;
            len += 1;
            len += 2;
            len += 4;
            
            byte[] data = new byte[len];

            int br = fs.Read(data, 0, len);
            if (br != len)
            {
                return false;
            }
            encrypt = data[0];
            fio.Wrap(ref data, encrypt);
            if (data[1] != (fio.FILE_SIGNATURE))
            {
                return false;
            }

            short flength = BitConverter.ToInt16(data, 2);

            byte[] buffer = new byte[flength];
            br = fs.Read(buffer, 0, flength);
            if (br != flength)
            {
                return false;
            }
            fio.Wrap(ref buffer, encrypt);
            short strlen = (short)strFileID.Length;
            String szFileID = "";
            for (int I = 0; I < strlen; I++)
            {
                szFileID += (char)buffer[I];
            }
            if (strFileID != szFileID)
            {
                return false;
            }
            br = flength - strlen;
            if (br > 0)
            {
                extraData = new byte[br];
                for (int I = 0; I < br; I++)
                {
                    extraData[I] = buffer[strlen + I];
                }
            }
            return true;
        }

        internal static int Write(FileStream fs, string text, byte encrypt)
        {
            int length = text.Length;
            byte[] data = new byte[length];
            for (int I = 0; I < length; I++)
            {
                data[I] = (byte)text[I];
            }

            return Write(fs, data, encrypt);
        }

        internal static int Write(FileStream fs, byte[] data, byte encrypt)
        {
            FileIO fIO = new FileIO();
            int length = data.Length;

            fIO.Wrap(ref data, encrypt);

            fs.Write(data, 0, length);

            return length;
        }

        internal static int Read(FileStream fs, byte[] data, int bufSize, byte encrypt)
        {
            FileIO fIO = new FileIO();
            int br = fs.Read(data, 0, bufSize);
            fIO.Wrap(data, encrypt, 0, br);
            return br;
        }

        internal static string HexToString(byte[] data)
        {
            string text = "";
            int len = data.Length;
            for (int I = 0; I < len; I++)
            {
                text += String.Format("{0:X2}", data[I]);
            }
            return text;
        }

        internal static int ParseHexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            throw new ArgumentException("Invalid hex character");
        }

        internal static byte[] StringToHex(string s)
        {
            int n = s.Length / 2;
            byte[] bytes = new byte[n];
            int j = 0;
            for (int i = 0; i < n; ++i)
            {
                bytes[i] = (byte)(ParseHexDigit(s[j++]) * 16 + ParseHexDigit(s[j++]));
            }
            return bytes;
        }

        internal static bool PutExtraData(FileStream fs, string text, byte _encrypt)
        {
            if (text.Length == 0)
            {
                return true;
            }

            int length = Write(fs, text, _encrypt);
            if (length == 0)
            {
                return false;
            }

            long pos = fs.Position;         // save position

            fs.Position = 2;
            int nlength = 2;
            byte[] data = new byte[nlength];
            if (Read(fs, data, nlength, _encrypt) != nlength)
            {
                return false;
            }
            short totlength = BitConverter.ToInt16(data, 0);
            totlength += (short)length;
            BitConverter.GetBytes(totlength).CopyTo(data, 0);
            fs.Position = 2;
            Write(fs, data, _encrypt);
            fs.Position = pos;
            return true;
        }
	}
}
