/*
 * Turns 64-bit integers into short alphanumeric tokens and back, using an XTEA-style block cipher
 * and base-62 encoding. Encrypt complements both 32-bit halves, runs the rounds with the static
 * key, then joins and complements them again. StringEncrypt renders that result through
 * BaseConverter, and StringDecrypt undoes each step in reverse. The key, round count, delta and
 * radix are shared static settings, so changing any of them makes previously issued strings decode
 * to different numbers.
 */
using System;
using System.Linq;
using System.Text;

namespace Lorlarix
{
    public class XTEA
    {
        // 128-bit key
        private static uint[] key = { 
            0x00000000, 
            0x00000000, 
            0x00000000, 
            0x00000000 
        };
        // 64 round Feistel network
        private static uint num_rounds = 64;
        // formula is floor(2^32/golden_ratio)
        private static uint delta = 0x9E3779B9;
        private static ulong lower_mask = 0xFFFFFFFF;
        private static ulong upper_mask = 0xFFFFFFFF00000000;
        /// <summary>
        /// Radix 62 uses only 0-9, a-z and A-Z from BaseConverter's digit table, so tokens stay
        /// alphanumeric and are at most 11 characters long.
        /// </summary>
        private static int string_radix = 62;

        public static string StringEncrypt(ulong value)
        {
            return BaseConverter.Convert(XTEA.Encrypt(value), XTEA.string_radix);
        }

        public static ulong StringDecrypt(string value)
        {
            return XTEA.Decrypt(BaseConverter.Convert(value, XTEA.string_radix));
        }

        // https://en.wikipedia.org/wiki/XTEA#Implementations
        public static ulong Encrypt(ulong value)
        {
            // TEA algorithm works with 64-bit pairs natively (2 x 32bit ints)
            uint i;
            Tuple<uint, uint> uints = uint64ToUInt32UInt32(value);
            uint v0 = uints.Item1, v1 = uints.Item2, sum = 0;
            for (i = 0; i < num_rounds; i++)
            {
                // Precedence groups this as ((v1<<4 ^ v1>>5) + v1) ^ (sum + key[...]); each loop
                // pass updates both halves, picking key words from sum before and after delta is
                // added.
                v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
                sum += delta;
                v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[(sum >> 11) & 3];
            }
            return uint32UInt32ToUInt64(v0, v1);
        }

        public static ulong Decrypt(ulong value)
        {
            // encrypted data is XTEA encoded blocks of 64-bit pairs already
            uint i;
            Tuple<uint, uint> uints = uint64ToUInt32UInt32(value);
            // delta * num_rounds wraps modulo 2^32 to exactly the sum Encrypt ends with, so the
            // loop walks the schedule backwards, undoing v1 before v0.
            uint v0 = uints.Item1, v1 = uints.Item2, sum = delta * num_rounds;// gee this looks like true craziness, but its TEA apparently
            for (i = 0; i < num_rounds; i++)
            {
                v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[(sum >> 11) & 3];
                sum -= delta;
                v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3];
            }
            return uint32UInt32ToUInt64(v0, v1);
        }

        protected static Tuple<uint, uint> uint64ToUInt32UInt32(ulong value)
        {
            // XOR with lower_mask complements each half; uint32UInt32ToUInt64 complements them
            // back, so the two methods are inverses.
            uint high = (uint)(value >> 32) ^ (uint)XTEA.lower_mask;
            uint low = (uint)(value) ^ (uint)XTEA.lower_mask;
            return new Tuple<uint, uint>(high, low);
        }

        protected static ulong uint32UInt32ToUInt64(uint high, uint low)
        {
            // ^ binds tighter than |, so this reads ((high<<32) ^ upper_mask) | (low ^
            // lower_mask), with each half complemented in place.
            return ((ulong)high << 32) ^ XTEA.upper_mask | low ^ XTEA.lower_mask;
        }
   }

    class BaseConverter
    {

        /// <summary>
        /// Digit characters in value order: a character's index is its value, so decoding is
        /// case-sensitive and 'a' is 10 while 'A' is 36.
        /// </summary>
        private static string digits = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()-=_+[]\\;',./{}|:\"<>?";

        public static int MaxRadix
        {
            get
            {
                return max_radix;
            }
        }
        /// <summary>
        /// Static initializers run in textual order, so digits must stay declared above this field.
        /// </summary>
        static int max_radix = digits.Length;
        public static string Convert(ulong number, int to_radix)
        {
            // Check the radix.
            if (to_radix < 2 || to_radix > digits.Length)
                throw new ArgumentException("The radix " + to_radix + " is invalid", "to_radix");

            ulong divisor = 1;
            string result = "";
            // Build the result.
            while (number > 0)
            {
                ulong next_divisor;
                // When multiplying divisor by the radix would overflow, the remaining number is
                // taken whole as the last digit's share; otherwise the remainder modulo the next
                // power peels off one digit, so 125 in radix 62 yields "1" and then "2", giving
                // "21".
                if (ulong.MaxValue / (ulong)to_radix <= divisor)
                {
                    next_divisor = number;
                }
                else
                {
                    next_divisor = number % (divisor * (ulong)to_radix);
                }
                number -= next_divisor;
                ulong digit = next_divisor / divisor;
                result = digits[(int)digit] + result;
                // Update divisor for the next digit.
                divisor *= (ulong)to_radix;
            }

            // Zero produces an empty string, which the string overload converts back to zero.
            return result;
        }

        static ulong[] digit_values = new ulong[256];
        static BaseConverter()
        {
            // Initialize static table for Value function.
            for (int i = 0; i < digit_values.Length; i++)
                digit_values[i] = ulong.MaxValue; // signify illegal digits

            // Characters not in digits keep ulong.MaxValue, which fails the digit >= from_radix
            // test below.
            for (int i = 0; i < digits.Length; i++)
            {
                char ch = digits[i];
                digit_values[ch] = (ulong)i;
            }
        }
        /// Convert a string from another base.
        public static ulong Convert(string number, int from_radix)
        {
            // Check the radix.
            if (from_radix < 2 || from_radix > digits.Length)
                throw new ArgumentException("The radix " + from_radix + " is invalid", "from_radix");

            // Convert the number.
            ulong divisor = 1;
            ulong accumulator = 0;
            // Digits are read from the right, each weighted by the next power of the radix.
            for (int i = number.Length - 1; i >= 0; i--)
            {
                char ch = number[i];
                if (ch >= digit_values.Length)
                {
                    throw new ArgumentException("The number " +
                        number + " contains the illegal digit '" + ch +
                        "'. Valid digits: " + digits.Substring(0, from_radix), "number");
                }

                ulong digit = digit_values[ch];
                // Also rejects characters that are in the table but beyond the radix, such as 'A'
                // when from_radix is 36.
                if (digit >= (ulong)from_radix)
                {
                    throw new ArgumentException("The number " +
                        number + " contains the illegal digit '" + ch +
                        "'. Valid digits: " + digits.Substring(0, from_radix), "number");
                }
                accumulator += digit * divisor;
                divisor *= (ulong)from_radix;
            }

            return accumulator;
        }
    }
}
