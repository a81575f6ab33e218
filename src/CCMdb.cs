/*
 * Keeps a table of remote MEPs built from received CCMs and shows it in a list view. Receive code
 * calls updateEntry with a frame to add or replace a row, and a periodic caller calls updateEntry
 * with a flag to age every row. Both may run off the UI thread, so every access to the table goes
 * through lock (entries). Each change asks showEntry for a redraw, and showEntry queues at most
 * one fillList on the UI thread at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WinEtherOAM
{
	// remote MEP database, filled from the received CCMs
	public class CCMdb : System.Windows.Forms.Form
	{
		// 3.5 CCM intervals of 0.25 interval ticks
		private static readonly int LOST_TICKS = 14;

		/// <summary>
		/// Holds the nine list columns, the error flag of its last CCM and the ticks since that
		/// CCM. Each new CCM builds a fresh Entry, so age restarts at 0.
		/// </summary>
		private class Entry
		{
			public string[] columns;
			public bool error;
			public int age;
		}

		// entries by MEP ID and source MAC, guarded by lock (entries)
		private Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
		/// <summary>
		/// Set by each aging call. InvalidEntry counts aged-out entries only while it is true, but
		/// fillList shows them as Lost either way.
		/// </summary>
		private bool countLost;
		/// <summary>
		/// True while a fillList is queued and not yet started, so a burst of updates queues one
		/// refresh instead of one per call.
		/// </summary>
		private bool pending;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnLevel;
		private System.Windows.Forms.ColumnHeader columnMEPID;
		private System.Windows.Forms.ColumnHeader columnMAC;
		private System.Windows.Forms.ColumnHeader columnMDN;
		private System.Windows.Forms.ColumnHeader columnSMDN;
		private System.Windows.Forms.ColumnHeader columnInterval;
		private System.Windows.Forms.ColumnHeader columnRDI;
		private System.Windows.Forms.ColumnHeader columnSeq;
		private System.Windows.Forms.ColumnHeader columnState;

		public CCMdb()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnLevel = new System.Windows.Forms.ColumnHeader();
			this.columnMEPID = new System.Windows.Forms.ColumnHeader();
			this.columnMAC = new System.Windows.Forms.ColumnHeader();
			this.columnMDN = new System.Windows.Forms.ColumnHeader();
			this.columnSMDN = new System.Windows.Forms.ColumnHeader();
			this.columnInterval = new System.Windows.Forms.ColumnHeader();
			this.columnRDI = new System.Windows.Forms.ColumnHeader();
			this.columnSeq = new System.Windows.Forms.ColumnHeader();
			this.columnState = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnLevel,
			this.columnMEPID,
			this.columnMAC,
			this.columnMDN,
			this.columnSMDN,
			this.columnInterval,
			this.columnRDI,
			this.columnSeq,
			this.columnState});
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.Name = "listView1";
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columns
			// 
			this.columnLevel.Text = "MD Level";
			this.columnMEPID.Text = "MEP ID";
			this.columnMAC.Text = "MAC Address";
			this.columnMAC.Width = 110;
			this.columnMDN.Text = "MDN";
			this.columnMDN.Width = 140;
			this.columnSMDN.Text = "SMDN";
			this.columnSMDN.Width = 110;
			this.columnInterval.Text = "Interval";
			this.columnRDI.Text = "RDI";
			this.columnSeq.Text = "Sequence";
			this.columnState.Text = "State";
			// 
			// CCMdb
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(720, 200);
			this.Controls.Add(this.listView1);
			this.Name = "CCMdb";
			this.Text = "CCM DB";
			this.VisibleChanged += new System.EventHandler(this.CCMdb_VisibleChanged);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CCMdb_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion

		// add or refresh the entry of the MEP that sent frame
		public void updateEntry(OAMFrameCCM frame, bool error)
		{
			Entry entry = new Entry();
			entry.error = error;
			// Column 8 is the state text; it is left empty here and filled in by fillList from age
			// and error.
			entry.columns = new string[] {
				frame.MDLevel.ToString(),
				frame.MEPID.ToString(),
				frame.SourceHwAddress,
				OAMFrameCCM.CCMConvertMDN(frame.MDN_Format, frame.MDN),
				OAMFrameCCM.CCMConvertSMDN(frame.SMDN_Format, frame.SMDN),
				OAMFrameCCM.CCMConvertIntervalString(frame.CCMInterval),
				frame.RDI.ToString(),
				frame.SequenceNumber.ToString(),
				"" };

			lock (entries)
			{
				// The key joins columns 1 and 2 with a slash, so the same MEP ID from another MAC
				// gets its own row, and a repeat CCM replaces the old entry.
				entries[entry.columns[1] + "/" + entry.columns[2]] = entry;
			}
			showEntry();
		}

		// age out: called every quarter of the CCM interval
		public void updateEntry(bool lostIsInvalid)
		{
			lock (entries)
			{
				countLost = lostIsInvalid;
				foreach (Entry entry in entries.Values)
				{
					// Aging never removes entries. At four ticks per interval, 14 ticks without a
					// CCM marks an entry Lost, and it stays listed until a new CCM resets it or
					// clearEntry empties the table.
					entry.age++;
				}
			}
			showEntry();
		}

		public void clearEntry()
		{
			lock (entries)
			{
				entries.Clear();
			}
			showEntry();
		}

		// entries in error, or lost when lost entries count
		public int InvalidEntry
		{
			get
			{
				int count = 0;
				lock (entries)
				{
					foreach (Entry entry in entries.Values)
					{
						// An entry with error false and age 14 counts only when countLost is true,
						// while an entry with error true counts at any age.
						if (entry.error || (countLost && entry.age >= LOST_TICKS))
						{
							count++;
						}
					}
				}
				return (count);
			}
		}

		// refresh the list on the UI thread
		private void showEntry()
		{
			lock (entries)
			{
				// BeginInvoke needs a window handle, and a hidden form is refilled by
				// CCMdb_VisibleChanged when shown, so both cases skip the refresh.
				if (pending || !IsHandleCreated || !Visible)
				{
					return;
				}
				pending = true;
			}
			BeginInvoke(new MethodInvoker(fillList));
		}

		private void fillList()
		{
			listView1.BeginUpdate();
			listView1.Items.Clear();
			lock (entries)
			{
				// Cleared under the lock before the table is read, so an update that arrives after
				// this point queues another refill rather than being missed.
				pending = false;
				foreach (Entry entry in entries.Values)
				{
					// Lost wins over Error: an entry with age 14 and error true shows "Lost".
					entry.columns[8] = entry.age >= LOST_TICKS ? "Lost" : entry.error ? "Error" : "OK";
					listView1.Items.Add(new ListViewItem(entry.columns));
				}
			}
			listView1.EndUpdate();
		}

		private void CCMdb_VisibleChanged(object sender, EventArgs e)
		{
			if (Visible)
			{
				fillList();
			}
		}

		// closing only hides, so that the application can show it again
		private void CCMdb_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Other close reasons, such as the application exiting, let the form close.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}
	}
}
