/*
 * Builds a salted nested MD5 hash of text and derives a four-digit code from the current local
 * date; the two public methods share no state.
 */
#region Using

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace ElsaVio
{
    internal class Crypto
    {

        public static string Encrypt(string input)
        {
            // Each part is hashed alone, then the three 32-character uppercase hex digests are
            // joined and hashed again.
            return EncryptHelper(EncryptHelper("SALT_PLACEHOLDER") + EncryptHelper(input) + EncryptHelper("SALT_PLACEHOLDER"));
        }

        private static string EncryptHelper(string input)
        {
            //Do the MD5 hash
            MD5 md5 = MD5.Create();
            byte[] inputBytes = Encoding.ASCII.GetBytes(input);
            byte[] hash = md5.ComputeHash(inputBytes);

            // Convert the byte array to hexadecimal string
            var sb = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public static string CalculateDailyPassword()
        {
            DateTime date = DateTime.Now;

            ushort day = (ushort)date.Day;
            ushort month = (ushort)date.Month;
            ushort year = (ushort)date.Year;

            // Example: day 5, month 3, year 2024 gives 2032*5*2024 = 20563840, mod 9962 = 2272,
            // plus 5 = 2277; results stay below 9993, so they fit four digits.
            ushort password = (ushort)(((((ulong)day + month + year) * day * year) % 9962) + day);

            return string.Format("{0:0000}", password).Substring(0, 4);
        }
    } 
}
