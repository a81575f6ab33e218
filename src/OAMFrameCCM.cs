/*
 * Reads and writes the fields of a continuity check message held in an Ethernet frame's bytes, on
 * top of the shared OAM header accessors. Fixed fields lie between frame offsets 16 and 87, and
 * optional TLVs start at 88. The 48-byte MAID holds a variable layout. Each MDN or SMDN setter
 * decodes the current parts through extractMAID, rebuilds the whole block with setMAID and writes
 * it back, so the SMDN shifts to follow the name. Static helpers check a frame's MAID layout and
 * turn interval codes and name fields into display text.
 */
using System;
using System.Text;
using Tamir.IPLib.Packets;
using Tamir.IPLib.Packets.Util;

namespace WinEtherOAM
{
    public class OAMFrameCCM : OAMFrameCommon
    {
        // data offset
        static private readonly int INTERVAL_OFFSET = 16;
        static private readonly int SEQ_NUM_OFFSET = 18;
        static private readonly int MEPID_OFFSET = 22;
        static private readonly int MAID_OFFSET = 24;
        /// <summary>
        /// 88 is the OAM data start (18) plus the FirstTLVOffset of 70 set below. Frame bytes 72 to
        /// 87, after the MAID, are not written by any accessor here.
        /// </summary>
        static private readonly int CCM_TLV_OFFSET = 88;

        /// <summary>
        /// Also runs when received bytes are wrapped, so afterwards these three fields read the
        /// values set here rather than the sender's.
        /// </summary>
        public OAMFrameCCM(int ILen, byte[] bytes) :
            base(ILen, bytes)
        {
            Version = 0;
            OpCode = 1;
            FirstTLVOffset = 70;
        }

        /// <summary>
        /// Needs at least 89 bytes and walks the MAID as the getters do: format 1 puts the SMDN
        /// header at byte 1, and any other format first skips the format byte, the length byte and
        /// the name. Example: MDN length 10 gives pos 12; an SMDN length of 40 makes 12 + 2 + 40 =
        /// 54 &gt; 48, so the frame is rejected. This keeps every MDN and SMDN read inside the 48
        /// bytes.
        /// </summary>
        static public bool isValid(OAMFrameCCM frame)
        {
            if (frame._bytes.Length < CCM_TLV_OFFSET + 1)
            {
                return false;
            }

            // MDN and SMDN lengths must fit inside the 48 byte MAID field
            byte[] maid = frame.MAID_ALL;
            int pos;
            if (maid[0] == 1)
            {
                pos = 1;
            }
            else
            {
                pos = maid[1] + 2;
            }
            if (pos + 2 > maid.Length)
            {
                return false;
            }
            if (pos + 2 + maid[pos + 1] > maid.Length)
            {
                return false;
            }
            return true;
        }

        // RDI
        public int RDI
        {
            get
            {
                // RDI is the top bit (0x80) of the flags byte. The setter clears it, then sets it
                // for any non-zero value, and keeps the low seven bits.
                if ((ArrayHelper.extractInteger(_bytes, FLAG_OFFSET, 1) & 0x80) > 0)
                {
                    return 1;
                }
                return 0;
            }
            set
            {
                _bytes[FLAG_OFFSET] &= 0x7F;
                if (value != 0)
                {
                    _bytes[FLAG_OFFSET] |= 0x80;
                }
            }
        }

        // CCMInterval
        public int CCMInterval
        {
            get
            {
                // The interval code is the low three bits of the flags byte. The setter keeps RDI
                // and the other upper bits, and masks the value, so 9 is stored as 1.
                return ((ArrayHelper.extractInteger(_bytes, INTERVAL_OFFSET, 1)) & 0x07);
            }
            set
            {
                _bytes[INTERVAL_OFFSET] &= 0xF8;
                _bytes[INTERVAL_OFFSET] |= (byte)((value) & 0x07);
            }

        }

        // SequenceNumber
        public int SequenceNumber
        {
            get
            {
                // OAMData starts at frame byte 18, so its offset 0 is the byte the setter writes
                // at SEQ_NUM_OFFSET.
                return (ArrayHelper.extractInteger(OAMData, 0, 4));
            }
            set
            {
                ArrayHelper.insertInt32(_bytes, value, SEQ_NUM_OFFSET);
            }
        }

        // MEPID
        public short MEPID
        {
            get
            {
                // OAMData offset 4 is frame byte 22. Because of the short cast, identifiers above
                // 32767 read back negative.
                return ((short)ArrayHelper.extractInteger(OAMData, 4, 2));
            }
            set
            {
                ArrayHelper.insertInt16(_bytes, value, MEPID_OFFSET);
            }
        }

