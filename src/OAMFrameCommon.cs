/*
 * Base for the OAM frame wrappers. It sets the EtherType to 0x8902 and exposes the header that
 * follows the 14-byte Ethernet header of an untagged frame, so every offset here and in the
 * subclasses counts from the frame's first byte. Opcode-specific data starts at byte 18, and
 * isValidMAC checks the text form of MAC addresses.
 */
using System;
using Tamir.IPLib.Packets;
using Tamir.IPLib.Packets.Util;

namespace WinEtherOAM
{
    public class OAMFrameCommon : EthernetPacket
    {
        // OAM offset
        static protected readonly int MD_LEVEL_OFFSET = 14;
        static protected readonly int VERSION_OFFSET = 14;
        static protected readonly int OPCODE_OFFSET = 15;
        static protected readonly int FLAG_OFFSET = 16;
        static protected readonly int FIRST_TLV_OFFSET_OFFSET = 17;
        static protected readonly int VALUE_OF_OPCODE_OFFSET = 18;

        // MD Level
        public int MDLevel
        {
            get
            {
                return ((((ArrayHelper.extractInteger(_bytes, MD_LEVEL_OFFSET, 1)) >> 5) & 0x07));
            }
            set
            {
                // Keeps the version bits and masks the level to three bits. Level 5 with version 0
                // gives 0xA0, and level 9 wraps to 1.
                _bytes[MD_LEVEL_OFFSET] &= 0x1F;
                _bytes[MD_LEVEL_OFFSET] |= (byte)((value << 5) & 0xE0);
            }
        }

        // Version
        public int Version
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, VERSION_OFFSET, 1)) & 0x1F);
            }
            set
            {
                _bytes[VERSION_OFFSET] &= 0xE0;
                _bytes[VERSION_OFFSET] |= (byte)((value) & 0x1F);
            }
        }

        // OpCode	
        public int OpCode
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, OPCODE_OFFSET, 1)));
            }
            set
            {
                _bytes[OPCODE_OFFSET] = (byte)value;
            }
        }

        // Flags
        public int Flags
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, FLAG_OFFSET, 1)));
            }
            set
            {
                _bytes[FLAG_OFFSET] = (byte)value;
            }
        }

        // FirstTLVOffset
        public int FirstTLVOffset
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, FIRST_TLV_OFFSET_OFFSET, 1)));
            }
            set
            {
                _bytes[FIRST_TLV_OFFSET_OFFSET] = (byte)value;
            }
        }

        // Value of Specified OpCode
        public virtual byte[] OAMData
        {
            get
            {
                // Everything from frame byte 18 onward. Subclass getters index into it, so offset
                // n here is frame byte 18 + n.
                return (PacketEncoding.extractData(0, VALUE_OF_OPCODE_OFFSET, _bytes));
            }
        }
        /// <summary>
        /// Accepts exactly 17 characters: a hex digit wherever i % 3 is 0 or 1, and a '-' or ':'
        /// wherever it is 2. Separators may be mixed, so 00-1a:2B-3c-4D-5e passes. A null string
        /// throws NullReferenceException.
        /// </summary>
        public static bool isValidMAC(string addr)
        {
            // XX-XX-XX-XX-XX-XX

            if (addr.Length != 17)
            {
                return false;
            }

            for (int i = 0; i < 17; i++)
            {
                switch (i % 3)
                {
                    case 0:
                    case 1:
                        if (!Uri.IsHexDigit(addr[i]))
                        {
                            return false;
                        }
                        break;
                    case 2:
                        if (addr[i] != '-' && addr[i] != ':')
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }
        public OAMFrameCommon(int ILen, byte[] bytes) :
            base(ILen, bytes)
        {
            // Written after the base constructor and before any subclass constructor sets its
            // header fields.
            this.EthernetProtocol = 0x8902;
        }
    }
}
