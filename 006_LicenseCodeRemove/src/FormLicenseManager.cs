/*
 * Lets the user build and save the list of license servers this machine contacts, and view a
 * summary of a usage log. Search calls the discovery API of the RMSDKCore client passed to the
 * constructor and fills the combo box with the servers it finds. Add appends the combo box text as
 * a new line in the read-only server list. Clicking the list selects one whole line, and the same
 * button, relabeled Remove while the list has focus, deletes that line. On show the list is loaded
 * from the machine-level LSHOST environment variable, whose entries are joined by "~", and Save
 * writes it back in that form. Summary runs vusage through cmd, captures its output and rewrites
 * it in place in the log box.
 */
namespace Obnofen.SoftwareLicenseUtility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Text;
    using SentinelRMSCore;
    using System.Diagnostics;
    using System.IO;

    public class FormLicenseManager : Form
    {
        /// <summary>
        /// File name looked up in the 32-bit system folder by btUsage_Click; its full path is
        /// passed to vusage with -l.
        /// </summary>
        private const string LOG_FILE = @"lservsta"; 

        // Hardcoded strings used to parse log file. 

        // [For Feature Name: SDK, Version: 7.400]
        // [For Feature Name: Major release upgrades subscription of LMS, Version: 8.4]
        private const string LOG_FEATURE = @"[For Feature Name: ";
        /// <summary>
        /// Together with LOG_FEATURE, this marks where the feature name ends and the version begins
        /// in a log line. The version runs from after this text up to the next "]".
        /// </summary>
        private const string LOG_VERSION = @", Version: ";

        /// <summary>
        /// Used directly by GetServers, so the constructor must receive a non-null client before
        /// Search is clicked.
        /// </summary>
        RMSDKCore m_RMSClientAPI = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ComboBox cbLicenseServer;
        private System.Windows.Forms.Button btnFindAll;
        private System.Windows.Forms.GroupBox gbNetwork;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.Button btAdd;
        private System.Windows.Forms.RichTextBox tbManager;
        private System.Windows.Forms.Button btSet;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btUsage;
        private System.Windows.Forms.RichTextBox tBlog;

        /// <summary>
        /// Holds the raw LSHOST text. After Save it keeps the trailing "~" that is trimmed off
        /// before the variable is written.
        /// </summary>
        private string envLSHOST = string.Empty;

        /// <summary>
        /// When logEnable is false, the log box and Summary button are disabled, so
        /// ExecuteCommandSync can't be reached from the UI.
        /// </summary>
        public FormLicenseManager(RMSDKCore _RMSClientAPI, string _LicenseServer, bool logEnable = false)
        {
            InitializeComponent();
            m_RMSClientAPI = _RMSClientAPI;
            if (!logEnable)
            {
                this.tBlog.Enabled=false;
                this.btUsage.Enabled= false;
            }
            
        }

        private void btnFindAll_Click(object sender, EventArgs e)
        {
            PopulateServerList(GetServers(0));
        }

        /// <summary>
        /// Clears any contact server so discovery is not sent to one fixed host, then runs
        /// VLSdiscover into a 1024-character buffer. If it throws RMSLicenseCoreException, an empty
        /// array is returned. Otherwise the space-separated result is split into names. A name
        /// whose first dot-separated part equals this machine's name, ignoring case, becomes
        /// Consts.LocalHost; for example, "MYPC.corp.local" on machine MYPC. An empty result still
        /// yields one empty string, which PopulateServerList treats as nothing found.
        /// </summary>
        private string[] GetServers(int broadcastFlag)
        {
            m_RMSClientAPI.VLSsetContactServer("");

            // To be compatible with Sentinel RMS Development Kit v7, you must set the broadcast
            // interval to 5 seconds or more.
            m_RMSClientAPI.VLSsetBroadcastInterval(5);

            Cursor = Cursors.WaitCursor;
            StringBuilder contactResultString = new StringBuilder(1024); //big enough for 255 machines

            try
            {
                m_RMSClientAPI.VLSdiscover(null,        // not used in Sentinel RMS
                                            null,        // not used in Sentinel RMS
                                            1024,        // big enough for 255 machines
                                            contactResultString,    // list of contact servers found
                                            broadcastFlag,      // 0 = broadcast, 1 = unicast
                                            (broadcastFlag == 1) ? Environment.MachineName : null);
            }
            catch (RMSException.RMSLicenseCoreException)
            {
                Cursor = Cursors.Default;
                return (new List<string>(0)).ToArray();
            }
            Cursor = Cursors.Default;

            // Trim keeps leading or trailing spaces from producing empty entries at the ends.
            string[] serverList = contactResultString.ToString().Trim().Split(' ');
            List<string> temp = new List<string>(serverList.Length);

            foreach (string server in serverList)
            {
                //Convert local host to "localhost", so we could save to remote registry
                if (String.Equals(server.Split('.')[0], Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    temp.Add(Consts.LocalHost);
                }
                else
                {
                    temp.Add(server);
                }
            }
            return temp.ToArray();
        }

        private void PopulateServerList(string[] servers)
        {
            cbLicenseServer.Items.Clear();

            // Covers both an empty array and the single empty string that GetServers returns when
            // discovery finds nothing. The combo box is left cleared in that case.
            if ((servers.Length == 0) || ((servers.Length>=1) && (servers[0] == string.Empty)))
            {
                  MessageBox.Show(AssemblyContext.GetResourceString("SoftwareLicenseUtility.MessageText.NoLicenseServer"),
                      "Error", 
                      MessageBoxButtons.OK, 
                      MessageBoxIcon.Error);
                return;
            }
            cbLicenseServer.Items.AddRange(servers);
            cbLicenseServer.SelectedIndex = 0;
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            // The button label is the mode switch; tbManager_Enter and tbManager_Leave set it.
            if (this.btAdd.Text == "Add")
            {
                this.tbManager.DeselectAll();
                if (this.tbManager.Text != string.Empty)
                {
                    //check if there is already return at the end
                    this.tbManager.Text = this.tbManager.Text.TrimEnd('\n');
                    this.tbManager.AppendText("\r\n" + this.cbLicenseServer.Text);
                }
                else
                    this.tbManager.AppendText(this.cbLicenseServer.Text);
            }
            else if (this.btAdd.Text == "Remove")
            {
                // Removes whatever tbManager_MouseClick selected, normally one whole line plus its
                // line break.
                if (this.tbManager.Text != string.Empty)
                {
                    // ReadOnly is lifted only for this replacement and restored at once, so the
                    // user still can't type into the list.
                    this.tbManager.ReadOnly = false;
                    this.tbManager.SelectedText = "";
                    this.tbManager.ReadOnly = true;
                }
                this.btAdd.Text = "Add";
            }
        }

        private void FormLicenseManager_Shown(object sender, EventArgs e)
        {
            envLSHOST = Environment.GetEnvironmentVariable("LSHOST", EnvironmentVariableTarget.Machine);
            if (envLSHOST != null)
                this.tbManager.Text = envLSHOST.Replace("~", "\r\n");
        }

        /// <summary>
        /// Members after Unspecified number themselves implicitly as 1, 2 and 3.
        /// </summary>
        private enum LicenseType
        {
            Unspecified = 0,
            Standalone,
            Network,
            Commuter
        }

        private void btSet_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            // Joins lines with "~" and drops trailing separators. For example, "srv1\nsrv2\n"
            // becomes "srv1~srv2~", and "srv1~srv2" is written to the machine-level LSHOST.
            envLSHOST = tbManager.Text.Replace("\n","~");
            Environment.SetEnvironmentVariable("LSHOST", envLSHOST.TrimEnd('~'), EnvironmentVariableTarget.Machine);
            Cursor = Cursors.Default;
        }

        private void tbManager_Enter(object sender, EventArgs e)
        {
            this.btAdd.Text = "Remove";
        }

        /// <summary>
        /// Leave fires before the button's Click. If focus moved to btAdd, the label stays "Remove"
        /// and the selection is kept, so the click deletes the selected line. Any other target
        /// resets to Add.
        /// </summary>
        private void tbManager_Leave(object sender, EventArgs e)
        {
            
            if (!this.btAdd.Focused)
            {
                this.tbManager.DeselectAll();
                this.btAdd.Text = "Add";
            }
        }

        private void tbManager_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.tbManager.Text != string.Empty)
            {
                //Get row number of the click position
                int ln = this.tbManager.GetLineFromCharIndex(this.tbManager.SelectionStart);
                this.tbManager.SelectionStart = tbManager.GetFirstCharIndexFromLine(ln);
                this.tbManager.SelectionLength = tbManager.Lines[ln].Length+1;
            }
        }

        /// <summary>
        /// Runs the command through cmd /c in the executable's folder, with no window and stdout
        /// captured. It then edits the text in tBlog in place. Any exception restores ReadOnly and
        /// shows its message.
        /// </summary>
        public void ExecuteCommandSync(string command)
        {
            try
            {
                var processInfo = new ProcessStartInfo("cmd", "/c " + command);

                processInfo.RedirectStandardOutput = true;
                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;
                processInfo.WorkingDirectory = Path.GetDirectoryName(Application.ExecutablePath);
                var process = new Process
                {
                    StartInfo = processInfo
                };
                process.Start();
                // Output is read to the end before WaitForExit, so a child process that fills the
                // pipe buffer cannot block waiting on a reader.
                String log = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                process.Dispose();
                
                tBlog.Text = log;

                // remove the first seven lines
                int i;
                this.tBlog.ReadOnly = false;
                // Each pass deletes from the start through the first "\n". If no "\n" is left,
                // IndexOf gives -1, the length becomes 0 and nothing is removed.
                for (i = 0; i < 7; i++)
                {
                    this.tBlog.SelectionStart=0;
                    this.tBlog.SelectionLength = this.tBlog.Text.IndexOf("\n", 0)+1;
                    this.tBlog.SelectedText = "";
                }
                // rewrite the header lines
                this.tBlog.SelectionStart = this.tBlog.GetFirstCharIndexFromLine(4);
                tBlog.SelectionLength = 1;
                tBlog.SelectedText = string.Format("{0, -18} {1,-8}", "Feature", "Version");
                tBlog.SelectionStart = tBlog.GetFirstCharIndexFromLine(4) + tBlog.Lines[4].Length - 8;
                tBlog.SelectionLength = 8;
                tBlog.SelectedText = "";

                this.tBlog.SelectionStart = this.tBlog.GetFirstCharIndexFromLine(5);
                tBlog.SelectionLength = 1;
                tBlog.SelectedText = string.Format("{0, -18} {1,-8}", "Name", "Number");
                tBlog.SelectionStart = tBlog.GetFirstCharIndexFromLine(5) + tBlog.Lines[5].Length - 11;
                tBlog.SelectionLength = 11;
                tBlog.SelectedText = "";

                this.tBlog.SelectionStart = this.tBlog.GetFirstCharIndexFromLine(6);
                tBlog.SelectionLength = 1;
                tBlog.SelectedText = string.Format("{0, -18} {1,-8}", " ", " ");
                tBlog.SelectionStart = tBlog.GetFirstCharIndexFromLine(6) + tBlog.Lines[6].Length - 9;
                tBlog.SelectionLength = 9;
                tBlog.SelectedText = "";

                //Get lines of regular LOG
                int max = this.tBlog.Lines.Count();
                // Reformats each non-empty line that contains LOG_FEATURE. For example, "[For
                // Feature Name: SDK, Version: 7.400]" gives name "SDK" and version "7.400". These
                // are formatted as "SDK" padded to 18, then " v7.400". The result replaces the
                // line and the two characters after it, and the last six characters of the new
                // line i are then removed.
                for (i = 0; i < max; i++)
                {
                    int start = this.tBlog.GetFirstCharIndexFromLine(i);
                    int end = start + this.tBlog.Lines[i].Length;
                    if (start!=end)
                    {
                        int pos=this.tBlog.Find(LOG_FEATURE, start, end, RichTextBoxFinds.MatchCase);
                        if (pos>=0)// name found
                        {
                            string name,version,fullLine;
                            end = this.tBlog.Find(LOG_VERSION, pos, RichTextBoxFinds.MatchCase);
                            this.tBlog.SelectionStart = pos + LOG_FEATURE.Length;
                            this.tBlog.SelectionLength = end - this.tBlog.SelectionStart;
                            name = this.tBlog.SelectedText;

                            end = this.tBlog.Find("]", pos, RichTextBoxFinds.MatchCase);
                            this.tBlog.SelectionStart = this.tBlog.Find(LOG_VERSION, pos, RichTextBoxFinds.MatchCase) + LOG_VERSION.Length;
                            this.tBlog.SelectionLength = end - this.tBlog.SelectionStart;
                            version = this.tBlog.SelectedText; 

                            fullLine = string.Format("{0, -18} v{1,-5}", name, version);
                            this.tBlog.SelectionStart = start;
                            this.tBlog.SelectionLength = this.tBlog.Lines[i].Length+2; //add 2 for return lineand null ending
                            this.tBlog.SelectedText = fullLine;
                            this.tBlog.SelectionStart = this.tBlog.GetFirstCharIndexFromLine(i) + this.tBlog.Lines[i].Length-6;
                            this.tBlog.SelectionLength = 6;
                            this.tBlog.SelectedText = "";
                        }
                        // Replacements change the number of lines, so the bound is refreshed
                        // inside the loop.
                        max= this.tBlog.Lines.Count();
                    }
                }
                this.tBlog.ReadOnly = true;
            }
            catch (Exception e)
            {
                this.tBlog.ReadOnly = true;
                MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void btUsage_Click(object sender, EventArgs e)
        {
            // SystemX86 is the 32-bit system folder: SysWOW64 on 64-bit Windows and System32 on
            // 32-bit Windows.
            string filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), LOG_FILE);
            if (System.IO.File.Exists(filePath))
            {
                ExecuteCommandSync("vusage -l " + filePath);
            }
            else
            {
                    MessageBox.Show(AssemblyContext.GetResourceString("SoftwareLicenseUtility.MessageText.NoLogFile"),
                        "Error", 
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both rich text boxes are read-only, so edits happen only in code. HideSelection is
        /// false, so the line picked in tbManager stays highlighted while focus moves to the
        /// Add/Remove button. The log box uses fixed-width Consolas so the padded columns from
        /// ExecuteCommandSync line up.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cbLicenseServer = new System.Windows.Forms.ComboBox();
            this.btnFindAll = new System.Windows.Forms.Button();
            this.gbNetwork = new System.Windows.Forms.GroupBox();
            this.btSet = new System.Windows.Forms.Button();
            this.tbManager = new System.Windows.Forms.RichTextBox();
            this.btAdd = new System.Windows.Forms.Button();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btUsage = new System.Windows.Forms.Button();
            this.tBlog = new System.Windows.Forms.RichTextBox();
            this.gbNetwork.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbLicenseServer
            // 
            this.cbLicenseServer.FormattingEnabled = true;
            this.cbLicenseServer.Location = new System.Drawing.Point(21, 36);
            this.cbLicenseServer.Margin = new System.Windows.Forms.Padding(4);
            this.cbLicenseServer.Name = "cbLicenseServer";
            this.cbLicenseServer.Size = new System.Drawing.Size(426, 24);
            this.cbLicenseServer.TabIndex = 3;
            // 
            // btnFindAll
            // 
            this.btnFindAll.Location = new System.Drawing.Point(522, 33);
            this.btnFindAll.Margin = new System.Windows.Forms.Padding(4);
            this.btnFindAll.Name = "btnFindAll";
            this.btnFindAll.Size = new System.Drawing.Size(132, 28);
            this.btnFindAll.TabIndex = 6;
            this.btnFindAll.Text = "Search";
            this.btnFindAll.UseVisualStyleBackColor = true;
            this.btnFindAll.Click += new System.EventHandler(this.btnFindAll_Click);
            // 
            // gbNetwork
            // 
            this.gbNetwork.Controls.Add(this.btSet);
            this.gbNetwork.Controls.Add(this.tbManager);
            this.gbNetwork.Controls.Add(this.btAdd);
            this.gbNetwork.Controls.Add(this.btnFindAll);
            this.gbNetwork.Controls.Add(this.cbLicenseServer);
            this.gbNetwork.Location = new System.Drawing.Point(7, 23);
            this.gbNetwork.Margin = new System.Windows.Forms.Padding(4);
            this.gbNetwork.Name = "gbNetwork";
            this.gbNetwork.Padding = new System.Windows.Forms.Padding(4);
            this.gbNetwork.Size = new System.Drawing.Size(675, 178);
            this.gbNetwork.TabIndex = 7;
            this.gbNetwork.TabStop = false;
            this.gbNetwork.Text = "License Servers";
            // 
            // btSet
            // 
            this.btSet.Location = new System.Drawing.Point(522, 142);
            this.btSet.Name = "btSet";
            this.btSet.Size = new System.Drawing.Size(132, 29);
            this.btSet.TabIndex = 10;
            this.btSet.Text = "Save";
            this.btSet.UseVisualStyleBackColor = true;
            this.btSet.Click += new System.EventHandler(this.btSet_Click);
            // 
            // tbManager
            // 
            this.tbManager.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tbManager.HideSelection = false;
            this.tbManager.Location = new System.Drawing.Point(21, 83);
            this.tbManager.Name = "tbManager";
            this.tbManager.ReadOnly = true;
            this.tbManager.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.tbManager.Size = new System.Drawing.Size(633, 53);
            this.tbManager.TabIndex = 9;
            this.tbManager.Text = "";
            this.tbManager.WordWrap = false;
            this.tbManager.MouseClick += new System.Windows.Forms.MouseEventHandler(this.tbManager_MouseClick);
            this.tbManager.Enter += new System.EventHandler(this.tbManager_Enter);
            this.tbManager.Leave += new System.EventHandler(this.tbManager_Leave);
            // 
            // btAdd
            // 
            this.btAdd.Location = new System.Drawing.Point(21, 142);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(132, 29);
            this.btAdd.TabIndex = 8;
            this.btAdd.Text = "Add";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tBlog);
            this.groupBox1.Controls.Add(this.btUsage);
            this.groupBox1.Location = new System.Drawing.Point(7, 209);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(675, 306);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Server Log";
            // 
            // btUsage
            // 
            this.btUsage.Location = new System.Drawing.Point(522, 270);
            this.btUsage.Margin = new System.Windows.Forms.Padding(4);
            this.btUsage.Name = "btUsage";
            this.btUsage.Size = new System.Drawing.Size(132, 28);
            this.btUsage.TabIndex = 6;
            this.btUsage.Text = "Summary";
            this.btUsage.UseVisualStyleBackColor = true;
            this.btUsage.Click += new System.EventHandler(this.btUsage_Click);
            // 
            // tBlog
            // 
            this.tBlog.BackColor = System.Drawing.SystemColors.Info;
            this.tBlog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tBlog.Cursor = System.Windows.Forms.Cursors.Hand;
            this.tBlog.Font = new System.Drawing.Font("Consolas", 10.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.tBlog.HideSelection = false;
            this.tBlog.Location = new System.Drawing.Point(7, 22);
            this.tBlog.Name = "tBlog";
            this.tBlog.ReadOnly = true;
            this.tBlog.Size = new System.Drawing.Size(661, 241);
            this.tBlog.TabIndex = 10;
            this.tBlog.Text = "";
            this.tBlog.WordWrap = false;
            // 
            // FormLicenseManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(691, 528);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gbNetwork);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLicenseManager";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "License Server";
            this.Shown += new System.EventHandler(this.FormLicenseManager_Shown);
            this.gbNetwork.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
