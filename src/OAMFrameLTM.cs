/*
 * Wraps both linktrace messages and replies with one set of offsets. The transaction ID (bytes 18
 * to 21) and TTL (byte 22) are shared. Byte 23 starts the original MAC in a message but holds the
 * relay action in a reply. Only optionalTLV checks the opcode, so the opcode must be set before
 * TLVs are read or written.
 */
using System;
using Tamir.IPLib.Packets;
using Tamir.IPLib.Packets.Util;

namespace WinEtherOAM
{
    public class OAMFrameLTM : OAMFrameCommon
    {
        // data offset
        static private readonly int LTM_TRANS_ID_OFFSET = 18; // LTM Transaction Identifier field

        static private readonly int LTM_TTL_OFFSET = 22; // LTM TTL field

        /// <summary>
        /// Same byte as LTM_ORIGINAL_MAC_OFFSET: a reply holds one relay action byte where a
        /// message holds the MAC.
        /// </summary>
        static private readonly int LTM_RELAY_OFFSET = 23;

        static private readonly int LTM_ORIGINAL_MAC_OFFSET = 23; // Original MAC address field

        static private readonly int LTM_TARGET_MAC_OFFSET = 29; // Target MAC address field

        /// <summary>
        /// 23 + 6 bytes of original MAC + 6 bytes of target MAC = 35, which is 18 plus the
        /// FirstTLVOffset of 17 set below.
        /// </summary>
        static private readonly int LTM_TLV_OFFSET = 35; // LTM TLV field (for LTM)

        /// <summary>
        /// In a reply the TLVs follow the relay action byte: 23 + 1 = 24.
        /// </summary>
        static private readonly int LTR_TLV_OFFSET = 24; // LTM TLV field (for LTR)

        public OAMFrameLTM(int ILen, byte[] bytes) :
            base(ILen, bytes)
        {
            Version = 0;
            // 17 matches the message layout; the constructor writes it for replies as well.
            FirstTLVOffset = 17;
        }


        // LTMTransID
        public int TransID
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, LTM_TRANS_ID_OFFSET, 4)));
            }
            set
            {
                ArrayHelper.insertInt32(_bytes, value, LTM_TRANS_ID_OFFSET);
            }
        }


        // LTMTTL
        public int TTL
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, LTM_TTL_OFFSET, 1)));
            }
            set
            {
                _bytes[LTM_TTL_OFFSET] = (byte)value;
            }
        }

        // OriginalMAC
        public string Original_MAC
        {
            get
            {
                return (MACAddress.extract((LTM_ORIGINAL_MAC_OFFSET), _bytes));
            }
            set
            {
                MACAddress.insert(value, _bytes, LTM_ORIGINAL_MAC_OFFSET);
            }
        }

        // TargetMAC
        public string Target_MAC
        {
            get
            {
                return (MACAddress.extract((LTM_TARGET_MAC_OFFSET), _bytes));
            }
            set
            {
                MACAddress.insert(value, _bytes, LTM_TARGET_MAC_OFFSET);
            }
        }


        // LTMTLVOptional
        public virtual byte[] optionalTLV
        {
            get
            {
                // LTM
                if (OpCode == 5)
                {
                    return (PacketEncoding.extractData(LTM_TLV_OFFSET, 0, _bytes));
                }

                // LTR
                return (PacketEncoding.extractData(LTR_TLV_OFFSET, 0, _bytes));
            }
            set
            {
                // LTM
                if (OpCode == 5)
                {
                    System.Array.Copy(value, 0, _bytes, LTM_TLV_OFFSET, value.Length);
                }
                else
                {
                    // LTR
                    System.Array.Copy(value, 0, _bytes, LTR_TLV_OFFSET, value.Length);
                }
            }
        }

        // LTRTransID
        public int LTRTransID
        {
            get
            {
                // Same four bytes as TransID.
                return ((ArrayHelper.extractInteger(_bytes, LTM_TRANS_ID_OFFSET, 4)));
            }
            set
            {
                ArrayHelper.insertInt32(_bytes, value, LTM_TRANS_ID_OFFSET);
            }
        }

        // LTRRelayAction
        public int RelayAction
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, LTM_RELAY_OFFSET, 1)));
            }
            set
            {
                _bytes[LTM_RELAY_OFFSET] = (byte)value;
            }
        }

        public string RelayActionString
        {
            get
            {
                // Codes 1 to 3 have names; any other value, including 0, gives an empty string.
                switch (ArrayHelper.extractInteger(_bytes, LTM_RELAY_OFFSET, 1))
                {
                    case 1:
                        return ("RlyHit");
                    case 2:
                        return ("RlyFDB");
                    case 3:
                        return ("RlyMPDB");
                    default:
                        return ("");
                }
            }
        }
    }
}
