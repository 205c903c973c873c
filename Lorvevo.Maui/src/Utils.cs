/*
 * Input and file helpers: email format checking and the lowercase hexadecimal MD5 of a stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Lorvevo
{
    public static class Utils
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && EmailRegex.IsMatch(email.Trim());
        }

        // MD5 en hexadécimal minuscule (comparé aux sommes du serveur)
        public static string GetMd5Checksum(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                // ComputeHash reads from the stream's current position to its end.
                return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
            }
        }
    }
}
