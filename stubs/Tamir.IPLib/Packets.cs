// Stand-in for the packet classes of Tamir.IPLib (SharpPcap 1.x), which no registry serves.
// Only the members that WinEtherOAM calls; written from those callers.
using System;
using System.Text;

namespace Tamir.IPLib.Packets
{
    public class PcapHeader
    {
        public int PacketLength;
    }

    public class Packet
    {
        protected byte[] _bytes;
        private PcapHeader header = new PcapHeader();

        public byte[] Bytes
        {
            get { return _bytes; }
        }

        public PcapHeader PcapHeader
        {
            get { return header; }
        }
    }

    public class EthernetPacket : Packet
    {
        public EthernetPacket(int lLen, byte[] bytes)
        {
            _bytes = bytes;
            PcapHeader.PacketLength = lLen;
        }

        public string DestinationHwAddress
        {
            get { return MACAddress.extract(0, _bytes); }
            set { MACAddress.insert(value, _bytes, 0); }
        }

        public string SourceHwAddress
        {
            get { return MACAddress.extract(6, _bytes); }
            set { MACAddress.insert(value, _bytes, 6); }
        }

        public ushort EthernetProtocol
        {
            get { return (ushort)Util.ArrayHelper.extractInteger(_bytes, 12, 2); }
            set { Util.ArrayHelper.insertInt16(_bytes, value, 12); }
        }
    }

    public class MACAddress
    {
        // xx:xx:xx:xx:xx:xx from the 6 bytes at offset
        public static string extract(int offset, byte[] bytes)
        {
            StringBuilder mac = new StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                mac.Append(i == 0 ? "" : ":").Append(bytes[offset + i].ToString("x2"));
            }
            return mac.ToString();
        }

        // xx:xx:xx:xx:xx:xx or xx-xx-xx-xx-xx-xx into the 6 bytes at offset
        public static void insert(string mac, byte[] bytes, int offset)
        {
            string[] parts = mac.Split(':', '-');
            for (int i = 0; i < 6; i++)
            {
                bytes[offset + i] = Convert.ToByte(parts[i], 16);
            }
        }
    }

    public class PacketEncoding
    {
        // the bytes behind offset + headerLen, to the end
        public static byte[] extractData(int offset, int headerLen, byte[] bytes)
        {
            return extractData(offset, headerLen, bytes, bytes.Length);
        }

        // at most size bytes behind offset + headerLen
        public static byte[] extractData(int offset, int headerLen, byte[] bytes, int size)
        {
            int start = offset + headerLen;
            byte[] data = new byte[Math.Max(0, Math.Min(size, bytes.Length - start))];
            Array.Copy(bytes, Math.Min(start, bytes.Length), data, 0, data.Length);
            return data;
        }
    }
}

namespace Tamir.IPLib.Packets.Util
{
    // big-endian integers in byte arrays
    public class ArrayHelper
    {
        public static int extractInteger(byte[] bytes, int pos, int len)
        {
            int value = 0;
            for (int i = 0; i < len; i++)
            {
                value = (value << 8) | bytes[pos + i];
            }
            return value;
        }

        public static void insertInt32(byte[] bytes, int value, int pos)
        {
            for (int i = 0; i < 4; i++)
            {
                bytes[pos + i] = (byte)(value >> (24 - i * 8));
            }
        }

        public static void insertInt16(byte[] bytes, int value, int pos)
        {
            bytes[pos] = (byte)(value >> 8);
            bytes[pos + 1] = (byte)value;
        }
    }

    public class HexHelper
    {
        public static string toString(byte value)
        {
            return value.ToString("X2");
        }
    }
}
