using System;
using System.IO;
using System.Security.Cryptography;

namespace Daltarix.Core.Helpers
{
    /// <summary>
    /// Helper for files transformation
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Calculates SHA-512 of the passed file
        /// </summary>
        /// <param name="filePath">File path which will be used to calculate hash</param>
        /// <returns>SHA-512 hash string</returns>
        public static string GetFileSha512Hash(string filePath)
        {
            using (var sha512 = new SHA512Managed())
            using (var stream = File.OpenRead(filePath))
            {
                // BitConverter gives hyphenated uppercase pairs, such as "AB-0F". After cleanup,
                // the 64-byte hash becomes a 128-character lowercase hex string.
                return BitConverter.ToString(sha512.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }
    }
}
