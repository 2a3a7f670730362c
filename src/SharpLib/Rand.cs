using System;

namespace SharpLib
{
    /// <summary>
    /// Случайные числа (общий потокобезопасный генератор).
    /// </summary>
    public static class Rand
    {
        public static UInt32 Get()
        {
            return (UInt32)Random.Shared.NextInt64(0, 1L << 32);
        }

        /// <summary>
        /// Число от 0 до max - 1.
        /// </summary>
        public static int GetInt(int max)
        {
            return Random.Shared.Next(max);
        }

        public static byte[] GetBuffer(int size)
        {
            byte[] buffer = new byte[size];
            Random.Shared.NextBytes(buffer);
            return buffer;
        }
    }
}
