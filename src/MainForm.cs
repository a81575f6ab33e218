/*
 * Main window that edits the local MEP settings, stores them in Properties.Settings and hands them
 * to a cc_agent. On load it restores the saved values into the controls and, when the saved
 * interface is still present, applies them at once. apply validates the name fields with
 * checkNames, saves the settings, then copies each setting to the agent and assigns the capture
 * device last. The CCM DB button goes to the agent, and closing the form saves the controls and
 * stops the agent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Tamir.IPLib;

namespace WinEtherOAM
{
	public class MainForm : System.Windows.Forms.Form
	{
		// CCM interval (msec) of interval values 1-7, the agent timer runs at a quarter of it
		private static readonly int[] intervalMsec = { 4, 10, 100, 1000, 10000, 60000, 600000 };

		private cc_agent agent = new cc_agent();
		/// <summary>
		/// Read once at construction. Combo item i is devices[i] because the constructor adds them
		/// in list order, and apply relies on that index match.
		/// </summary>
		private List<NetworkDevice> devices = Tamir.IPLib.SharpPcap.GetAllDevices();

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox comboBoxIntf;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown numericUpDownLevel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.NumericUpDown numericUpDownMEPID;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox comboBoxInterval;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numericUpDownRDI;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox comboBoxMDNF;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox textBoxMDN;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ComboBox comboBoxSMDNF;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox textBoxSMDN;
		private System.Windows.Forms.CheckBox checkBoxCC;
		private System.Windows.Forms.CheckBox checkBoxPromiscuous;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Button buttonCCMDB;
		private System.Windows.Forms.Button buttonAbout;

		public MainForm()
		{
			InitializeComponent();

			foreach (NetworkDevice device in devices)
			{
				comboBoxIntf.Items.Add(device.PcapName);
			}
			// Adds interval values 1 to 7 in order, so SelectedIndex i means value i + 1. apply
			// indexes intervalMsec the same way: index 3 is value 4 and 1000 msec.
			for (int i = 1; i <= 7; i++)
			{
				comboBoxInterval.Items.Add(OAMFrameCCM.CCMConvertIntervalString(i));
			}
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
			this.label1 = new System.Windows.Forms.Label();
			this.comboBoxIntf = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.numericUpDownLevel = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.numericUpDownMEPID = new System.Windows.Forms.NumericUpDown();
			this.label4 = new System.Windows.Forms.Label();
			this.comboBoxInterval = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.numericUpDownRDI = new System.Windows.Forms.NumericUpDown();
			this.label6 = new System.Windows.Forms.Label();
			this.comboBoxMDNF = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.textBoxMDN = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.comboBoxSMDNF = new System.Windows.Forms.ComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.textBoxSMDN = new System.Windows.Forms.TextBox();
			this.checkBoxCC = new System.Windows.Forms.CheckBox();
			this.checkBoxPromiscuous = new System.Windows.Forms.CheckBox();
			this.buttonApply = new System.Windows.Forms.Button();
			this.buttonCCMDB = new System.Windows.Forms.Button();
			this.buttonAbout = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLevel)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMEPID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRDI)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "Interface";
			// 
			// comboBoxIntf
			// 
			this.comboBoxIntf.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxIntf.Location = new System.Drawing.Point(110, 12);
			this.comboBoxIntf.Name = "comboBoxIntf";
			this.comboBoxIntf.Size = new System.Drawing.Size(200, 20);
			this.comboBoxIntf.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(12, 42);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(90, 12);
			this.label2.TabIndex = 2;
			this.label2.Text = "MD Level";
			// 
			// numericUpDownLevel
			// 
			this.numericUpDownLevel.Maximum = new decimal(new int[] {
			7,
			0,
			0,
			0});
			this.numericUpDownLevel.Location = new System.Drawing.Point(110, 39);
			this.numericUpDownLevel.Name = "numericUpDownLevel";
			this.numericUpDownLevel.Size = new System.Drawing.Size(200, 20);
			this.numericUpDownLevel.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(12, 69);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(90, 12);
			this.label3.TabIndex = 4;
			this.label3.Text = "MEP ID";
			// 
			// numericUpDownMEPID
			// 
			this.numericUpDownMEPID.Maximum = new decimal(new int[] {
			8191,
			0,
			0,
			0});
			this.numericUpDownMEPID.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numericUpDownMEPID.Location = new System.Drawing.Point(110, 66);
			this.numericUpDownMEPID.Name = "numericUpDownMEPID";
			this.numericUpDownMEPID.Size = new System.Drawing.Size(200, 20);
			this.numericUpDownMEPID.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(12, 96);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(90, 12);
			this.label4.TabIndex = 6;
			this.label4.Text = "TX Interval";
			// 
			// comboBoxInterval
			// 
			this.comboBoxInterval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxInterval.Location = new System.Drawing.Point(110, 93);
			this.comboBoxInterval.Name = "comboBoxInterval";
			this.comboBoxInterval.Size = new System.Drawing.Size(200, 20);
			this.comboBoxInterval.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(12, 123);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(90, 12);
			this.label5.TabIndex = 8;
			this.label5.Text = "RDI Threshold";
			// 
			// numericUpDownRDI
			// 
			this.numericUpDownRDI.Maximum = new decimal(new int[] {
			6,
			0,
			0,
			0});
			this.numericUpDownRDI.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.numericUpDownRDI.Location = new System.Drawing.Point(110, 120);
			this.numericUpDownRDI.Name = "numericUpDownRDI";
			this.numericUpDownRDI.Size = new System.Drawing.Size(200, 20);
			this.numericUpDownRDI.TabIndex = 9;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(12, 150);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(90, 12);
			this.label6.TabIndex = 10;
			this.label6.Text = "MDN Format";
			// 
			// comboBoxMDNF
			// 
			this.comboBoxMDNF.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxMDNF.Items.AddRange(new object[] {
			"1",
			"2",
			"3",
			"4"});
			this.comboBoxMDNF.Location = new System.Drawing.Point(110, 147);
			this.comboBoxMDNF.Name = "comboBoxMDNF";
			this.comboBoxMDNF.Size = new System.Drawing.Size(200, 20);
			this.comboBoxMDNF.TabIndex = 11;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(12, 177);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(90, 12);
			this.label7.TabIndex = 12;
			this.label7.Text = "MDN";
			// 
			// textBoxMDN
			// 
			this.textBoxMDN.Location = new System.Drawing.Point(110, 174);
			this.textBoxMDN.Name = "textBoxMDN";
			this.textBoxMDN.Size = new System.Drawing.Size(200, 20);
			this.textBoxMDN.TabIndex = 13;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(12, 204);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(90, 12);
			this.label8.TabIndex = 14;
			this.label8.Text = "SMDN Format";
			// 
			// comboBoxSMDNF
			// 
			this.comboBoxSMDNF.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxSMDNF.Items.AddRange(new object[] {
			"0",
			"1",
			"2",
			"3",
			"4",
			"32"});
			this.comboBoxSMDNF.Location = new System.Drawing.Point(110, 201);
			this.comboBoxSMDNF.Name = "comboBoxSMDNF";
			this.comboBoxSMDNF.Size = new System.Drawing.Size(200, 20);
			this.comboBoxSMDNF.TabIndex = 15;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(12, 231);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(90, 12);
			this.label9.TabIndex = 16;
			this.label9.Text = "SMDN";
			// 
			// textBoxSMDN
			// 
			this.textBoxSMDN.Location = new System.Drawing.Point(110, 228);
			this.textBoxSMDN.Name = "textBoxSMDN";
			this.textBoxSMDN.Size = new System.Drawing.Size(200, 20);
			this.textBoxSMDN.TabIndex = 17;
			// 
			// checkBoxCC
			// 
			this.checkBoxCC.Location = new System.Drawing.Point(12, 255);
			this.checkBoxCC.Name = "checkBoxCC";
			this.checkBoxCC.Size = new System.Drawing.Size(110, 20);
			this.checkBoxCC.TabIndex = 18;
			this.checkBoxCC.Text = "CC Enable";
			this.checkBoxCC.UseVisualStyleBackColor = true;
			// 
			// checkBoxPromiscuous
			// 
			this.checkBoxPromiscuous.Location = new System.Drawing.Point(130, 255);
			this.checkBoxPromiscuous.Name = "checkBoxPromiscuous";
			this.checkBoxPromiscuous.Size = new System.Drawing.Size(110, 20);
			this.checkBoxPromiscuous.TabIndex = 19;
			this.checkBoxPromiscuous.Text = "Promiscuous";
			this.checkBoxPromiscuous.UseVisualStyleBackColor = true;
			// 
			// buttonApply
			// 
			this.buttonApply.Location = new System.Drawing.Point(74, 285);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Size = new System.Drawing.Size(75, 23);
			this.buttonApply.TabIndex = 20;
			this.buttonApply.Text = "Apply";
			this.buttonApply.UseVisualStyleBackColor = true;
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// buttonCCMDB
			// 
			this.buttonCCMDB.Location = new System.Drawing.Point(155, 285);
			this.buttonCCMDB.Name = "buttonCCMDB";
			this.buttonCCMDB.Size = new System.Drawing.Size(75, 23);
			this.buttonCCMDB.TabIndex = 21;
			this.buttonCCMDB.Text = "CCM DB";
			this.buttonCCMDB.UseVisualStyleBackColor = true;
			this.buttonCCMDB.Click += new System.EventHandler(this.buttonCCMDB_Click);
			// 
			// buttonAbout
			// 
			this.buttonAbout.Location = new System.Drawing.Point(236, 285);
			this.buttonAbout.Name = "buttonAbout";
			this.buttonAbout.Size = new System.Drawing.Size(75, 23);
			this.buttonAbout.TabIndex = 22;
			this.buttonAbout.Text = "About";
			this.buttonAbout.UseVisualStyleBackColor = true;
			this.buttonAbout.Click += new System.EventHandler(this.buttonAbout_Click);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(322, 320);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.comboBoxIntf);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.numericUpDownLevel);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.numericUpDownMEPID);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.comboBoxInterval);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.numericUpDownRDI);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.comboBoxMDNF);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.textBoxMDN);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.comboBoxSMDNF);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.textBoxSMDN);
			this.Controls.Add(this.checkBoxCC);
			this.Controls.Add(this.checkBoxPromiscuous);
			this.Controls.Add(this.buttonApply);
			this.Controls.Add(this.buttonCCMDB);
			this.Controls.Add(this.buttonAbout);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.Text = "WinEtherOAM";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownLevel)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMEPID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownRDI)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		// names that sendPDU cannot encode for their format, null if none
		internal static string checkNames(int mdnf, string mdn, int smdnf, string smdn)
		{
			// Only whether TryParse succeeds is used; the parsed value is discarded.
			ushort number;

			// The first 17 characters must pass OAMFrameCommon.isValidMAC, character 17 must be
			// '+', and the rest must parse as a ushort. The Length check comes first so that
			// Substring and the index stay in range on shorter text.
			if (mdnf == 3 && (mdn.Length < 19 || !OAMFrameCommon.isValidMAC(mdn.Substring(0, 17)) ||
				mdn[17] != '+' || !ushort.TryParse(mdn.Substring(18), out number)))
			{
				return ("MDN of format 3 must be XX-XX-XX-XX-XX-XX+N, N from 0 to 65535");
			}
			// An empty SMDN fails TryParse, so formats 1 and 3 need a value.
			if ((smdnf == 1 || smdnf == 3) && !ushort.TryParse(smdn, out number))
			{
				return ("SMDN of format 1 and 3 must be a number from 0 to 65535");
			}
			if (smdnf == 4 && !Regex.IsMatch(smdn, "^[0-9A-Fa-f]{14}$"))
			{
				return ("SMDN of format 4 must be 14 hex digits");
			}
			// For format 32 only the length is checked; any characters are accepted.
			if (smdnf == 32 && smdn.Length > 13)
			{
				return ("SMDN of format 32 must be at most 13 characters");
			}
			// Formats 2 and 4 count the MDN at its text length, and format 2 counts the SMDN the
			// same way; every other format counts a fixed 8 for the MDN and 13 for the SMDN. For
			// example, an MDN of format 4 with 30 characters plus an SMDN of format 2 with 15
			// gives 45, which is over 44, so the pair is rejected. With SMDN format 3 instead the
			// total is 43 and the pair passes.
			if ((mdnf == 2 || mdnf == 4 ? mdn.Length : 8) + (smdnf == 2 ? smdn.Length : 13) > 44)
			{
				return ("MDN and SMDN are too long for the 48 byte MAID");
			}
			return (null);
		}

		private void saveSettings()
		{
			Properties.Settings settings = Properties.Settings.Default;

			// Stores what the controls show, whether or not it passes checkNames. The interval is
			// kept as its display text and matched back by text in MainForm_Load.
			settings.mep_intf = comboBoxIntf.Text;
			settings.domain_level = (int)numericUpDownLevel.Value;
			settings.mep_id = (int)numericUpDownMEPID.Value;
			settings.tx_interval = comboBoxInterval.Text;
			settings.RDI_th = (int)numericUpDownRDI.Value;
			// The format combos hold only numeric strings, and MainForm_Load selects an item in
			// each, so int.Parse gets a number here.
			settings.MDNF = int.Parse(comboBoxMDNF.Text);
			settings.MDN = textBoxMDN.Text;
			settings.SMDNF = int.Parse(comboBoxSMDNF.Text);
			settings.SMDN = textBoxSMDN.Text;
			settings.cc_enable = checkBoxCC.Checked;
			settings.promiscuous = checkBoxPromiscuous.Checked;
			settings.Save();
		}

		// save the settings and hand them to the agent
		private void apply()
		{
			string error = checkNames(int.Parse(comboBoxMDNF.Text), textBoxMDN.Text,
				int.Parse(comboBoxSMDNF.Text), textBoxSMDN.Text);
			// On a bad name nothing is saved, and the agent keeps the settings it was last given.
			if (error != null)
			{
				MessageBox.Show(error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Settings are saved first and then read back, so the agent gets exactly the stored
			// values.
			saveSettings();
			Properties.Settings settings = Properties.Settings.Default;
			agent.CCMLevel = settings.domain_level;
			agent.CCMEnable = settings.cc_enable;
			agent.MEPID = settings.mep_id;
			agent.MDNF = settings.MDNF;
			agent.MDN = settings.MDN;
			agent.SMDNF = settings.SMDNF;
			agent.SMDN = settings.SMDN;
			agent.RDI_Threthold = settings.RDI_th;
			agent.PromiscuousMode = settings.promiscuous;
			// Both the interval value and the period come from the combo index: index 3 gives
			// value 4 and 1000 msec.
			agent.CCMIntVal = comboBoxInterval.SelectedIndex + 1;
			agent.CCMInterval = intervalMsec[comboBoxInterval.SelectedIndex];

			try
			{
				// Dev is assigned after every other field, so those are already in place when it
				// takes the device. With no interface selected it is set to null.
				agent.Dev = comboBoxIntf.SelectedIndex < 0 ? null : devices[comboBoxIntf.SelectedIndex];
			}
			catch (Exception)
			{
				// cc_agent has shown the error
			}
		}

		private void MainForm_Load(object sender, EventArgs e)
		{
			Properties.Settings settings = Properties.Settings.Default;

			// An interface saved in an earlier run but absent now gives -1, which leaves no
			// selection, so the apply below is skipped.
			comboBoxIntf.SelectedIndex = comboBoxIntf.Items.IndexOf(settings.mep_intf);
			numericUpDownLevel.Value = settings.domain_level;
			numericUpDownMEPID.Value = settings.mep_id;
			comboBoxInterval.SelectedIndex = comboBoxInterval.Items.IndexOf(settings.tx_interval);
			if (comboBoxInterval.SelectedIndex < 0)
			{
				// Mono saves the settings that were not set as empty: take the default 1s
				comboBoxInterval.SelectedIndex = 3;
			}
			numericUpDownRDI.Value = settings.RDI_th;
			// Math.Max falls back to the first item when the saved format is not listed, so the
			// combo keeps a selection for int.Parse in apply and saveSettings.
			comboBoxMDNF.SelectedIndex = Math.Max(0, comboBoxMDNF.Items.IndexOf(settings.MDNF.ToString()));
			textBoxMDN.Text = settings.MDN;
			comboBoxSMDNF.SelectedIndex = Math.Max(0, comboBoxSMDNF.Items.IndexOf(settings.SMDNF.ToString()));
			textBoxSMDN.Text = settings.SMDN;
			checkBoxCC.Checked = settings.cc_enable;
			checkBoxPromiscuous.Checked = settings.promiscuous;

			// run the MEP again on the interface it ran on
			if (comboBoxIntf.SelectedIndex >= 0)
			{
				apply();
			}
		}

		private void buttonApply_Click(object sender, EventArgs e)
		{
			apply();
		}

		private void buttonCCMDB_Click(object sender, EventArgs e)
		{
			agent.showCCMDB();
		}

		private void buttonAbout_Click(object sender, EventArgs e)
		{
			// using disposes the dialog once ShowDialog returns.
			using (About about = new About())
			{
				about.ShowDialog(this);
			}
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Runs before the agent is stopped, and stores the controls as shown even when they
			// were never applied.
			saveSettings();
			agent.Dev = null;
			agent.cc_agent_stop();
		}
	}
}
