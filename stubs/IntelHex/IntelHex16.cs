// Stand-in for the outside Intel HEX library's IntelHex.IntelHex16 (not served): a real Intel HEX reader.
// It reads data (00), end-of-file (01), extended segment address (02) and extended linear address (04) records,
// checks each record's checksum, and lays the data that falls within [minAddress, maxAddress] into ByteArray,
// an image starting at minAddress whose gaps are 0xFF, padded with 0xFF to a whole number of blocks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace IntelHex
{
    public class IntelHex16
    {
        /// <summary>The image read by the last successful ParseIntelHexStream.</summary>
        public byte[] ByteArray { get; private set; } = Array.Empty<byte>();

        /// <summary>
        /// Reads the Intel HEX file at path. Returns false when the file can't be read, a record is malformed or
        /// fails its checksum, an unknown record type appears, or no data falls within the address range.
        /// </summary>
        public bool ParseIntelHexStream(ref string path, int blockSize, uint minAddress, uint maxAddress)
        {
            ByteArray = Array.Empty<byte>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception)
            {
                return false;
            }

            var data = new SortedDictionary<uint, byte>();
            uint baseAddress = 0;
            bool endOfFile = false;
            foreach (string rawLine in lines)
            {
                string line = rawLine.Trim();
                if (endOfFile)
                    break;
                if (line.Length == 0)
                    continue;
                if (line[0] != ':' || line.Length < 11 || (line.Length - 1) % 2 != 0)
                    return false;

                byte[] record = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < record.Length; i++)
                {
                    if (!byte.TryParse(line.AsSpan(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out record[i]))
                        return false;
                }

                int count = record[0];
                if (record.Length != count + 5)
                    return false;
                byte sum = 0;
                foreach (byte b in record)
                    sum += b;
                if (sum != 0)
                    return false;

                uint offset = (uint)((record[1] << 8) | record[2]);
                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < count; i++)
                        {
                            uint address = baseAddress + offset + (uint)i;
                            if (address >= minAddress && address <= maxAddress)
                                data[address] = record[4 + i];
                        }
                        break;
                    case 0x01:
                        endOfFile = true;
                        break;
                    case 0x02:
                        if (count != 2) return false;
                        baseAddress = (uint)((record[4] << 8) | record[5]) << 4;
                        break;
                    case 0x04:
                        if (count != 2) return false;
                        baseAddress = (uint)((record[4] << 8) | record[5]) << 16;
                        break;
                    default:
                        return false;
                }
            }

            if (data.Count == 0)
                return false;

            long length = (long)data.Keys.Last() - minAddress + 1;
            if (blockSize > 0 && length % blockSize != 0)
                length += blockSize - length % blockSize;
            byte[] image = new byte[length];
            Array.Fill(image, (byte)0xFF);
            foreach (var pair in data)
                image[pair.Key - minAddress] = pair.Value;
            ByteArray = image;
            return true;
        }
    }
}
