/*
 * Computes the standard reflected CRC-32 of a byte array with a 256-entry lookup table, which the
 * constructor builds once per instance and Get reads.
 */
namespace ZaltaVexLicenseControl.Tools
{
    /// <summary>
    /// CRC-32 (IEEE 802.3) checksum.
    /// </summary>
    public class Crc32
    {
        private readonly uint[] m_table = new uint[256];

        public Crc32()
        {
            for (uint i = 0; i < 256; i++)
            {
                uint value = i;
                for (int j = 0; j < 8; j++)
                {
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }
                m_table[i] = value;
            }
        }

        public uint Get(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                // Each byte is folded into the low eight bits of the running value to pick a table
                // entry.
                crc = (crc >> 8) ^ m_table[(crc ^ b) & 0xFF];
            }
            return ~crc;
        }
    }
}
