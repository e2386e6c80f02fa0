using System.Linq;

namespace BridgeApp.BLE
{
    /// <summary>
    /// Converts between IR code bytes and the one-element-per-bit arrays (most significant bit
    /// first) that BLEManager.SendBridgeCommand packs back into bytes.
    /// </summary>
    public static class IRManager
    {
        /// <summary>
        /// Reads elements of 0 or 1, most significant bit first; for example 1,0,0,0,0,0,1,1 gives 131.
        /// </summary>
        public static int BinaryToDecimal(byte[] bits)
        {
            int value = 0;
            foreach (byte bit in bits)
            {
                value = value * 2 + bit;
            }
            return value;
        }

        /// <summary>
        /// Writes the lowest bitCount bits of value, most significant bit first.
        /// </summary>
        public static byte[] DecimalToBinary(int value, int bitCount)
        {
            byte[] bits = new byte[bitCount];
            for (int i = 0; i < bitCount; i++)
            {
                bits[i] = (byte)((value >> (bitCount - 1 - i)) & 1);
            }
            return bits;
        }

        /// <summary>
        /// Expands each byte into eight bit elements.
        /// </summary>
        public static byte[] ToBits(byte[] bytes)
        {
            return bytes.SelectMany(b => DecimalToBinary(b, 8)).ToArray();
        }
    }
}
