/*
 * Wraps a loopback message frame: a four-byte transaction ID at frame bytes 18 to 21 and TLVs from
 * byte 22, which a FirstTLVOffset of 4 (counted from byte 18) points to. The constructor sets
 * version and TLV offset but leaves the opcode byte as it is.
 */
using System;
using Tamir.IPLib.Packets;
using Tamir.IPLib.Packets.Util;

namespace WinEtherOAM
{
    public class OAMFrameLBM : OAMFrameCommon
    {
        // data offset
        static private readonly int LTID_OFFSET = 18; // LoopBack Transaction ID
        static private readonly int LBM_TLV_OFFSET = 22;

        public OAMFrameLBM(int ILen, byte[] bytes) :
            base(ILen, bytes)
        {
            Version = 0;
            FirstTLVOffset = 4;
        }

        // LTID
        public int LTID
        {
            get
            {
                return ((ArrayHelper.extractInteger(_bytes, LTID_OFFSET, 4)));
            }
            set
            {
                ArrayHelper.insertInt32(_bytes, value, LTID_OFFSET);
            }
        }

        // LBMTLVOptional
        public virtual byte[] optionalTLV
        {
            get
            {
                return (PacketEncoding.extractData(LBM_TLV_OFFSET, 0, _bytes));
            }
            set
            {
                System.Array.Copy(value, 0, _bytes, LBM_TLV_OFFSET, value.Length);
            }
        }
    }
}
