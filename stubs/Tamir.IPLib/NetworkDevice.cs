// Stand-in for the capture classes of Tamir.IPLib (SharpPcap 1.x), which no registry serves.
// Only the members that WinEtherOAM calls; capture and sending are handed on to SharpPcap 6 (libpcap).
using System.Collections.Generic;
using System.Linq;
using Tamir.IPLib.Packets;

namespace Tamir.IPLib
{
    public class SharpPcap
    {
        public delegate void PacketArrivalEvent(object sender, Packet packet);

        // the capture devices of this machine
        public static List<NetworkDevice> GetAllDevices()
        {
            List<NetworkDevice> devices = new List<NetworkDevice>();
            foreach (global::SharpPcap.LibPcap.LibPcapLiveDevice device in global::SharpPcap.LibPcap.LibPcapLiveDeviceList.New())
            {
                devices.Add(new NetworkDevice(devices.Count, device));
            }
            return devices;
        }
    }

    public class NetworkDevice
    {
        private global::SharpPcap.LibPcap.LibPcapLiveDevice device;

        public event SharpPcap.PacketArrivalEvent PcapOnPacketArrival;

        public NetworkDevice(int index, global::SharpPcap.LibPcap.LibPcapLiveDevice device)
        {
            Index = index;
            this.device = device;
            device.OnPacketArrival += delegate(object sender, global::SharpPcap.PacketCapture e)
            {
                byte[] data = e.GetPacket().Data;
                SharpPcap.PacketArrivalEvent arrival = PcapOnPacketArrival;
                if (arrival != null)
                {
                    arrival(this, new EthernetPacket(data.Length, data));
                }
            };
        }

        public int Index { get; private set; }

        public string PcapName
        {
            get { return device.Name; }
        }

        // xx:xx:xx:xx:xx:xx
        public string MacAddress
        {
            get
            {
                byte[] mac = device.MacAddress == null ? new byte[6] : device.MacAddress.GetAddressBytes();
                return string.Join(":", mac.Select(b => b.ToString("x2")));
            }
        }

        public void PcapOpen(bool promiscuous, int readTimeout)
        {
            global::SharpPcap.DeviceConfiguration config = new global::SharpPcap.DeviceConfiguration();
            config.Mode = promiscuous ? global::SharpPcap.DeviceModes.Promiscuous : global::SharpPcap.DeviceModes.None;
            config.ReadTimeout = readTimeout;
            device.Open(config);
        }

        public void PcapSetFilter(string filter)
        {
            device.Filter = filter;
        }

        public void PcapStartCapture()
        {
            device.StartCapture();
        }

        public void PcapSendPacket(byte[] data, int size)
        {
            device.SendPacket(new System.ReadOnlySpan<byte>(data, 0, size));
        }

        public void PcapClose()
        {
            device.Close();
        }
    }
}
