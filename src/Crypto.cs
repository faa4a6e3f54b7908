using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Authenticator.Models;

namespace Authenticator
{
    public class Crypto
    {
        /// <summary>
        /// Seconds in one token period.
        /// </summary>
        public const int TimeStep = 30;

        const string HardwareIdCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        const int HardwareIdLength = 10;

        readonly PinPass _pinPass = new PinPass();

        /// <summary>
        /// The current time step as 8 bytes, the counter that PinPass.GetMessage gives as hex.
        /// </summary>
        public byte[] GetMessage()
        {
            return _pinPass.ConvertHEXStringToByteArray(_pinPass.GetMessage(TimeStep));
        }

        /// <summary>
        /// SHA-256 of the remote seed followed by the device id, both UTF-8. The setup web page knows
        /// both, so it computes the same tokens.
        /// </summary>
        public byte[] GetSeed(Profile profile)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(profile.RemoteSeed + profile.HardwareId));
        }

        /// <summary>
        /// HMAC-SHA-256 of the transaction bytes under the token seed.
        /// </summary>
        public byte[] GetTransactionSeed(byte[] seed, byte[] transactionBytes)
        {
            return HMACSHA256.HashData(seed, transactionBytes);
        }

        /// <summary>
        /// The HMAC-SHA-256 of the message under the seed, read as an unsigned big-endian number and
        /// written in decimal.
        /// </summary>
        public string GenerateCodeString(byte[] message, byte[] seed)
        {
            return new BigInteger(HMACSHA256.HashData(seed, message), isUnsigned: true, isBigEndian: true).ToString();
        }

        public static string GenerateSecureHardwareId()
        {
            return RandomNumberGenerator.GetString(HardwareIdCharacters, HardwareIdLength);
        }
    }
}
