/*
 * Form tests plus the helpers that the agent tests share. Rows pumps the Windows Forms message
 * queue and re-reads the one ListView of a CCM DB window until a condition holds or 5 s pass. Cell
 * then picks a row by the MEPID text in its second column. The assembly attribute turns off
 * xUnit's parallel runs, so tests that create the same veth links or change the shared settings do
 * not overlap.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinEtherOAM.Tests
{
    public class FormTests
    {
        // the rows of a CCM DB window, once the UI thread has caught up with cond
        internal static ListViewItem[] Rows(CCMdb db, Func<ListViewItem[], bool> cond)
        {
            // Throws unless the window holds exactly one ListView directly in its Controls.
            ListView list = db.Controls.OfType<ListView>().Single();
            Stopwatch watch = Stopwatch.StartNew();
            ListViewItem[] rows;
            do
            {
                // Runs pending window messages, so updates queued for the UI thread reach the list
                // before its items are read.
                Application.DoEvents();
                rows = list.Items.Cast<ListViewItem>().ToArray();
            } while (!cond(rows) && watch.ElapsedMilliseconds < 5000);
            return rows;
        }

        internal static string Cell(ListViewItem[] rows, int mepid, int column)
        {
            // Returns null when no row has that MEPID. For example, Cell(rows, 2, 8) gives the
            // status of MEPID 2.
            ListViewItem row = rows.FirstOrDefault(r => r.SubItems[1].Text == mepid.ToString());
            return row == null ? null : row.SubItems[column].Text;
        }

        private static OAMFrameCCM CCM(int mepid, string mac, int rdi)
        {
            // A 97-byte CCM at level 3 with interval code 4 (1s), domain "domain" in format 4, and
            // a format 3 service of bytes {1, 0}. The DB shows that service as 256, the big-endian
            // value 0x0100.
            OAMFrameCCM oam = new OAMFrameCCM(97, new byte[97]);
            oam.SourceHwAddress = mac;
            oam.MDLevel = 3;
            oam.MEPID = (short)mepid;
            oam.RDI = rdi;
            oam.CCMInterval = 4;
            oam.MDN_Format = 4;
            oam.MDN = System.Text.Encoding.ASCII.GetBytes("domain");
            oam.SMDN_Format = 3;
            oam.SMDN = new byte[] { 1, 0 };
            return oam;
        }

        [Fact]
        public void AboutOpensWithItsIcon()
        {
            using (About about = new About())
            {
                // The form is shown before its Icon is read, and a 16-pixel-wide icon is expected.
                about.Show();
                Assert.NotNull(about.Icon);
                Assert.Equal(16, about.Icon.Width);
            }
        }

        [Fact]
        public void CCMdbAddsErrsAgesAndClearsEntries()
        {
            using (CCMdb db = new CCMdb())
            {
                db.Show();
                db.updateEntry(CCM(1, "02:00:00:00:00:01", 0), false);
                // MEPID 2 arrives twice with the error flag. The test still expects one row for
                // it, and InvalidEntry to count it once.
                db.updateEntry(CCM(2, "02:00:00:00:00:02", 1), true);
                db.updateEntry(CCM(2, "02:00:00:00:00:02", 1), true);
                ListViewItem[] rows = Rows(db, r => r.Length == 2);
                Assert.Equal(new[] { "3", "1", "02:00:00:00:00:01", "domain", "256", "1s", "0", "0", "OK" },
                    rows[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray());
                Assert.Equal("Error", Cell(rows, 2, 8));
                Assert.Equal(1, db.InvalidEntry);

                // lost after 14 age-out calls, invalid only when lost entries count
                for (int i = 0; i < 13; i++)
                {
                    db.updateEntry(true);
                }
                // Refreshing MEPID 2 without the error flag clears its Error, so the count drops
                // to 0 while MEPID 1 is still one age-out call short of Lost.
                db.updateEntry(CCM(2, "02:00:00:00:00:02", 0), false);
                Assert.Equal(0, db.InvalidEntry);
                // The 14th age-out call turns MEPID 1 Lost, but with false it is not counted.
                // MEPID 2, refreshed one call earlier, stays OK.
                db.updateEntry(false);
                Assert.Equal(0, db.InvalidEntry);
                Assert.Equal("Lost", Cell(Rows(db, r => Cell(r, 1, 8) == "Lost"), 1, 8));
                Assert.Equal("OK", Cell(Rows(db, r => true), 2, 8));
                // The same Lost MEPID 1 is counted once the argument is true, so the count becomes
                // 1.
                db.updateEntry(true);
                Assert.Equal(1, db.InvalidEntry);

                // a new CCM makes it current again
                db.updateEntry(CCM(1, "02:00:00:00:00:01", 0), false);
                Assert.Equal(0, db.InvalidEntry);

                db.clearEntry();
                Assert.Empty(Rows(db, r => r.Length == 0));
                Assert.Equal(0, db.InvalidEntry);
            }
        }

        [Fact]
        public void NamesThatCannotBeSentAreRefused()
        {
            // In order, the accepted names are a MAC plus the number 65535, the integer 65535, 14
            // hex digits for a format 4 service, and 13 characters for format 32. The refused
            // names are five MAC octets, "-" in place of "+", 65536, 13 hex digits and 14
            // characters. The last refusal is 30 plus 15 characters, which with four format and
            // length bytes makes 49, one over the 48-byte MAID.
            Assert.Null(MainForm.checkNames(3, "00-11-22-33-44-55+5", 3, "65535"));
            Assert.Null(MainForm.checkNames(4, "domain", 4, "0123456789abCD"));
            Assert.Null(MainForm.checkNames(2, "d", 32, "1234567890123"));
            Assert.NotNull(MainForm.checkNames(3, "00-11-22-33-44+5", 0, ""));
            Assert.NotNull(MainForm.checkNames(3, "00-11-22-33-44-55-5", 0, ""));
            Assert.NotNull(MainForm.checkNames(2, "d", 1, "65536"));
            Assert.NotNull(MainForm.checkNames(2, "d", 4, "0123456789abC"));
            Assert.NotNull(MainForm.checkNames(2, "d", 32, "12345678901234"));
            Assert.NotNull(MainForm.checkNames(4, new string('d', 30), 2, new string('s', 15)));
        }
    }
}
