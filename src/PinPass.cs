/*
 * Produces time-based one-time codes. GetMessage turns the current Unix time into a 16-character
 * hex step counter. GetTOTPToken runs that counter through HMAC-SHA256 keyed with a seed and
 * truncates the hash to a 6 to 9 digit decimal code. When the code comes out short, the counter
 * string is altered and hashed again until the length matches.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Authenticator
{
    public class PinPass
    {
        public static double PinPassSidePadding = 10;
        public static double PinPassPadding = 2;
        public static double PinPassMaxWidth = 414;

        public string GetMessage(int timeStep)
        {
            DateTime origin = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan diff = DateTime.UtcNow - origin;
            // Example: with timeStep 30, 95 seconds after the epoch gives step 3 and
            // "0000000000000003". timeStep must not be zero.
            long time = (long)diff.TotalSeconds / timeStep;
            string timeHex = time.ToString("X").ToUpper();
            for (; timeHex.Length < 16; timeHex = "0" + timeHex);
            return timeHex;
        }

        public byte[] ConvertHEXStringToByteArray(string HEXString)
        {
            // Only the text before the first '-' is converted.
            if (HEXString.Contains("-"))
            {
                HEXString = HEXString.Split('-')[0];
            }
            // The pattern accepts only a non-empty run of hex digits, anchored at both ends;
            // anything else reaches the throw.
            string HEXPattern = "\\A\\b[0-9a-fA-F]+\\b\\z";

            if (Regex.IsMatch(HEXString, HEXPattern))
            {
                int stringLength = HEXString.Length;
                // An odd length drops the last character: "0A1" gives the single byte 0x0A.
                byte[] bytes = new byte[stringLength / 2];
                for (int i = 0; i < stringLength - 1; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(HEXString.Substring(i, 2), 16);
                }

                return bytes;
            }

            throw new Exception("String does not conform to Hexadecimal requirements");
        }




        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="bytSeed">Byt seed.</param>
        /// <param name="message">Message.</param>
        /// <param name="pincodeLength">Pincode length.</param>
        public string GetTOTPToken(byte[] bytSeed, string message, int pincodeLength)
        {
            // Clamping to 6..9 also keeps the length inside DIGITS_POWER.
            if (pincodeLength < 6)
            {
                pincodeLength = 6;
            }

            if (pincodeLength > 9)
            {
                pincodeLength = 9;
            }

            return HMACSha256(message, bytSeed, pincodeLength);
        }

        /// <summary>
        /// HMACs the sha256.
        /// </summary>
        /// <returns>The sha256.</returns>
        /// <param name="time">Time.</param>
        /// <param name="bytSeed">Byt seed.</param>
        /// <param name="digits">Digits.</param>
        private string HMACSha256(string time, byte[] bytSeed, int digits)
        {
            string token = "";
            while (token.Length != digits)
            {
                byte[] bytTime = ConvertHEXStringToByteArray(time);
                using HMACSHA256 myHmac = new HMACSHA256(bytSeed);
                byte[] hmac_result = myHmac.ComputeHash(bytTime);

                // The low four bits of the last byte give an offset of 0 to 15, so the four bytes
                // read stay inside the 32-byte hash.
                int offset = hmac_result[hmac_result.Length - 1] & 0xF;

                // The four bytes form a big-endian integer with its top bit cleared, so it stays
                // non-negative before the modulo.
                int code = ((((hmac_result[offset] & 0x7F) << 24) |
                              ((hmac_result[offset + 1] & 0xff) << 16) |
                              ((hmac_result[offset + 2] & 0xff) << 8) |
                              (hmac_result[offset + 3] & 0xff)) % DIGITS_POWER[digits]);

                token = code + "";

                //padding
                if (token.Length < digits)
                {
                    // A code with leading zeros comes out short, so the counter is changed instead
                    // of the code being zero-padded. For "0000000003A1B2C4", position 9 gives the
                    // prefix "000000000", which becomes "000000001", and the next message is
                    // "0000000013A1B2C4".
                    int lastCharRepeatingPos = DetermineLastCharOccurencePosition(time, "0");
                    time = PadString((Convert.ToInt64(time.Substring(0, lastCharRepeatingPos)) + 1).ToString(), lastCharRepeatingPos, "0") + time.Substring(lastCharRepeatingPos);
                }

                if (token.Length > digits)
                {
                    token = token.Left(digits);
                }
            }
            return token;
        }

        /// <summary>
        /// Indexed by digit count: DIGITS_POWER[d] is 10 to the d.
        /// </summary>
        private static readonly int[] DIGITS_POWER = new[]
      {
        1, //0
        10, //1
        100, //2
        1000, //3
        10000, //4
        100000, //5
        1000000, //6
        10000000, //7
        100000000, //8
        1000000000  //9
      };

        /// <summary>
        /// Returns the index just after the first character that matches while the next one does
        /// not, or 0 if there is none. Example: "00012" with "0" gives 3.
        /// </summary>
        public static int DetermineLastCharOccurencePosition(string input, string character)
        {
            int i = 0;
            for (i = 0; i <= input.Length - 2; i++)
            {
                if (input.Substring(i, 1) == character && input.Substring(i + 1, 1) != character)
                {
                    return i + 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Pads the string.
        /// </summary>
        /// <returns>The string.</returns>
        /// <param name="input">Input.</param>
        /// <param name="length">Length.</param>
        /// <param name="padCharacter">Pad character.</param>
        /// <param name="reverse">If set to <c>true</c> reverse.</param>
        public static string PadString(string input, int length, string padCharacter, bool reverse = false)
        {
            // When input is already long enough, padString stays null, which concatenates as
            // nothing. PadString("1", 4, "0") gives "0001", or "1000" with reverse.
            string padString = null;
            for (int i = 1; i <= (length - input.Length); i++)
            {
                padString = padString + padCharacter;
            }
            if (reverse)
            {
                return input + padString;
            }
            else
            {
                return padString + input;
            }
        }
    }
    public static class StringExtensions
    {
        /// <summary>
        /// Returns at most the first |maxLength| characters; null or empty input is returned as is.
        /// </summary>
        public static string Left(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            maxLength = Math.Abs(maxLength);
            return (value.Length <= maxLength ? value : value.Substring(0, maxLength));
        }
    }
}
