/*
 * Reads and writes fixed-width character fields and 16-byte GUIDs with BinaryReader and
 * BinaryWriter. A read or write exception becomes an empty value or a false result instead of
 * being thrown. The class also computes the size of a string stored as a 7-bit encoded length
 * prefix followed by two bytes per character.
 */
using System;
using System.IO;

namespace DataManager
{
    public static class ReadWriteHelper
    {
        public const int GUID_BYTES_SIZE = 16;

        public static string ReadFixedString(BinaryReader reader, int maxLen)
        {
            char[] array;
            try
            {
                // Near the end of the stream, ReadChars may return fewer than maxLen characters;
                // these are still returned, trimmed.
                array = reader.ReadChars(maxLen);
            }
            catch
            {
                return string.Empty;
            }

            return CharArrayToString(array);
        }

        public static bool WriteFixedString(BinaryWriter writer, string str, int maxLen)
        {
            try
            {
                // A null str throws inside StringToCharArray, which lands in the catch block and
                // yields false.
                writer.Write(StringToCharArray(str, maxLen));
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static Guid ReadGuid(BinaryReader reader)
        {
            byte[] data;
            try
            {
                data = reader.ReadBytes(GUID_BYTES_SIZE);
            }
            catch
            {
                return Guid.Empty;
            }

            // At end of stream ReadBytes can return fewer than 16 bytes, which the Guid constructor
            // would reject, so the length is checked first.
            if (data != null && data.Length == GUID_BYTES_SIZE)
                return new Guid(data);

            return Guid.Empty;
        }

        public static bool WriteGuid(BinaryWriter writer, Guid guid)
        {
            try
            {
                writer.Write(guid.ToByteArray());
            }
            catch
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Match PartReader.StringFileSize() for .NET 2.0 BinaryWriter string size
        /// </summary>
        public static int StringFileSize(string str)
        {
            if (str == null)
                return 0;

            // Example: "abc" is 6 bytes, within 0x7F, so one prefix byte makes 7. A string of 100
            // characters is 200 bytes and needs two prefix bytes, giving 202.
            int size = str.Length * sizeof(Char);

            if (size <= 0x7F) size += 1;
            else if (size <= 0x3FFF) size += 2;
            else if (size <= 0x1FFFFF) size += 3;
            else size += 4;

            return size;
        }

        private static string CharArrayToString(char[] array)
        {
            string aString = new string(array);
            // Trim removes leading and trailing whitespace, so the padding added on write is
            // dropped, along with any spaces at the edges of the original string.
            return aString.Trim();
        }

        private static char[] StringToCharArray(string str, int maxLen)
        {
            string newString;
            int strLen = str.Length;
            // With maxLen 5, "abcdefg" becomes "abcde", and "ab" becomes "ab" followed by three
            // spaces.
            if (strLen > maxLen)               // string is too long
                newString = str.Substring(0, maxLen); // truncate to max length
            else if (strLen < maxLen)          // string is too short
                newString = str.PadRight(maxLen); // pad right with spaces
            else
                newString = str; // string is correct length already

            return newString.ToCharArray();
        }

    }
}
