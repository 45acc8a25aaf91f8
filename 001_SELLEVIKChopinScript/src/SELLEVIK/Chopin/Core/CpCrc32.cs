/*
 * Computes standard CRC-32 checksums over bytes or over strings. A static constructor first builds
 * a 256-entry lookup table and a UTF-8 encoder that writes no byte-order mark. The string
 * overloads encode the text to bytes and then share the byte routine.
 */
using System.Text;
using System.Collections.Generic;

namespace SELLEVIK.Chopin.Core
{
    // CRC-32
    public static class CpCrc32
    {
        // nobom UTF-8 ( file, stream など可 )
        private static readonly Encoding nobom_utf8_ = null;

        // crc table
        private static readonly uint[] crc_table_ = null;

        // コンストラクタ
        static CpCrc32()
        {
            nobom_utf8_ = null;
            crc_table_ = null;

            // crc_table
            crc_table_ = new uint[256];
            for (uint n = 0; n < crc_table_.Length; ++n)
            {
                // Each table entry is the remainder for one byte value, worked out bit by bit with
                // the reflected CRC-32 polynomial.
                uint c = n;
                for (int k = 0; k < 8; ++k)
                {
                    if ((c & 0x00000001) == 1)
                    {
                        c = 0xedb88320 ^ (c >> 1);
                    }
                    else
                    {
                        c = c >> 1;
                    }
                }
                crc_table_[n] = c;
            }

            // nobom_utf8
            nobom_utf8_ = new UTF8Encoding(false);
        }

        // 計算
        public static uint Compute(IList<byte> buffer)
        {
            // The register starts with all bits set and is inverted at the end, as standard CRC-32
            // requires; an empty buffer therefore gives 0.
            uint result = 0xffffffff;
            for (int n = 0; n < buffer.Count; ++n)
            {
                // Each step processes one byte: the low byte of the register mixed with the input
                // byte selects a table entry, which is then combined with the register shifted
                // right by eight.
                result = crc_table_[(result ^ buffer[n]) & 0xff] ^ (result >> 8);
            }
            return result ^ 0xffffffff;
        }

        // 計算 ( default = nobom_utf8 )
        public static uint Compute(string message)
        {
            return Compute(message, nobom_utf8_);
        }

        // 計算
        public static uint Compute(string message, Encoding encoding)
        {
            // The checksum depends on the encoding, so the same text hashed as UTF-8 and as UTF-16
            // gives different values. A null message or encoding throws.
            return Compute(encoding.GetBytes(message));
        }
    }
}
