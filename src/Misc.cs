/*
 * Unrelated static utilities: distance formatting, great-circle distance, an MD5 hex digest,
 * string truncation, test-file creation, compact GUIDs and VIN validation. IsVINValid is the
 * public entry to a chain of private helpers. It screens length and characters, then GetCheckDigit
 * weighs each character by position through Transliterate and GetWeightByPosition. The result is
 * compared with the ninth character.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Net.Mail;
using System.IO;

namespace Lorlarix
{
    public class Misc
    {
        public static string ToFriendlyDistance(double miles)
        {
            // Below one mile the value is shown in whole feet, so 0.5 gives "2,640 feet";
            // otherwise the format rounds to whole miles with thousands separators, so 1234.6
            // gives "1,235 miles".
            if (miles < 1)
            {
                var feet = Math.Round(miles * 5280);
                return string.Format("{0:#,##0}", feet) + " feet";
            }
            else
                return string.Format("{0:#,###,###}", miles) + " miles";
        }


        public static string GetMD5(string toEncode)
        {
            try
            {
                // encode value to bytes
                Encoder encoder = System.Text.Encoding.Unicode.GetEncoder();
                // Encoding.Unicode is UTF-16 little-endian, so the digest differs from one
                // computed over the UTF-8 bytes of the same text.
                byte[] byteArray = new byte[toEncode.Length * 2]; // 2 bytes per char
                encoder.GetBytes(toEncode.ToCharArray(), 0, toEncode.Length, byteArray, 0, true);

                // generate the MD5 from the bytes
                MD5 md5Algo = new MD5CryptoServiceProvider();
                byte[] hash = md5Algo.ComputeHash(byteArray);

                //build a string from the hash
                StringBuilder sb = new StringBuilder();
                // Each byte becomes two uppercase hex digits, giving a 32-character string.
                for (int i = 0; i < hash.Length; i++)
                    sb.Append(hash[i].ToString("X2"));

                return sb.ToString();
            }
            catch (System.Exception ex) { throw ex; }
        }

        public static string TruncateString(string text, int length, bool withEllipses = false)
        {
            // length counts the characters kept before any "...", so ("Hello world", 5, true)
            // returns "Hello...", eight characters long.
            if (text.Length <= length)
                return text;
            if (!withEllipses) return text.Substring(0, length);
            return text.Substring(0, length) + "...";
        }

        public static void CreateFile(string filename, int sizeInKb, bool isRandom=false)
        {
            // Validate parameters.
            if (sizeInKb < 1)
            {
                throw new ArgumentOutOfRangeException("sizeInKb");
            }
            try
            {
                // Random mode writes sizeInKb blocks of 1024 random bytes, while the other mode
                // only sets the file length without writing data; either way an existing file is
                // replaced.
                if (isRandom)
                {
                    // Create a buffer for random bytes.
                    byte[] buffer = new byte[1024];

                    Random random = new Random();

                    // Create output stream.
                    using (FileStream output = File.Create(filename))
                    {
                        for (int i = 0; i < sizeInKb; ++i)
                        {
                            // Fill byte array and write to the file
                            random.NextBytes(buffer);
                            output.Write(buffer, 0, buffer.Length);
                        }
                    }
                }
                else
                {
                    using (var output = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        output.SetLength(sizeInKb * 1024);                    
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;            
            }
        }

        public static string GetNewGUIDString()
        {
            // Leaves the 32 hex digits of the GUID without hyphens.
            return Guid.NewGuid().ToString().Replace("-", "");            
        }

        public static double GreatCircleDistanceInMiles(double lat1, double long1, double lat2, double long2)
        {
            // Haversine formula with the Earth's radius in miles, so the result is in miles.
            double earthRadius = 3960.0;
            double dLat = toRadian(lat2-lat1);
            double dLng = toRadian(long2-long1);
            double sindLat = Math.Sin( dLat / 2.0);
            double sindLng = Math.Sin( dLng / 2.0);
            double a = (Math.Pow(sindLat, 2.0) 
                             + Math.Pow(sindLng, 2.0) 
                             * Math.Cos(toRadian(lat1)) 
                             * Math.Cos(toRadian(lat2)));
            // Min clamps a rounding overshoot above 1 so Asin stays defined for nearly antipodal
            // points.
            double c = 2.0 * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
            return earthRadius * c;
        }

        private static double toRadian(double val)
        {
            return (System.Math.PI/180)*val;
        }

        /// <summary>
        /// Maps a one-character string to its VIN value; I, O and Q have no value and throw, but
        /// IsVINValid rejects them before this is reached.
        /// </summary>
        private static int Transliterate(string c)
        {
            c = c.ToUpper();
            string t1 = "AJ1";
            string t2 = "BKS2";
            string t3 = "CLT3";
            string t4 = "DMU4"; 
            string t5 = "ENV5";
            string t6 = "FW6";
            string t7 = "GPX7";
            string t8 = "HY8";
            string t9 = "RZ9";
            if (t1.Contains(c))
                return 1;
            if (t2.Contains(c))
                return 2;
            if (t3.Contains(c))
                return 3;
            if (t4.Contains(c))
                return 4;
            if (t5.Contains(c))
                return 5;
            if (t6.Contains(c))
                return 6;
            if (t7.Contains(c))
                return 7;
            if (t8.Contains(c))
                return 8;
            if (t9.Contains(c))
                return 9;
            if (c == "0")
                return 0;
            throw new Exception("Cannot transliterate character!");
        }

        /// <summary>
        /// Weights run from 8 down to 2 for positions 1 to 7, are 10 at position 8 and 0 at
        /// position 9, and run from 9 down to 2 for positions 10 to 17.
        /// </summary>
        private static int GetWeightByPosition(int position)
        {
            if (position >= 1 && position <= 7)
                return (9 - position);
            else if (position == 8)
                return 10;
            else if (position == 9)
                return 0;
            else
                return (19 - position);
        }

        private static string GetCheckDigit(string vin)
        {
            int position=1;
            int sum = 0;
            foreach (char c in vin)
            {
                int transliteratedVal = Transliterate(c.ToString());
                int weight = GetWeightByPosition(position);
                // The ninth character is the check digit itself, so it is left out of the sum.
                if (position != 9)
                    sum += (transliteratedVal * weight);
                position++;
            }
            // A remainder of 10 is written as "X"; for example, a sum of 351 leaves 10 and yields
            // "X".
            int modValue = (sum % 11);
            if (modValue == 10)
                return "X";
            else
                return modValue.ToString();
        }

        public static bool IsVINValid(string vin)
        {
            if (vin == null) return true; // if null, let required handle validation.
            vin = vin.ToUpper();
            // Trim only affects the length test; any space still fails the character check below.
            if (vin.Trim().Length != 17) return false;
            // The allowed set excludes I, O and Q; the check runs after ToUpper, so lowercase
            // input is accepted.
            if (vin.Any(c => !"0123456789ABCDEFGHJKLMNPRSTUVWXYZ".Contains(c))) return false;
            var checkDigit = Misc.GetCheckDigit(vin);
            // Index 8 is the ninth position, where the computed check digit must appear.
            if (vin[8].ToString() != checkDigit) return false;
            return true;
            
        }
    }
}
