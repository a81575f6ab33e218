/*
 * Builds and parses the TLVs of an 802.1ag frame. BytesToTLVs splits a byte array into plain TLV
 * objects, and TLVsToByte writes a list back in the same layout. The Port Status and Interface
 * Status subclasses fix the type and hold a one-byte value, and callers can build them from a
 * parsed TLV's value.
 */
using System;
using System.Collections.Generic;

namespace WinEtherOAM
{
    // 802.1ag TLV: type (1 byte), length (2 bytes), value
    // End TLV (type 0) is its type byte alone
    public class TLV
    {
        private int type;
        /// <summary>
        /// TLVValue returns this array itself, so subclass constructors and callers fill the value
        /// in place.
        /// </summary>
        private byte[] value;

        public TLV(int type, int length)
        {
            this.type = type;
            this.value = new byte[length];
        }

        public int TLVType
        {
            get
            {
                return (type);
            }
        }

        public byte[] TLVValue
        {
            get
            {
                return (value);
            }
        }

        public int TLVTotalLength
        {
            get
            {
                // An End TLV has no length field, so it counts as 1 byte. Every other TLV counts
                // its type and length bytes plus its value, so a 1-byte value gives 4.
                if (type == 0)
                {
                    return (1);
                }
                return (value.Length + 3);
            }
        }

        // read TLVs until End TLV or end of data
        public static List<TLV> BytesToTLVs(byte[] data)
        {
            List<TLV> tlvs = new List<TLV>();
            int pos = 0;

            // Each pass needs a full 3-byte header, and the loop stops at an End TLV without
            // adding it to the list.
            while (pos + 3 <= data.Length && data[pos] != 0)
            {
                // The length is big-endian: bytes 0x01 0x02 give 258.
                int length = (data[pos + 1] << 8) | data[pos + 2];
                // A TLV whose value runs past the data ends parsing; it is dropped and the TLVs
                // before it are kept.
                if (pos + 3 + length > data.Length)
                {
                    break;
                }

                TLV tlv = new TLV(data[pos], length);
                Array.Copy(data, pos + 3, tlv.value, 0, length);
                tlvs.Add(tlv);
                // For data {2, 0, 1, 1, 0} the loop reads type 2 with value {1}, moves pos to 4,
                // and stops at the End TLV there.
                pos += tlv.TLVTotalLength;
            }
            return (tlvs);
        }

        public static byte[] TLVsToByte(List<TLV> tlvs)
        {
            List<byte> data = new List<byte>();

            foreach (TLV tlv in tlvs)
            {
                // No End TLV is added here. A list that needs one must end with new TLV(0, 0),
                // which is written as its type byte alone.
                data.Add((byte)tlv.type);
                if (tlv.type != 0)
                {
                    data.Add((byte)(tlv.value.Length >> 8));
                    data.Add((byte)tlv.value.Length);
                    data.AddRange(tlv.value);
                }
            }
            return (data.ToArray());
        }
    }

    // Port Status TLV: 1 = blocked, 2 = up
    public class PortStatusTLV : TLV
    {
        public PortStatusTLV(int status) :
            base(2, 1)
        {
            // Type 2 with a one-byte value holding the status.
            TLVValue[0] = (byte)status;
        }

        /// <summary>
        /// Only the first byte of the value is used; any extra bytes are ignored.
        /// </summary>
        public PortStatusTLV(byte[] value) :
            this(value[0])
        {
        }

        public int PortStatus
        {
            get
            {
                return (TLVValue[0]);
            }
        }
    }

    // Interface Status TLV: 1 = up, 2 = down, 3 = testing, 4 = unknown,
    // 5 = dormant, 6 = notPresent, 7 = lowerLayerDown
    public class InterfaceStatusTLV : TLV
    {
        public InterfaceStatusTLV(int status) :
            base(4, 1)
        {
            // Type 4 with a one-byte value holding the status.
            TLVValue[0] = (byte)status;
        }

        public InterfaceStatusTLV(byte[] value) :
            this(value[0])
        {
        }

        public int InterfaceStatus
        {
            get
            {
                return (TLVValue[0]);
            }
        }
    }
}
