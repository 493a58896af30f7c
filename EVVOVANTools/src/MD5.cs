/*
 * Computes MD5 digests as 32 lowercase hex characters, from bytes, from a string's UTF-8 bytes, or
 * from a whole file read into memory.
 */
using System;
using System.IO;
using System.Text;

namespace EVVOVANTools
{
    public class MD5
    {
        /// <summary>
        /// The MD5 of the data as lowercase hex.
        /// </summary>
        public static String getMD5Hash(byte[] data)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // BitConverter gives uppercase pairs joined by dashes; both the dashes and the
                // case are changed here.
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
            }
        }

        public static String getMD5Hash(String text)
        {
            return getMD5Hash(Encoding.UTF8.GetBytes(text));
        }

        public static String getMD5HashOfFile(String path)
        {
            return getMD5Hash(File.ReadAllBytes(path));
        }
    }
}
