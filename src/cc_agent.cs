/*
 * Runs continuity checking on one capture device. A timer fires four times per configured
 * interval: every tick ages the remote table, and every fourth tick sends a CCM. The capture
 * callback checks each received CCM and records it in the same table, flagged if its problems
 * cross the RDI threshold. Sent CCMs carry RDI whenever that table reports invalid entries.
 * Interval and promiscuous mode are used when Dev opens a device, while names, formats, level and
 * threshold are read at each send or receive. syncObject keeps sending apart from closing and
 * swapping the device.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tamir.IPLib;
using Tamir.IPLib.Packets;
using System.Threading;
using System.Windows.Forms;

namespace WinEtherOAM
{
    class cc_agent
    {
        // sync object for thread agent
        private static readonly object syncObject = new object();

        // CCM db
        CCMdb remote;
        NetworkDevice dev;
        System.Threading.Timer agentTimer;
        int ccmInterval;
        int ccmIntVal;
        int ccmLevel;
        int MEPid;
        /// <summary>
        /// A CCM goes out on ticks that are multiples of 4.
        /// </summary>
        int tick = 0;
        /// <summary>
        /// True only while a device is open and capturing; sending and receiving both do nothing
        /// without it.
        /// </summary>
        bool running;
        bool ccmEnable;
        int rdi_threthold;
        string mdn;
        string smdn;
        int mdnf;
        int smdnf;
        int seq_number;
        bool promiscuous;

        /// <summary>
        /// Bit 0x20 marks an MD level below ours. Bit 0x08 marks a name format or text that differs
        /// from the configured one. Bit 0x04 marks a port status other than 2 or an interface
        /// status other than 1. Other TLV types are ignored, and 0 means no problem found.
        /// </summary>
        int validateCCM(OAMFrameCCM pkt)
        {
            int state = 0;

            // validate MD LEVEL
            if (pkt.MDLevel < ccmLevel)
            {
                state |= 0x20; // MD level too low
            }

            // validate mdn
            if (pkt.MDN_Format != mdnf ||
                String.Compare(OAMFrameCCM.CCMConvertMDN(pkt.MDN_Format, pkt.MDN), mdn, true) != 0)
            {
                state |= 0x08;  // MEP MD mismatch
            }

            // validate smdn
            if (pkt.SMDN_Format != smdnf ||
                String.Compare(OAMFrameCCM.CCMConvertSMDN(pkt.SMDN_Format, pkt.SMDN), smdn, true) != 0)
            {
                state |= 0x08;  // MEP MA mismatch
            }

            // validate CCMTLV options

            List<TLV> ccmTLV = TLV.BytesToTLVs(pkt.optionalTLV);
            foreach (TLV tlv in ccmTLV)
            {
                switch (tlv.TLVType)
                {
                    case 2:
                        PortStatusTLV pstatTLV = new PortStatusTLV(tlv.TLVValue);
                        if (pstatTLV.PortStatus != 2)
                        {
                            state |= 0x04; // remote port is blocked
                        }
                        break;

                    case 4:
                        InterfaceStatusTLV istatTLV = new InterfaceStatusTLV(tlv.TLVValue);
                        if (istatTLV.InterfaceStatus != 1)
                        {
                            state |= 0x04; // remote interface is down
                        }
                        break;
                }
            }

            return (state);
        }

        private void sendPDU()
        {
            OAMFrameCCM oam;

            // build CCM destination mac address
            string mac = "01:80:c2:00:00:3";
            // The level is appended as a digit, so level 5 gives 01:80:c2:00:00:35.
            mac += ccmLevel.ToString();

            // creat CCMTLV
            List<TLV> ccmTLV = new List<TLV>();
            TLV tlv;
            int cclen = 0;

            // Sends the status values validateCCM treats as healthy, then a type 0, zero-length
            // TLV that closes the list.
            tlv = new InterfaceStatusTLV(1);
            ccmTLV.Add(tlv);

            tlv = new PortStatusTLV(2);
            ccmTLV.Add(tlv);

            tlv = new TLV(0, 0);
            ccmTLV.Add(tlv);

            foreach (TLV data in ccmTLV)
            {
                cclen += data.TLVTotalLength;
            }
            // 88 is the CCM's first TLV byte, so the frame is exactly the fixed fields plus these
            // TLVs.
            byte[] frameBytes = new byte[88 + cclen];


            oam = new OAMFrameCCM(frameBytes.Length, frameBytes);
            oam.DestinationHwAddress = mac;
            oam.SourceHwAddress = dev.MacAddress;
            oam.MDLevel = ccmLevel;
            
            // set rdi flag

            // if local mep discovered invalid mep id or mep md mismatch
            // then set rdi flag as true
            if (remote.InvalidEntry > 0)
            {
                oam.RDI = 1;
            }
            else
            {
                oam.RDI = 0;
            }

            oam.CCMInterval = ccmIntVal;
            // The first CCM carries 0. Past int.MaxValue the counter wraps negative under
            // unchecked arithmetic.
            oam.SequenceNumber = seq_number++;
            oam.MEPID = (short)MEPid;

            // MDN From and To
            oam.MDN_Format = mdnf;

            switch (mdnf)
            {
                case 1:
                case 2:
                case 4:
                    // Under format 1 both writes are ignored, because that format has no name
                    // bytes.
                    oam.MDN_Len = mdn.Length;
                    oam.MDN = Encoding.ASCII.GetBytes(mdn);
                    break;

                case 3:
                    // 6byte address + 2byte integer
                    byte[] data = new byte[8];
                    // The text is a 17-character MAC, one separator, then a decimal number;
                    // 00-11-22-33-44-55+7 gives bytes 0 and 7. Non-numeric text or a number above
                    // 65535 makes ushort.Parse throw.
                    MACAddress.insert(mdn.Substring(0, 17), data, 0);
                    ushort int16 = ushort.Parse(mdn.Substring(18));
                    data[6] = (byte)((int16 >> 8) & 0xFF);
                    data[7] = (byte)((int16) & 0xFF);
                    oam.MDN_Len = 8;
                    oam.MDN = data;
                    break;
            }
            
            oam.SMDN_Format = smdnf;

            switch (smdnf)
            {
                // no smdn
                case 0:
                    oam.SMDN_Len = 0;
                    break;

                // ascii string
                case 2:
                    oam.SMDN_Len = smdn.Length;
                    oam.SMDN = Encoding.ASCII.GetBytes(smdn);
                    break;

                // unsigned int16
                case 1:
                case 3:
                    byte[] int16bytes = new byte[2];
                    oam.SMDN_Len = 2;
                    // High byte first: 300 gives 0x01 and 0x2C.
                    int16bytes[0] = (byte)(ushort.Parse(smdn) >> 8);
                    int16bytes[1] = (byte)(ushort.Parse(smdn) & 0xFF);
                    oam.SMDN = int16bytes;
                    break;
                
                // 7 byte value given as hex string
                case 4:
                    byte[] hexBytes = new byte[7];
                    for (int i = 0; i < 7; i++)
                    {
                        // Reads 14 hex digits, two per byte; shorter text makes Substring throw.
                        hexBytes[i] = Convert.ToByte(smdn.Substring(i * 2, 2), 16);
                    }
                    oam.SMDN = hexBytes;
                    break;

                // text string
                case 32:
                    // Padded with NULs to 13 bytes, matching the trim in CCMConvertSMDN. Text
                    // longer than 13 characters throws IndexOutOfRangeException.
                    byte[] textBytes = new byte[13];

                    for (int i = 0; i < smdn.Length; i++)
                    {
                        textBytes[i] = (byte)smdn[i];
                    }
                    oam.SMDN = textBytes;
                    break;
            }


            oam.optionalTLV = TLV.TLVsToByte(ccmTLV);

            // send CCM
            dev.PcapSendPacket(oam.Bytes, oam.Bytes.Length);
        }

        /// <summary>
        /// The filter set in Dev already limits this to opcode 1 OAM frames from other sources.
        /// isValid drops short frames and overrunning MAIDs before any name is decoded.
        /// </summary>
        void OnRecvCCM(object sender, Packet packet)
        {
            if (!running || ccmEnable == false)
            {
                return;
            }

            // validate received packet
            OAMFrameCCM oam = new OAMFrameCCM(packet.PcapHeader.PacketLength, packet.Bytes);
            if (!OAMFrameCCM.isValid(oam))
            {
                return;
            }
            
            int state = validateCCM(oam);

            // Check if CCM has problem
            // RDIthreth = 1 : RDIthresh_bit     = 0x1F
            // RDIthreth = 2 : RDIthresh_bit     = 0x1E
            // RDIthreth = 3 : RDIthresh_bit     = 0x1C
            // RDIthreth = 4 : RDIthresh_bit     = 0x18
            // RDIthreth = 5 : RDIthresh_bit     = 0x10
            // RDIthreth = 6 : RDIthresh_bit     = 0x00
            // RDIthresh_bit = 31(0x1F)^((1<<(TH-1))-1);

            int RDIthresh_bit = 31 ^ ((1 << (rdi_threthold - 1)) - 1);
            // Frames above the local MD level are not recorded.
            if (ccmLevel >= oam.MDLevel)
            {
                remote.updateEntry(
                    oam, 
                    ((state & RDIthresh_bit) != 0));
            }
        }

        private void ageUpdate()
        {
            // Passes true for thresholds up to 5, which is exactly when the mask computed in
            // OnRecvCCM is non-zero.
            remote.updateEntry(rdi_threthold <= 5);
        }

        /// <summary>
        /// Runs on a thread-pool thread. Example: a 1000 ms interval fires every 250 ms, ages the
        /// table each time and sends on ticks 0, 4, 8, one CCM per second.
        /// </summary>
        void agentMain(object o)
        {
            // ageout treatment
            ageUpdate();

            lock (syncObject)
            {
                if (tick % 4 == 0 && running && ccmEnable)
                {
                    // send CCM -> 1 interval
                    sendPDU();
                }
            }
                
            tick++;
        }

        // Class constructor
        public cc_agent()
        {
            tick = 0;
            seq_number = 0;
            remote = new CCMdb();
            running = false;
            TimerCallback tcb = new TimerCallback(agentMain);
            // A due time and period of -1 create the timer stopped until CCMInterval or Dev starts
            // it.
            agentTimer = new System.Threading.Timer(tcb, null, -1, -1);
        }

        public void cc_agent_stop()
        {
            // Releases only the timer; the capture device stays open, and later calls that reach
            // agentTimer.Change throw ObjectDisposedException.
            agentTimer.Dispose();
        }

        // set cc interval msec (0.25 sec interval timer)
        public int CCMInterval
        {
            set
            {

                // A quarter interval in milliseconds per tick gives one send per interval, and 0
                // stops the timer. The value is also kept for Dev to restart with.
                if (value != 0)
                {
                    agentTimer.Change(value / 4, value / 4);
                }
                else
                {
                    agentTimer.Change(-1, -1);
                }

                ccmInterval = value;
            }
        }

        // set cc interval value
        public int CCMIntVal
        {
            set
            {
                ccmIntVal = value;
            }
        }

        // set ccmLevel
        public int CCMLevel
        {
            set
            {
                ccmLevel = value;
            }
        }

        public int MEPID
        {
            set
            {
                MEPid = value;
            }
        }

        // NetworkDevice class specified by the MainForm
        public NetworkDevice Dev
        {
            set
            {
                string filter = ""; // for packet filtering
                
                // if there are no changes in interface, return
                if (dev != null && value != null && dev.Index == value.Index)
                {
                    return;
                }

                // setup for brand new interface
                // critical region start
                lock (syncObject)
                {
                    // Stopped under the lock so no tick sends on the device while it closes, and
                    // the table is emptied with it.
                    if (running)
                    {
                        running = false;
                        agentTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        dev.PcapClose();
                        remote.clearEntry();
                    }
                }
                // critical region end

                // setup callback handler and start capture for new interface
                dev = value;
                if (dev != null && dev.PcapName != "")
                {
                    try
                    {
                        dev.PcapOpen(promiscuous,100);
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        // dev already points at the new device and running stays false.
                        throw;
                    }

                    // don't receive my own sent packets
                    filter = String.Format("not ether src {0} and ", dev.MacAddress);
                    // Byte 15 is the OAM opcode, so only CCMs reach OnRecvCCM.
                    dev.PcapSetFilter(filter + "ether proto 0x8902 and ether[15]==1");
                    dev.PcapOnPacketArrival += new Tamir.IPLib.SharpPcap.PacketArrivalEvent(this.OnRecvCCM);

                    // start up cc agent and send CCM
                    if (ccmInterval != 0)
                    {
                        // running is set only after capture starts, so ticks before then send
                        // nothing.
                        agentTimer.Change(ccmInterval / 4, ccmInterval / 4);
                    }

                    dev.PcapStartCapture();

                    // running ok
                    running = true;
                }
            }
        }

        // set mdn
        public string MDN
        {
            set
            {
                mdn = value;
            }
        }

        // set mdn format
        public int MDNF
        {
            set
            {
                mdnf = value;
            }
        }

        // set smdn
        public string SMDN
        {
            set
            {
                smdn = value;
            }
        }

        // set smdn format
        public int SMDNF
        {
            set
            {
                smdnf = value;
            }
        }

        // called from application
        public void showCCMDB()
        {
            // Shows the table window, restoring it from minimized and bringing it to the front.
            remote.Visible = true;
            if (remote.WindowState == FormWindowState.Minimized)
            {
                remote.WindowState = FormWindowState.Normal;
            }           
            remote.Activate();
        }

        public int RDI_Threthold
        {
            set
            {
                rdi_threthold = value;
            }
        }

        public bool CCMEnable
        {
            set
            {
                ccmEnable = value;
            }
        }

        public bool PromiscuousMode
        {
            set
            {
                promiscuous = value;
            }
        }
    }
}
