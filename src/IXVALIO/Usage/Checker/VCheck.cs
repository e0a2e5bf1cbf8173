/*
 * Enforces a trial period and registration for a named application, keeping a scrambled 50-byte
 * record in a registry value under the current user's Software key. Validate is the entry point:
 * it builds a device ID from the phone's serial number (read through TAPI) and the application
 * key, then reads the record through GetData. With no record it starts a trial (RegTrial); with
 * one it either counts down the trial days or checks the stored code against CRPN.CalculateKey.
 * Unless it returns early, it prompts the user, and a code typed into FrmReg is checked and saved
 * by RegApp. GetData and SetData are the only readers and writers of the record and both apply
 * Wrap, so every byte offset used elsewhere refers to the unscrambled layout.
 */
using System;
using Microsoft.WindowsMobile.SharedSource.Utilities;

using System.Windows.Forms;
using System.Text ;

using System.Runtime.InteropServices;

namespace IXVALIO.Usage.Checker
{
	public partial class VCheck
	{
		public struct GeneralInfo
		{
			public string  Manufacturer     ;       
			public string  Model            ;           
			public string  Revision         ;       
			public string  SerialNumber     ;       
			public string  SubscriberNumber ;
		};

		[DllImport("Cellcore.dll", EntryPoint = "lineGetGeneralInfo")]
		private static extern int lineGetGeneralInfo
			(
			IntPtr hLine,
			byte[] lpLineGeneralInfo
			);

		private string clientApplication = "";
		private string applicationID = "";
		private string url = "";
		private string subKey = "";
		private IntPtr hKeyRoot= IntPtr.Zero;

		private bool bTrial = false;

		public VCheck(string appName, string appKey)
		{
			clientApplication = appName;
			applicationID = appKey;
			hKeyRoot = Registry.GetRootKey(Registry.HKey.CurrentUser);
			subKey = "Privonor";
			subKey = subKey.Insert(0,"Software\\");
			url = "www.handango.com";
		}

		/// <summary>
		/// Returns true for a registered record whose code matches, for a running trial when
		/// numDays is 0 (no prompt), or when the user enters a valid code at the prompt. numDays
		/// only counts on the first run: later runs count down from the day count stored in the
		/// record.
		/// </summary>
		public bool Validate(int numDays)
		{
			int daysLeft = numDays;
			bool lret = false;
			string deviceID = GetRegistrationID();
			// An empty ID means no serial number could be read, so validation fails before the
			// registry is touched.
			if(deviceID.Length == 0)
			{
				return false;
			}

			object data;
			data = GetData();
			if(data == null)
			{
				// No data so register the trial period.
				// if numDays is 0 there is no trial - bye.
				if(numDays == 0)
				{
					return false;
				}
				// A negative numDays writes no record and falls through to the prompt with zero
				// days shown.
				if(numDays > 0 && RegTrial(numDays))
				{
					lret = true;
					daysLeft = numDays;
				}
				else
				{
					lret = false;
					daysLeft = 0;
				}
			}
			else
			{
				byte[] dataBuf;
				dataBuf = (byte [])data;
				int regAppCode;
				// Bytes 2..5 hold the trial length in days, or 99 once RegApp has registered the
				// application.
				regAppCode = BitConverter.ToInt32(dataBuf,2);
				bTrial = !(regAppCode == 99);
				if(bTrial)
				{
					int year, month, day;
					year = BitConverter.ToInt32(dataBuf, 6);
					month = BitConverter.ToInt32(dataBuf, 10);
					day = BitConverter.ToInt32(dataBuf, 14);

					// The DateTime constructor throws if the decoded fields are not a valid date,
					// as in a damaged record.
					DateTime installDate = new DateTime(year, month, day);
					DateTime nowDate = DateTime.Now;
					TimeSpan ts = nowDate - installDate;
					// Refreshes the last-run date at bytes 18..29 and saves the record; SetData
					// scrambles dataBuf in place, so dataBuf is not read again after this.
					Now(dataBuf);
					SetData(dataBuf);
					// Example: 30 days stored and installed 12 days ago gives 18 left; installed
					// 40 days ago gives -10, clamped to 0, so lret stays false.
					daysLeft = regAppCode - ts.Days;
					if(daysLeft < 0)
					{
						daysLeft = 0;
					}
					if(daysLeft > 0)
					{
						lret = true;
					}
					// With numDays 0 a running trial passes without a prompt; otherwise the prompt
					// appears even while days remain.
					if(numDays == 0)
					{
						if(lret == true)
						{
							return lret;
						}
					}
				}
				else
				{
					// Validate with registration value.
					return IsValid(dataBuf);
				}
			}
			string caption = string.Format("{0} Trial",clientApplication);
			string buttons = "";
			buttons += string.Format("Days remaining: {0}\n\n",daysLeft);
			buttons += "Use PC to purchase at\n";
			buttons += string.Format("{0}",url);
			buttons += "\n\n(support@vendor.example)";
			// Cancel is the default button; OK opens FrmReg with the device ID, and an empty code
			// leaves lret as the trial check set it.
			DialogResult rv1 = MessageBox.Show(buttons, caption, 
				MessageBoxButtons.OKCancel, 
				MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button2);
			switch(rv1)
			{
				case DialogResult.OK:
					FrmReg frmReg = new FrmReg();
					frmReg.DEVICEID = deviceID;
					frmReg.ShowDialog();
					string regCode;
					regCode = frmReg.REGISTRATIONCODE;
					if(regCode.Length > 0)
					{
						if(RegApp(regCode))
						{
							lret = true;
						}
					}
					break;
				case DialogResult.Cancel:
					break;
				default:
					break;
			}
	
			return lret;
		}

