/*
 * Unit tests of the OAM frame classes and the TLV helpers, run on plain byte arrays without a
 * capture device. Fields are set through properties, then read back from a copy of the bytes or
 * compared with raw bytes at fixed offsets. The tests cover CCM building and validation, MAC text
 * checks, LBM and linktrace fields, and TLV encoding in both directions.
 */
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace WinEtherOAM.Tests
{
    public class FrameTests
    {
        [Fact]
        public void CCMIsBuiltAndReadBack()
        {
            // The End TLV (type 0) closes the list. BytesToTLVs drops it, so two TLVs come back
            // below.
            List<TLV> tlvs = new List<TLV> { new InterfaceStatusTLV(1), new PortStatusTLV(2), new TLV(0, 0) };
            // The 9 extra bytes are the three TLVs: 4 + 4 + 1, as TLVsGoToBytesAndBack shows.
            byte[] data = new byte[88 + 9];
            OAMFrameCCM oam = new OAMFrameCCM(data.Length, data);
            // The CCM group address ends in 0x30 plus the MD level, here 5. Only the source
            // address is read back.
            oam.DestinationHwAddress = "01:80:c2:00:00:35";
            oam.SourceHwAddress = "02:00:00:00:00:01";
            oam.MDLevel = 5;
            oam.RDI = 1;
            oam.CCMInterval = 4;
            // 70000 needs more than 16 bits, so this checks the full 4-byte sequence number. 8191
            // is the largest 13-bit MEPID.
            oam.SequenceNumber = 70000;
            oam.MEPID = 8191;
            // MDN format 3 and SMDN format 4, written as sendPDU writes them
            oam.MDN_Format = 3;
            oam.MDN_Len = 8;
            // Six MAC octets followed by the 2-octet integer 0x0102, which reads back as
            // "00-11-22-33-44-55+258".
            oam.MDN = new byte[] { 0, 0x11, 0x22, 0x33, 0x44, 0x55, 1, 2 };
            oam.SMDN_Format = 4;
            oam.SMDN = new byte[] { 0xAB, 1, 2, 3, 4, 5, 6 };
            oam.optionalTLV = TLV.TLVsToByte(tlvs);

            // Reading from a clone proves every field is held in the bytes, not in the object.
            // OpCode is never set, yet 1, the CCM opcode, is expected.
            OAMFrameCCM read = new OAMFrameCCM(data.Length, (byte[])oam.Bytes.Clone());
            Assert.True(OAMFrameCCM.isValid(read));
            Assert.Equal(0x8902, read.EthernetProtocol);
            Assert.Equal("02:00:00:00:00:01", read.SourceHwAddress);
            Assert.Equal(new[] { 5, 1, 1, 4, 70000, 8191 },
                new[] { read.MDLevel, read.OpCode, read.RDI, read.CCMInterval, read.SequenceNumber, (int)read.MEPID });
            Assert.Equal("00-11-22-33-44-55+258", OAMFrameCCM.CCMConvertMDN(read.MDN_Format, read.MDN));
            Assert.Equal("AB010203040506", OAMFrameCCM.CCMConvertSMDN(read.SMDN_Format, read.SMDN));
            Assert.Equal("1s", OAMFrameCCM.CCMConvertIntervalString(read.CCMInterval));
            Assert.Equal(2, TLV.BytesToTLVs(read.optionalTLV).Count);

            // MDN format 1 carries no name: the SMDN follows the format byte
            oam.MDN_Format = 1;
            oam.SMDN_Format = 32;
            oam.SMDN = Encoding.ASCII.GetBytes("ICC0001\0\0\0\0\0\0");
            // The MAID starts at 24, which is 14 Ethernet bytes plus 10 CFM header bytes. The
            // bytes there are MDN format 1, SMDN format 32 and SMDN length 13, so no MDN length
            // byte is written. The 13 bytes include the zero padding, which CCMConvertSMDN trims
            // to "ICC0001".
            Assert.Equal(new byte[] { 1, 32, 13 }, PacketBytes(oam, 24, 3));
            Assert.Equal("", OAMFrameCCM.CCMConvertMDN(oam.MDN_Format, oam.MDN));
            Assert.Equal("ICC0001", OAMFrameCCM.CCMConvertSMDN(oam.SMDN_Format, oam.SMDN));
        }

        [Fact]
        public void CCMOfShortFrameOrOverlongMAIDIsInvalid()
        {
            Assert.False(OAMFrameCCM.isValid(new OAMFrameCCM(88, new byte[88])));

            byte[] data = new byte[100];
            OAMFrameCCM oam = new OAMFrameCCM(data.Length, data);
            oam.MDN_Format = 4;
            // With a 40-byte MDN the MAID holds format and length at 24 and 25, the name, then the
            // SMDN format at 24 + 42 and its length at 24 + 43.
            oam.MDN = new byte[40];
            Assert.True(OAMFrameCCM.isValid(oam));
            // 2 + 45 puts the SMDN format at byte 47 of the MAID and its length at 48, past the
            // 48-byte end.
            data[24 + 1] = 45;  // MDN length leaves no room for the SMDN format and length
            Assert.False(OAMFrameCCM.isValid(oam));
            data[24 + 1] = 40;
            // 2 + 40 + 2 + 5 = 49 bytes, one more than the 48-byte MAID.
            data[24 + 43] = 5;  // SMDN length runs past the MAID
            Assert.False(OAMFrameCCM.isValid(oam));
        }

        [Fact]
        public void MACAddressFormsAreChecked()
        {
            // Either ":" or "-" is accepted, in any letter case, but only six two-digit hex pairs
            // with one kind of separator.
            Assert.True(OAMFrameCommon.isValidMAC("00-1a-2B-33-44-55"));
            Assert.True(OAMFrameCommon.isValidMAC("00:1a:2B:33:44:55"));
            Assert.False(OAMFrameCommon.isValidMAC("00-1a-2B-33-44"));
            Assert.False(OAMFrameCommon.isValidMAC("00-1g-2B-33-44-55"));
            Assert.False(OAMFrameCommon.isValidMAC("00-1a-2B.33-44-55"));
        }

        [Fact]
        public void LBMAndLinktraceFieldsKeepTheirTLVs()
        {
            // Encodes to {2, 0, 1, 1, 0}: a port status TLV of value 1, then End.
            byte[] tlv = TLV.TLVsToByte(new List<TLV> { new PortStatusTLV(1), new TLV(0, 0) });

            OAMFrameLBM lbm = new OAMFrameLBM(40, new byte[40]);
            // OpCode 3 is LBM. 123456 needs more than 16 bits, and FirstTLVOffset is expected to
            // be 4, the length of the transaction ID.
            lbm.OpCode = 3;
            lbm.LTID = 123456;
            lbm.optionalTLV = tlv;
            Assert.Equal(123456, lbm.LTID);
            Assert.Equal(4, lbm.FirstTLVOffset);
            Assert.Equal(1, new PortStatusTLV(TLV.BytesToTLVs(lbm.optionalTLV)[0].TLVValue).PortStatus);

            OAMFrameLTM ltm = new OAMFrameLTM(50, new byte[50]);
            ltm.OpCode = 5;
            ltm.TransID = 7;
            ltm.TTL = 64;
            ltm.Original_MAC = "02:00:00:00:00:01";
            // The target is written with "-" and expected back with ":".
            ltm.Target_MAC = "02-00-00-00-00-02";
            ltm.optionalTLV = tlv;
            Assert.Equal(new object[] { 7, 64, "02:00:00:00:00:01", "02:00:00:00:00:02" },
                new object[] { ltm.TransID, ltm.TTL, ltm.Original_MAC, ltm.Target_MAC });
            Assert.Equal(2, TLV.BytesToTLVs(ltm.optionalTLV)[0].TLVType);

            OAMFrameLTM ltr = new OAMFrameLTM(50, new byte[50]);
            // OAMFrameLTM also serves the reply: opcode 4 with LTRTransID, and relay action 1
            // reads as "RlyHit".
            ltr.OpCode = 4;
            ltr.LTRTransID = 7;
            ltr.TTL = 63;
            ltr.RelayAction = 1;
            ltr.optionalTLV = tlv;
            Assert.Equal(new object[] { 7, 63, 1, "RlyHit" },
                new object[] { ltr.LTRTransID, ltr.TTL, ltr.RelayAction, ltr.RelayActionString });
            Assert.Equal(2, TLV.BytesToTLVs(ltr.optionalTLV)[0].TLVType);
        }

        [Fact]
        public void TLVsGoToBytesAndBack()
        {
            byte[] data = TLV.TLVsToByte(new List<TLV> { new InterfaceStatusTLV(7), new PortStatusTLV(2), new TLV(0, 0) });
            // Each TLV is a type byte, a 2-byte big-endian length, then the value. The End TLV is
            // a lone type 0.
            Assert.Equal(new byte[] { 4, 0, 1, 7, 2, 0, 1, 2, 0 }, data);

            List<TLV> tlvs = TLV.BytesToTLVs(data);
            Assert.Equal(2, tlvs.Count);
            Assert.Equal(7, new InterfaceStatusTLV(tlvs[0].TLVValue).InterfaceStatus);
            Assert.Equal(2, new PortStatusTLV(tlvs[1].TLVValue).PortStatus);
            // 3 header bytes plus a 1-byte value.
            Assert.Equal(4, tlvs[1].TLVTotalLength);

            // reading stops at the End TLV, and at a TLV that runs past the data
            Assert.Single(TLV.BytesToTLVs(new byte[] { 2, 0, 1, 2, 0, 4, 0, 1, 1 }));
            Assert.Single(TLV.BytesToTLVs(new byte[] { 2, 0, 1, 2, 4, 0, 9, 1 }));
        }

        /// <summary>
        /// Copies count bytes of the frame, starting at offset, so raw field bytes can be compared.
        /// </summary>
        private static byte[] PacketBytes(OAMFrameCCM frame, int offset, int count)
        {
            byte[] bytes = new byte[count];
            System.Array.Copy(frame.Bytes, offset, bytes, 0, count);
            return bytes;
        }
    }
}