        // MAID
        public byte[] MAID_ALL
        {
            get
            {
                // OAMData offset 6 is frame byte 24, so this covers bytes 24 to 71. The setter
                // copies exactly 48 bytes, so a shorter array throws ArgumentException.
                return (PacketEncoding.extractData(0, 6, OAMData, 48));
            }
            set
            {
                System.Array.Copy(value, 0, _bytes, MAID_OFFSET, 48);
            }
        }

        /// <summary>
        /// Under MDN format 1 the name is reported empty, because that format carries no name
        /// bytes.
        /// </summary>
        private void extractMAID(out int mdn_f, out byte[] mdn, out int smdn_f, out byte[] smdn)
        {
            if (MDN_Format == 1)
            {
                mdn_f = 1;
                smdn_f = SMDN_Format;
                mdn = new byte[0];
                smdn = SMDN;
            }
            else
            {
                mdn_f = MDN_Format;
                smdn_f = SMDN_Format;
                mdn = MDN;
                smdn = SMDN;
            }
        }

        /// <summary>
        /// Builds a zeroed 48-byte block. Example: format 4 with a 5-byte name writes the format at
        /// 0, 5 at 1 and the name at 2 to 6, then the SMDN format at 7, its length at 8 and its
        /// bytes from 9. Parts that do not fit in 48 bytes make Array.Copy throw, and the byte
        /// casts truncate lengths above 255.
        /// </summary>
        private byte[] setMAID(int mdn_f, byte[] mdn, int smdn_f, byte[] smdn)
        {
            byte[] maid = new byte[48];
            int pos;

            // MDN
            if (mdn_f == 1)
            {
                maid[0] = 0x01;
                pos = 1;
            }
            else
            {
                maid[0] = (byte)mdn_f;
                maid[1] = (byte)mdn.Length;
                System.Array.Copy(mdn, 0, maid, 2, mdn.Length);
                pos = mdn.Length + 2;
            }

            // SMDN
            maid[pos] = (byte)smdn_f;
            maid[pos + 1] = (byte)smdn.Length;
            System.Array.Copy(smdn, 0, maid, pos + 2, smdn.Length);

            return maid;
        }

        // MDN_Format
        public int MDN_Format
        {
            get
            {
                return (PacketEncoding.extractData(0, 0, MAID_ALL, 1)[0]);
            }
            // Changing to format 1 drops any name bytes. Changing away from 1 starts with a name
            // of length 0, and the SMDN moves to match.
            set
            {
                byte[] maid;

                // extract current mdn format
                int mdf;
                byte[] mdn;
                int smdf;
                byte[] smdn;
                
                extractMAID(out mdf, out mdn, out smdf, out smdn);

                // update mdn format
                maid = setMAID(value, mdn, smdf, smdn);

                // update byte stream
                MAID_ALL = maid;
            }
        }

        // MDN_Len
        public int MDN_Len
        {
            get
            {
                if (MDN_Format == 1)
                {
                    return (0);
                }
                return (PacketEncoding.extractData(0, 1, MAID_ALL, 1)[0]);
            }
            set
            {
                // Writes only the length byte and moves nothing, so the SMDN getters then read at
                // the shifted position. Under format 1 there is no length byte.
                if (MDN_Format == 1)
                {
                    return;
                }
                _bytes[MAID_OFFSET + 1] = (byte)value;
            }
        }

        // MDN
        public byte[] MDN
        {
            get
            {
                if (MDN_Format == 1)
                {
                    return (new byte[0]);
                }
                return (PacketEncoding.extractData(0, 2, MAID_ALL, MDN_Len));
            }
            set
            {
                // The stored length comes from the new array. The SMDN decoded at the old position
                // is rewritten after the name, and under format 1 the value is discarded.
                byte[] maid;

                // extract current mdn format
                int mdf;
                byte[] mdn;
                int smdf;
                byte[] smdn;

                extractMAID(out mdf, out mdn, out smdf, out smdn);

                // update mdn format
                maid = setMAID(mdf, value, smdf, smdn);

                // update byte stream
                MAID_ALL = maid;
            }
        }

        // SMDN_Format
        public int SMDN_Format
        {
            get
            {
                if (MDN_Format == 1)
                {
                    return (PacketEncoding.extractData(0, 1, MAID_ALL, 1)[0]);
                }
                return (PacketEncoding.extractData(0, MDN_Len + 2, MAID_ALL, 1)[0]);
            }
            set
            {
                byte[] maid;

                // extract current mdn format
                int mdf;
                byte[] mdn;
                int smdf;
                byte[] smdn;

                extractMAID(out mdf, out mdn, out smdf, out smdn);
                // update mdn format
                maid = setMAID(mdf, mdn, value, smdn);

                // update byte stream
                MAID_ALL = maid;
            }
        }