		/// <summary>
		/// Rebuilds the stored code from bytes 30..34, widening each byte to a char, then compares
		/// it with the string overload.
		/// </summary>
		private bool IsValid(object value)
		{
			string regCode = "";
			
			byte [] buf = (byte [])value;
			int offset = 30;
			for(int i=0;i<5;i++)
			{
				regCode += (char)buf[offset++];
			}

			return IsValid(regCode);

		}

		/// <summary>
		/// Recomputes the device ID through TAPI and the expected key from it; the == comparison is
		/// ordinal and case-sensitive.
		/// </summary>
		private bool IsValid(string regCode)
		{

			string deviceID;
			deviceID = GetRegistrationID();

			CRPN RPN = new CRPN();
			string key;
	
			
			key = RPN.CalculateKey(deviceID, 123);

			return key == regCode;

		}

		/// <summary>
		/// Fills 50 bytes with random values 1..255, then writes byte 0 = 186, byte 1 = length,
		/// bytes 2..5 = numDays and bytes 6..17 = install year, month and day as BitConverter
		/// Int32s; Now adds today at 18..29. i reaches 18 after the install date and Now adds 12,
		/// so byte 1 ends as 28. Always returns true.
		/// </summary>
		private bool RegTrial(int numDays)
		{
			// Read the date from the device.
			DateTime dtNow = DateTime.Now;
			int val;
			int i = 0;
			int j,c;
			byte [] valBuf;
			byte [] data;
			data = new byte[50];
			Random d = new Random();
			for(i=0; i < data.Length;i++)
			{
				data[i] = (byte)d.Next(1,256);
			}
			i = 0;
			data[i++] = (byte)186;
			// This value is replaced once the full length is known.
			data[i++] = (byte)i;
			val = numDays;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[i++] = valBuf[j];
			}
			val = dtNow.Year;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[i++] = valBuf[j];
			}
			val = dtNow.Month;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[i++] = valBuf[j];
			}
			val = dtNow.Day;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[i++] = valBuf[j];
			}
			int dateLen;
			dateLen = Now(data);
			i = i+dateLen;
			data[1] = (byte)(i - 2);
			
			SetData(data);
			return true;
		}

		/// <summary>
		/// On a valid code, marks the record registered by writing 99 at bytes 2..5 and the code's
		/// characters from byte 30 on. A record must already exist, since GetData's result is used
		/// directly.
		/// </summary>
		private bool RegApp(string regCode)
		{
			string notifyString = "";
			bool lret = IsValid(regCode);
			
			if(lret)
			{
				byte [] data = (byte[])GetData();
				byte[] regAppCode = BitConverter.GetBytes(99);
				int offset = 2;
				for(int i=0; i < regAppCode.Length; i++)
				{
					data[offset++] = regAppCode[i];
				}
				offset = 30;
				for(int i=0; i < regCode.Length; i++)
				{
					// Each char is narrowed to a byte, keeping only its low 8 bits.
					data[offset++] = (byte)regCode[i];
				}
				SetData(data);
				notifyString += string.Format("Thank you for registring {0}\n", clientApplication);
			}
			else
			{
				notifyString += "Sorry, registration code is not correct";
			}
			MessageBox.Show(notifyString, "User Registration");
			return lret;
		}

		/// <summary>
		/// The value name is the application name passed through Wrap, so it matches what SetData
		/// wrote; missing key or value gives null.
		/// </summary>
		private object GetData()
		{
			string valname;
			valname = ValueName();
			Wrap(ref valname);
			IntPtr hKey = Registry.OpenKey(hKeyRoot, subKey);
			if(hKey == IntPtr.Zero)
			{
				return null;
			}
			object val = Registry.GetValue(hKey, valname);
			Registry.CloseKey(hKey);
			if(val == null)
			{
				return null;
			}
			byte[] buf = (byte[])val;
			// The cast does not copy, so unscrambling buf also unscrambles the object returned.
			Wrap(buf, false);
			return val;
		}

		/// <summary>
		/// Writes today's year, month and day as three 4-byte values at offsets 18, 22 and 26 and
		/// returns 12; data must hold at least 30 bytes.
		/// </summary>
		private int Now(byte[] data)
		{
			DateTime now;
			now = DateTime.Now;
			int dataLength = 18;
			int offset;
			int val;
			int j,c;
			byte [] valBuf;
			offset = dataLength;
			val =now.Year;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[offset++] = valBuf[j];
			}
			val = now.Month;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[offset++] = valBuf[j];
			}
			val = now.Day;
			valBuf = BitConverter.GetBytes(val);
			c = valBuf.Length;
			for(j=0; j < c; j++)
			{
				data[offset++] = valBuf[j];
			}
			return offset-dataLength;
		}

		/// <summary>
		/// Scrambles the caller's array in place before writing, so the caller's buffer no longer
		/// holds the plain layout; if the key cannot be opened or created, nothing is written.
		/// </summary>
		private void SetData(byte[] data)
		{
			Wrap(data, true);
			string valname;
			valname = ValueName();
			Wrap(ref valname);
			IntPtr hKey = Registry.CreateKey(hKeyRoot, subKey);
			if(hKey == IntPtr.Zero)
			{
				return;
			}
			Registry.SetValue(hKey, valname, data);
			Registry.CloseKey(hKey);
		}

		/// <summary>
		/// Shifts each letter or digit forward by a table entry, reading the table from its last
		/// entry backward and cycling every ten characters; values past the range are folded back
		/// toward its start, other characters shift without folding, and the result is lower-cased.
		/// The same input always gives the same output.
		/// </summary>
		private void Wrap(ref string s)
		{
			int stringLength = s.Length;
			if(stringLength < 1)
			{
				return;
			}
			byte [] array = new byte[10] {11,2,9,4,7,6,5,8,3,10};
			
			int stringOffset = array.Length-1;
			string result = "";
			for(int i=0; i < stringLength; i++)
			{
				char c = s[i];
				if(c >= 'A' && c <= 'Z')
				{
					c = (char)(c + array[stringOffset]);
					if(c > 'Z')
					{
						c = (char)(c - 90);
						c = (char)(c + 'A');
					}
				}
				else if(c >= 'a' && c <= 'z')
				{
					c = (char)(c + array[stringOffset]);
					if(c > 'z')
					{
						c = (char)(c - 122);
						c = (char)(c + 'a');
					}

				}
				else if(c >= '0' && c <= '9')
				{
					c = (char)(c + array[stringOffset]);
					if(c > '9')
					{
						c = (char)(c - 57);
						c = (char)(c + '0');
					}

				}
				else
				{
					c = (char)(c + array[stringOffset]);
				}
				result += c;
				
				stringOffset--;
				if(stringOffset < 0)
				{
					stringOffset = array.Length-1;
				}

			}
			result = result.ToLower();
			s = result;
		}

		/// <summary>
		/// Scrambles the record in place (encode) or restores it (not encode): each byte is
		/// moved by the key array's byte for its position.
		/// </summary>
		private void Wrap(byte [] data, bool encode)
		{
			byte [] array = new byte[10] {11,2,9,4,7,6,5,8,3,10};
			for(int i=0; i < data.Length; i++)
			{
				int shift = array[i % array.Length];
				if(!encode)
				{
					shift = -shift;
				}
				// The byte cast wraps modulo 256, so decoding with the negated shift restores the
				// byte exactly: 250 shifted by 11 becomes 5, and 5 shifted by -11 returns to 250.
				data[i] = (byte)(data[i] + shift);
			}
		}

		/// <summary>
		/// Example: serial "ABC123" is padded by repetition to "ABC123ABC123AB", s1 = "C123AB", and
		/// with a key starting "XY12" the interleave gives "CX1Y2132AB", which is then wrapped and
		/// upper-cased. applicationID needs at least four characters or Substring throws.
		/// </summary>
		private string GetRegistrationID()
		{
			string serialNum = "";
			CTapiApi tapi = new CTapiApi(new System.IntPtr());
			tapi.Initialize();
			IntPtr hLine;
			hLine = tapi.OpenLine((uint)0,(uint)2,(uint)0);
			GeneralInfo gi = new GeneralInfo();
			gi = GetGeneralInfo(hLine);
			serialNum = gi.SerialNumber;
			tapi.CloseLine(hLine);
			tapi.ShutDown();
			if(serialNum.Length == 0)
			{
				return "";
			}

			string deviceID = "";

			int i=0;
			int n;
			int len = 14;
			if(serialNum.Length < len)
			{
				string input = serialNum;
				while(input.Length < len)
				{
					n = len - input.Length;
					if(n > serialNum.Length)
					{
						n = serialNum.Length;
					}
					
					for(i=0; i < n; i++)
					{
						input += serialNum[i];
					}
				}
				serialNum = input;
			}
			string s1, s2;
			
			len = 6;
			int offset = 8;
			s1 = serialNum.Substring(offset, len);
			offset = 0;
			len = 4;
			s2 = applicationID.Substring(offset, len);
			
			offset = 0;
			len = 4;
		
			deviceID = "";
			for(i=0; i < len; i++)
			{
				deviceID += s1[offset];
				deviceID += s2[offset];
				offset++;
			}
			len = s1.Length;
			
			for(; offset < len; offset++)
			{
				deviceID += s1[offset];
			}
			for(i=deviceID.Length; i < len; i++)
			{
				deviceID += serialNum[i];
			}
		
			Wrap(ref deviceID);
			deviceID = deviceID.ToUpper();
			return deviceID;
		}

		/// <summary>
		/// Keeps the last digit of 2m+n by repeated subtraction: m = 7, n = 3 gives 17, then 7,
		/// returning '7'.
		/// </summary>
		private char CSum(int m, int n)
		{
			int i;
			i = m*2+n;
			while(i>9)
			{
				i = i-10;
			}
			string s = i.ToString();
	
			return s[0];
		}

		/// <summary>
		/// Advances a leading letter n places within its case range; a non-letter first character
		/// is returned unchanged.
		/// </summary>
		private char CSum(string s, int n)
		{
			char start = s[0];
			char hi,lo;
			hi = lo = '\0';
			if(start >= 'a' && start <= 'z')
			{
				lo = 'a';
				hi = 'z';
			}
			else if(start >= 'A' && start <= 'Z')
			{
				lo = 'A';
				hi = 'Z';
			}
			else
			{
				return start;
			}
			while(n > 0)
			{
				start++;
				n--;
			}

			if(start > hi)
			{
				start = (char)(start - hi);
				start = (char)(start + lo);
			}

			return start;
		}


		/// <summary>
		/// The first four bytes tell the TAPI call the buffer size; bytes 36 and 40 give the serial
		/// number's byte count and offset, decoded as UTF-16. After a failed call parsing still
		/// goes on; if nothing was written, the zeroed header gives an empty serial.
		/// </summary>
		private GeneralInfo GetGeneralInfo(IntPtr l)
		{
			GeneralInfo gi = new GeneralInfo();

			byte [] rxBuf = new byte[512];
			BitConverter.GetBytes(512).CopyTo(rxBuf, 0);
			int r = lineGetGeneralInfo(l, rxBuf);
			if(r != 0)
			{
				string buttons = "";
				buttons = "Device is in Flight Mode.\n";
				buttons += "Please activate phone system for registration.\n";
				buttons += "Don’t worry it won’t connect to any network.";
				MessageBox.Show(buttons);
			}
			int count, offset;
			//Serial number
			count = BitConverter.ToInt32(rxBuf, 36);
			offset = BitConverter.ToInt32(rxBuf, 40);
		
			gi.SerialNumber = System.Text.Encoding.Unicode.GetString(rxBuf, offset, count);
			return gi;
		}

		private void Notify(string p)
		{
			string buttons = p;
			buttons = buttons + "\n\n" + url;
			MessageBox.Show(buttons);

		}

		private string ValueName()
		{
			string valname = "";
			valname += clientApplication;
			return valname;
		}

		/// <summary>
		/// Replaces each character with its decimal character code, so "AB" becomes "6566".
		/// </summary>
		private void Numbers(ref string s)
		{
			int offset,c;
			int stringLength = s.Length;
			string result = "";
			for(offset=0; offset < stringLength; offset++)
			{
				c = s[offset];
				result += c.ToString();
			}
			s = result;
		}

	}
}
