/*
 * XORs the bytes of data from start onward with one key byte, changing at most len bytes and never
 * going past the array's end.
 */
using System;

namespace IXVALIO.Utilities.FileIO
{
	public partial class FileIO
	{
        void Wrap(byte[] data, byte encrypt, int start, int len)
        {
            int     pos;
            byte    seed = encrypt;

            int datalen = data.Length;
            datalen -= start;
            // Clips the count. With a 10-byte array, start 4 and len 20, the count becomes 10 - 4
            // = 6 and six bytes change; a len of zero or less changes nothing.
            if (len < datalen)
            {
                datalen = len;
            }

            pos = start;
            for ( ;datalen > 0; datalen--)
            {
                // XOR undoes itself, so running Wrap again with the same key and range restores
                // the bytes.
                data[pos] ^= seed;
                pos++;
            }
        }
	}
}