        // SMDN_Len
        public int SMDN_Len
        {
            get
            {
                if (MDN_Format == 1)
                {
                    return (PacketEncoding.extractData(0, 2, MAID_ALL, 1)[0]);
                }
                return (PacketEncoding.extractData(0, MDN_Len + 3, MAID_ALL, 1)[0]);
            }
            set
            {
                // Only the length byte changes. The SMDN getter then reads that many bytes from
                // the unchanged start.
                if (MDN_Format == 1)
                {
                    _bytes[MAID_OFFSET + 2] = (byte)value;
                }
                else
                {
                    _bytes[MAID_OFFSET + MDN_Len + 3] = (byte)value;
                }
            }
        }

        // SMDN
        public byte[] SMDN
        {
            get
            {
                // The SMDN bytes sit two past their format byte. Under format 1, MDN_Len reads 0,
                // which would wrongly give 4, so the position is forced to 3.
                int pos = MDN_Len + 4;
                if (MDN_Format == 1)
                {
                    pos= 3;
                }

                return (PacketEncoding.extractData(0, pos, MAID_ALL, SMDN_Len));
            }
            set
            {
                // The length byte is derived from the new array, so a separate SMDN_Len write is
                // not needed to match.
                byte[] maid;
            
                // extract current mdn format
                int mdf;
                byte[] mdn;
                int smdf;
                byte[] smdn;

                extractMAID(out mdf, out mdn, out smdf, out smdn);


                // update mdn format
                maid = setMAID(mdf, mdn, smdf, value);

                // update byte stream
                MAID_ALL = maid;
            }
        }

        // CCMTLVOptional
        public virtual byte[] optionalTLV
        {
            get
            {
                // Covers everything from byte 88 to the frame end. The setter throws
                // ArgumentException if the array runs past the frame.
                return (PacketEncoding.extractData(CCM_TLV_OFFSET, 0, _bytes));
            }
            set
            {
                System.Array.Copy(value, 0, _bytes, CCM_TLV_OFFSET, value.Length);
            }
        }

        /* Convertion */
        static public string CCMConvertIntervalString(int value)
        {
            // Codes 0 and anything outside 1 to 7 give "invalid".
            switch (value)
            {
                case 1:
                    return ("3 1/3ms");
                case 2:
                    return ("10ms");
                case 3:
                    return ("100ms");
                case 4:
                    return ("1s");
                case 5:
                    return ("10s");
                case 6:
                    return ("1min");
                case 7:
                    return ("10min");
            }
            return ("invalid");
        }

        // MDN
        // 0 = no mdn (0 byte)
        // 1 = null value (0 byte)
        // 2 = dns name
        // 3 = mac address and unsigned int
        // 4 = character string
        static public string CCMConvertMDN(int type, byte[] value)
        {
            // Produces text in the same form as the configured name, so cc_agent can compare the
            // two case-insensitively. Types not listed give an empty string.
            StringBuilder MDN = new StringBuilder();

            switch (type)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                case 4:
                    MDN.Append(Encoding.ASCII.GetString(value));
                    break;
                case 3:
                    // Type 3 needs at least eight bytes. Example: MAC bytes 00 11 22 33 44 55 with
                    // 0x0007 in bytes 6 and 7 give 00-11-22-33-44-55+7.
                    MDN.Append(MACAddress.extract(0, value).Replace(':', '-'));
                    MDN.Append('+');
                    MDN.Append(ArrayHelper.extractInteger(value, 6, 2).ToString());
                    break;
            }
            return (MDN.ToString());
        }

        // SMDN
        // 0 = no smdn
        // 1 = 16bit unsigned integer
        // 2 = character string
        // 3 = 16bit unsigned integer
        // 4 = 7 byte value shown as hex
        // 32 = character string
        static public string CCMConvertSMDN(int type, byte[] value)
        {
            StringBuilder SMDN = new StringBuilder();
            switch(type)
            {
                case 0:
                    // no smdn
                    break;

                case 1:
                case 3:
                    // Types 1 and 3 read only the first two bytes, and types not listed give an
                    // empty string.
                    SMDN.Append(ArrayHelper.extractInteger(value, 0, 2).ToString());
                    break;

                case 2:
                    SMDN.Append(Encoding.ASCII.GetString(value));
                    break;

                case 4:
                    // Needs at least seven bytes, otherwise the index throws.
                    for (int i = 0; i < 7; i++)
                    {
                        SMDN.Append(HexHelper.toString(value[i]));
                    }
                    break;

                case 32:
                    // sent as 13 bytes padded with NUL
                    SMDN.Append(Encoding.ASCII.GetString(value).TrimEnd('\0'));
                    break;
            }
            
            return (SMDN.ToString());
        }
    }
}
