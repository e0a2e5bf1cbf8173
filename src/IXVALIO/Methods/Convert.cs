using System;

namespace IXVALIO.Methods
{
	class Convert
	{
		#region Byte array to string

		/// <summary>
		/// Converts a given array of bytes to a string
		/// </summary>
		///	<param name="bytes">Input array of bytes</param>
		///	<param name="startIndex">Index within the input byte array</param>
		///	<param name="length">Number of bytes to be considered from
		///	starting index</param>
		/// <returns>Corresponding string</returns>

		public static String BytesToString (byte [] bytes,
												int startIndex, int length)
			{
			String s = "";
			int i;
			int len = length;
			
			// The cap compares against the whole array, not against what remains after startIndex,
			// so a non-zero startIndex can still read past the end.
			if (len > bytes.Length) len = bytes.Length;

			// Each byte becomes one char directly, so only single-byte text comes back as written.
			for (i = 0; i < len; i++) s += (char) bytes [startIndex + i];
			return s;
			}

		/// <summary>
		/// Converts a given array of bytes to a string
		/// </summary>
		///	<param name="bytes">Input array of bytes</param>
		/// <returns>Corresponding string</returns>
		public static String BytesToString (byte [] bytes)
			{
			int startIndex = 0;
			int length = bytes.Length;
			return BytesToString (bytes, startIndex, length);
			}

		#endregion

		#region  String to Int32

		/// <summary>
		/// Parses leading decimal digits after an optional minus sign and stops at the first
		/// non-digit; "12x" gives 12, "-5" gives -5, "" gives 0. No overflow check.
		/// </summary>
		public static Int32 StringToInt32 (String s)
			{
			char c;
			Int32 i = 0;
			int len = s.Length;
			bool negative = len > 0 && s [0] == '-';

			for (int index = negative ? 1 : 0; index < len; index++)
				{
				c = s [index];
				if (c < '0' || c > '9') break;
				i *= 10;
				i += c - '0';
				}

			return negative ? -i : i;
			}

		#endregion

		}
	}
