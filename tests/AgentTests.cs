/*
 * Integration tests that run two CCM agents, or an agent and MainForm, on the two ends of a veth
 * pair made with the ip tool. xUnit builds a new instance for each test, so each test gets its own
 * pair, which is deleted on Dispose. Each test reads an agent's CCM DB window through
 * FormTests.Rows and Cell, which poll for up to five seconds. The tests expect each MEP to list
 * the other with its MAC and OK, a service name mismatch to give Error on one side and RDI 1 on
 * the other, and a stopped peer to become Lost.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Tamir.IPLib;
using Xunit;

namespace WinEtherOAM.Tests
{
    // two MEPs on the two ends of a veth pair (needs root)
    public class AgentTests : IDisposable
    {
        /// <summary>
        /// Both ends are brought up because a veth end that is down passes no frames to its peer.
        /// </summary>
        public AgentTests()
        {
            Ip("link add oamtest0 type veth peer name oamtest1");
            Ip("link set oamtest0 up");
            Ip("link set oamtest1 up");
        }

        public void Dispose()
        {
            // Deleting one end of a veth pair also removes its peer, so oamtest1 needs no separate
            // command.
            Ip("link del oamtest0");
        }

        /// <summary>
        /// Blocks until ip exits, so the link change is done before the next step runs.
        /// </summary>
        private static void Ip(string args)
        {
            using (Process ip = Process.Start("ip", args))
            {
                ip.WaitForExit();
            }
        }

        /// <summary>
        /// Single throws when no capture device, or more than one, has that pcap name, so a missing
        /// veth end fails the test here.
        /// </summary>
        internal static NetworkDevice Device(string name)
        {
            return Tamir.IPLib.SharpPcap.GetAllDevices().Single(d => d.PcapName == name);
        }

        // an agent set up the way MainForm sets it up, at a 100ms interval
        private static cc_agent Agent(string intf, int mepid, int mdnf, string mdn, int smdnf, string smdn, int rdi_th)
        {
            cc_agent agent = new cc_agent();
            agent.CCMLevel = 2;
            agent.CCMEnable = true;
            agent.MEPID = mepid;
            agent.MDNF = mdnf;
            agent.MDN = mdn;
            agent.SMDNF = smdnf;
            agent.SMDN = smdn;
            agent.RDI_Threthold = rdi_th;
            agent.PromiscuousMode = true;
            // CCMIntVal 3 is the IEEE 802.1ag interval code for 100 ms, which matches CCMInterval
            // in milliseconds.
            agent.CCMIntVal = 3;
            agent.CCMInterval = 100;
            agent.Dev = Device(intf);
            return agent;
        }

        // the CCM DB window of agent
        internal static CCMdb DB(cc_agent agent)
        {
            agent.showCCMDB();
            // Takes the last open form, which assumes showCCMDB has just opened the DB window and
            // no other form opened after it.
            return (CCMdb)Application.OpenForms[Application.OpenForms.Count - 1];
        }

        private static void Stop(cc_agent agent)
        {
            agent.Dev = null;
            agent.cc_agent_stop();
        }

        /// <summary>
        /// The first run uses a character-string domain (format 4) and service (format 2). The
        /// second uses a MAC-plus-number domain (format 3) and a 2-octet integer service (format
        /// 3). Agent b gets the domain lower-cased, "02-0a-00-00-00-01+7", so the MAC part is
        /// expected to match regardless of case.
        /// </summary>
        [Theory]
        [InlineData(4, "domain", 2, "service")]
        [InlineData(3, "02-0A-00-00-00-01+7", 3, "100")]
        public void TwoMEPsListEachOther(int mdnf, string mdn, int smdnf, string smdn)
        {
            cc_agent a = Agent("oamtest0", 1, mdnf, mdn, smdnf, smdn, 4);
            cc_agent b = Agent("oamtest1", 2, mdnf, mdn.ToLower(), smdnf, smdn, 4);
            using (CCMdb dbA = DB(a))
            using (CCMdb dbB = DB(b))
            {
                // Each side waits until the other MEP's row has a status in column 8. Column 2
                // holds the MAC and column 6 the RDI, so a's view of MEPID 2 must show RDI 0.
                ListViewItem[] rowsA = FormTests.Rows(dbA, r => FormTests.Cell(r, 2, 8) != null);
                ListViewItem[] rowsB = FormTests.Rows(dbB, r => FormTests.Cell(r, 1, 8) != null);
                Assert.Equal(Device("oamtest1").MacAddress, FormTests.Cell(rowsA, 2, 2));
                Assert.Equal(Device("oamtest0").MacAddress, FormTests.Cell(rowsB, 1, 2));
                Assert.Equal("OK", FormTests.Cell(rowsA, 2, 8));
                Assert.Equal("OK", FormTests.Cell(rowsB, 1, 8));
                Assert.Equal("0", FormTests.Cell(rowsA, 2, 6));
                Stop(a);
                Stop(b);
            }
        }

        [Fact]
        public void MismatchSetsRDIAndStoppedMEPIsLost()
        {
            cc_agent a = Agent("oamtest0", 1, 4, "domain", 2, "service", 4);
            cc_agent b = Agent("oamtest1", 2, 4, "domain", 2, "other", 4);
            using (CCMdb dbA = DB(a))
            using (CCMdb dbB = DB(b))
            {
                // The service names differ, so b is expected to mark MEPID 1 Error. Agent a is
                // expected to see RDI 1 from MEPID 2.
                Assert.Equal("Error", FormTests.Cell(FormTests.Rows(dbB, r => FormTests.Cell(r, 1, 8) == "Error"), 1, 8));
                Assert.Equal("1", FormTests.Cell(FormTests.Rows(dbA, r => FormTests.Cell(r, 2, 6) == "1"), 2, 6));

                // After a stops, b's entry for MEPID 1 must turn Lost within 200 to 1500 ms. Rows
                // gives up at 5 s, so the assert that follows it is what fails if the entry never
                // ages out.
                Stopwatch watch = Stopwatch.StartNew();
                Stop(a);
                FormTests.Rows(dbB, r => FormTests.Cell(r, 1, 8) == "Lost");
                Assert.Equal("Lost", FormTests.Cell(FormTests.Rows(dbB, r => true), 1, 8));
                Assert.InRange(watch.ElapsedMilliseconds, 200, 1500);
                Stop(b);
            }
        }

        [Fact]
        public void MainFormRunsTheSavedSettingsAtStart()
        {
            // These settings are written to Settings.Default in memory without Save. The MainForm
            // built next should start as MEP 9 on oamtest0 at 100 ms, and b must then list it as
            // OK with "100ms" in column 5.
            Properties.Settings settings = Properties.Settings.Default;
            settings.mep_intf = "oamtest0";
            settings.mep_id = 9;
            settings.domain_level = 2;
            settings.tx_interval = "100ms";
            settings.MDNF = 4;
            settings.MDN = "domain";
            settings.SMDNF = 2;
            settings.SMDN = "service";
            cc_agent b = Agent("oamtest1", 2, 4, "domain", 2, "service", 5);
            using (CCMdb dbB = DB(b))
            using (MainForm form = new MainForm())
            {
                form.Show();
                ListViewItem[] rows = FormTests.Rows(dbB, r => FormTests.Cell(r, 9, 8) != null);
                Assert.Equal("OK", FormTests.Cell(rows, 9, 8));
                Assert.Equal("100ms", FormTests.Cell(rows, 9, 5));
                form.Close();
                Stop(b);
            }
        }
    }
}
