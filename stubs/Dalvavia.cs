// Stand-in for the Dalvavia.Generators library (not served by any registry): random identifiers.
using System;
using System.Security.Cryptography;

namespace Dalvavia.Generators
{
    public static class ID
    {
        /// <summary>
        /// byteCount random bytes as hex text, from the cryptographic generator when cryptoRandom.
        /// </summary>
        public static string GenerateHex(int byteCount, bool upperCase, bool cryptoRandom)
        {
            var bytes = new byte[byteCount];
            if (cryptoRandom)
            {
                using (var rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(bytes);
                }
            }
            else
            {
                new Random().NextBytes(bytes);
            }
            var hex = BitConverter.ToString(bytes).Replace("-", "");
            return upperCase ? hex : hex.ToLowerInvariant();
        }
    }
}
