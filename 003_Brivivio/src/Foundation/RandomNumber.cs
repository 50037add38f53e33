using System;
using System.Security.Cryptography;

namespace Brivivio.Foundation
{

    public sealed class RandomNumber
    {
        private RandomNumber()
        {
            // private to make it static.
        }

        public static int Next(int max)
        {
            if (max <= 0) { throw new ArgumentOutOfRangeException("max"); }

            _Random.GetBytes(bytes);
            int val = BitConverter.ToInt32(bytes, 0) % max;
            // The remainder keeps the sign of the random int, so negating a negative one keeps
            // results within 0 to max-1.
            if (val < 0) val = -val;
            return val;
        }

        private static RNGCryptoServiceProvider _Random = new RNGCryptoServiceProvider();
        private static byte[] bytes = new byte[4];
    }
}
