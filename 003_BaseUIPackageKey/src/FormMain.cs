/*
 * Shows what a connected security key holds and lets the user apply an upgrade code to it. Refresh
 * reads the key in one session, fills the labels and rebuilds toolsetDataSet, and the grid shows
 * that table through the binding source. MonitorSecurityKey exists from Load until FormClosed and
 * re-runs Refresh on device-change messages. The Upgrade button walks through the steps in order.
 * It opens a code-entry panel, previews the code's contents through ShowKeyDetails, asks for
 * acceptance, writes the upgrade and then refreshes from the key. Failed attempts count down
 * m_UpgradeCount until the form closes, and Copy puts a text report of the current labels and rows
 * on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;

using Obnofen.Pospac.Engine.Invoke;
using Obnofen.Pospac.Key.Core;
using Obnofen.Pospac.Key.Toolsets;


namespace Obnofen.Pospac.UI.Key
{
    public class FormMain : Form
    {
        /// <summary>
        /// The constructor registers this filter with the application's message loop, so messages
        /// pass through PreFilterMessage before they are dispatched. Dispose unregisters it.
        /// </summary>
        private sealed class MonitorSecurityKey : IMessageFilter, IDisposable
        {
            /// <summary>
            /// 537 is the Windows device-change notification message number.
            /// </summary>
            const int WM_DEVICECHANGE = 537;
            const int DBT_DEVICEARRIVAL = 32768;
            FormMain m_Form;

            public MonitorSecurityKey(FormMain form)
            {
                m_Form = form;

                Application.AddMessageFilter(this);
            }

            public void Dispose()
            {
                Application.RemoveMessageFilter(this);
            }

            /// <summary>
            /// Any device-change message, whatever its event type, triggers a full re-read of the
            /// key. Returning false lets the message continue to normal dispatch.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg == WM_DEVICECHANGE)
                {
                    // Refresh runs synchronously inside the message loop, so the key read and the
                    // wait cursor hold the UI thread until it finishes.
                    m_Form.Refresh(this, EventArgs.Empty);
                }
                return false;
            }
        }

        private IContainer components;
        private GroupBox groupBox1;
        private DataGridView dataGridView1;
        private BindingSource toolSetTableBindingSource;
        private ToolsetDataSet toolsetDataSet;
        private Button buttonUpgrade;
        private Button buttonClose;
        private Button buttonCopy;
        private Panel panel1;
        private Label labelExpiry;
        private Label label6;
        private Label labelProduct;
        private Label labelProductLabel;
        private Label labelToolsets;
        private Label labelVersion;
        private Label label3;
        private Label labelSerialNumber1;
        private Label label1;
        private Panel panel2;
        private Label labelSerialNumber2;
        private Label label4;
        private TextBox textBoxUpgradeCode;
        private Label labelEnterUpgrade;
        private Label label8;
        private Label label2;
        private DataGridViewTextBoxColumn iDDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn statusDataGridViewTextBoxColumn;

        /// <summary>
        /// Created in FormMain_Load after the first Refresh, then disposed and nulled in
        /// FormMain_FormClosed so the filter does not outlive the form.
        /// </summary>
        private MonitorSecurityKey m_MonitorSecurityKey;
        /// <summary>
        /// Holds the grid's designer text color, so it can be restored after the code-entry page
        /// grays the grid.
        /// </summary>
        private Color dataGridViewForeColor;

        /// <summary>
        /// When false, the product row shows a status (Ok, Expired or Blank) instead of the product
        /// type name. It is set through ProductTypeVisible.
        /// </summary>
        private bool m_ProductTypeVisible = true;
        /// <summary>
        /// Counts the remaining upgrade attempts, and each failed attempt decrements it before the
        /// test. Starting at 3, failures leave 2, then 1, then 0, and the third failure closes the
        /// form.
        /// </summary>
        private int m_UpgradeCount = 3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and applies their localized text and layout from resources. panel2
        /// starts on the form itself, and the constructor moves it into groupBox1.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
            this.groupBox1 = new GroupBox();
            this.dataGridView1 = new DataGridView();
            this.iDDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.nameDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.statusDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.toolSetTableBindingSource = new BindingSource(this.components);
            this.toolsetDataSet = new ToolsetDataSet();
            this.panel1 = new Panel();
            this.labelExpiry = new Label();
            this.label6 = new Label();
            this.labelProduct = new Label();
            this.labelProductLabel = new Label();
            this.labelToolsets = new Label();
            this.labelVersion = new Label();
            this.label3 = new Label();
            this.labelSerialNumber1 = new Label();
            this.label1 = new Label();
            this.buttonUpgrade = new Button();
            this.buttonClose = new Button();
            this.buttonCopy = new Button();
            this.panel2 = new Panel();
            this.label8 = new Label();
            this.labelSerialNumber2 = new Label();
            this.label4 = new Label();
            this.textBoxUpgradeCode = new TextBox();
            this.labelEnterUpgrade = new Label();
            this.label2 = new Label();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.dataGridView1)).BeginInit();
            ((ISupportInitialize)(this.toolSetTableBindingSource)).BeginInit();
            ((ISupportInitialize)(this.toolsetDataSet)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dataGridView1);
            this.groupBox1.Controls.Add(this.panel1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AutoGenerateColumns = false;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
                this.iDDataGridViewTextBoxColumn,
                this.nameDataGridViewTextBoxColumn,
                this.statusDataGridViewTextBoxColumn});
            this.dataGridView1.DataSource = this.toolSetTableBindingSource;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            // 
            // iDDataGridViewTextBoxColumn
            // 
            this.iDDataGridViewTextBoxColumn.DataPropertyName = "ID";
            this.iDDataGridViewTextBoxColumn.FillWeight = 50F;
            resources.ApplyResources(this.iDDataGridViewTextBoxColumn, "iDDataGridViewTextBoxColumn");
            this.iDDataGridViewTextBoxColumn.Name = "iDDataGridViewTextBoxColumn";
            this.iDDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // nameDataGridViewTextBoxColumn
            // 
            this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
            resources.ApplyResources(this.nameDataGridViewTextBoxColumn, "nameDataGridViewTextBoxColumn");
            this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
            this.nameDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // statusDataGridViewTextBoxColumn
            // 
            this.statusDataGridViewTextBoxColumn.DataPropertyName = "Status";
            this.statusDataGridViewTextBoxColumn.FillWeight = 60F;
            resources.ApplyResources(this.statusDataGridViewTextBoxColumn, "statusDataGridViewTextBoxColumn");
            this.statusDataGridViewTextBoxColumn.Name = "statusDataGridViewTextBoxColumn";
            this.statusDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // toolSetTableBindingSource
            // 
            this.toolSetTableBindingSource.DataMember = "ToolSetTable";
            this.toolSetTableBindingSource.DataSource = this.toolsetDataSet;
            // 
            // toolsetDataSet
            // 
            this.toolsetDataSet.DataSetName = "ToolsetDataSet";
            this.toolsetDataSet.SchemaSerializationMode = SchemaSerializationMode.IncludeSchema;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelExpiry);
            this.panel1.Controls.Add(this.label6);
            this.panel1.Controls.Add(this.labelProduct);
            this.panel1.Controls.Add(this.labelProductLabel);
            this.panel1.Controls.Add(this.labelToolsets);
            this.panel1.Controls.Add(this.labelVersion);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.labelSerialNumber1);
            this.panel1.Controls.Add(this.label1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // labelExpiry
            // 
            resources.ApplyResources(this.labelExpiry, "labelExpiry");
            this.labelExpiry.Name = "labelExpiry";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // labelProduct
            // 
            resources.ApplyResources(this.labelProduct, "labelProduct");
            this.labelProduct.Name = "labelProduct";
            // 
            // labelProductLabel
            // 
            resources.ApplyResources(this.labelProductLabel, "labelProductLabel");
            this.labelProductLabel.Name = "labelProductLabel";
            // 
            // labelToolsets
            // 
            resources.ApplyResources(this.labelToolsets, "labelToolsets");
            this.labelToolsets.Name = "labelToolsets";
            // 
            // labelVersion
            // 
            resources.ApplyResources(this.labelVersion, "labelVersion");
            this.labelVersion.Name = "labelVersion";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // labelSerialNumber1
            // 
            resources.ApplyResources(this.labelSerialNumber1, "labelSerialNumber1");
            this.labelSerialNumber1.Name = "labelSerialNumber1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonUpgrade
            // 
            resources.ApplyResources(this.buttonUpgrade, "buttonUpgrade");
            this.buttonUpgrade.Name = "buttonUpgrade";
            this.buttonUpgrade.UseVisualStyleBackColor = true;
            this.buttonUpgrade.Click += new EventHandler(this.buttonUpgrade_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // buttonCopy
            // 
            resources.ApplyResources(this.buttonCopy, "buttonCopy");
            this.buttonCopy.Name = "buttonCopy";
            this.buttonCopy.UseVisualStyleBackColor = true;
            this.buttonCopy.Click += new EventHandler(this.buttonCopy_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.label8);
            this.panel2.Controls.Add(this.labelSerialNumber2);
            this.panel2.Controls.Add(this.label4);
            this.panel2.Controls.Add(this.textBoxUpgradeCode);
            this.panel2.Controls.Add(this.labelEnterUpgrade);
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Name = "panel2";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // labelSerialNumber2
            // 
            resources.ApplyResources(this.labelSerialNumber2, "labelSerialNumber2");
            this.labelSerialNumber2.Name = "labelSerialNumber2";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // textBoxUpgradeCode
            // 
            resources.ApplyResources(this.textBoxUpgradeCode, "textBoxUpgradeCode");
            this.textBoxUpgradeCode.Name = "textBoxUpgradeCode";
            this.textBoxUpgradeCode.TextChanged += new EventHandler(this.textBoxUpgradeCode_TextChanged);
            // 
            // labelEnterUpgrade
            // 
            resources.ApplyResources(this.labelEnterUpgrade, "labelEnterUpgrade");
            this.labelEnterUpgrade.Name = "labelEnterUpgrade";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // FormMain
            // 
            this.AcceptButton = this.buttonUpgrade;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.CausesValidation = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.buttonCopy);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonUpgrade);
            this.Controls.Add(this.groupBox1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMain";
            this.Load += new EventHandler(this.FormMain_Load);
            this.FormClosed += new FormClosedEventHandler(this.FormMain_FormClosed);
            this.groupBox1.ResumeLayout(false);
            ((ISupportInitialize)(this.dataGridView1)).EndInit();
            ((ISupportInitialize)(this.toolSetTableBindingSource)).EndInit();
            ((ISupportInitialize)(this.toolsetDataSet)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Reparents panel2 into groupBox1 and stacks it over panel1, so the summary and code-entry
        /// pages swap in the same space by toggling Visible.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();

            Controls.Remove(panel2); // Remove from this form
            groupBox1.Controls.Add(panel2); // Controls added at the last of the list just "behind" the control above it (in groupBox1)

            // The client area ends at label2's bottom: the caption height and two fixed frame
            // borders are added on top. For example, label2 Top 300 and Height 13, with caption 23
            // and border 3, gives 342.
            Height = label2.Top + label2.Height + SystemInformation.CaptionHeight + SystemInformation.FixedFrameBorderSize.Height * 2;

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            label2.Text = version.ToString(2);

            panel2.Location = panel1.Location; // Add upgrade panel in same location as original panel

            // Captured before any code changes the grid's color.
            dataGridViewForeColor = dataGridView1.ForeColor;
            dataGridView1.ColumnHeadersBorderStyle = ProperColumnHeadersBorderStyle;
        }

        /// <summary>
        /// Uses no header borders when the system message-box font is Segoe UI, and raised borders
        /// otherwise.
        /// </summary>
        private static DataGridViewHeaderBorderStyle ProperColumnHeadersBorderStyle
        {
            get
            {
                return (SystemFonts.MessageBoxFont.Name == "Segoe UI") ?
                    DataGridViewHeaderBorderStyle.None : DataGridViewHeaderBorderStyle.Raised;
            }
        }

        /// <summary>
        /// The key is read first, and only then does monitoring start, so later device-change
        /// messages re-read it.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Refresh(sender, e);

            m_MonitorSecurityKey = new MonitorSecurityKey(this);
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_MonitorSecurityKey != null)
            {
                m_MonitorSecurityKey.Dispose();
                m_MonitorSecurityKey = null;
            }
        }

        /// <summary>
        /// Stores the flag and, once the label's handle exists, updates the caption at once. A
        /// visible flag restores the resourced caption; a hidden one switches to the status
        /// caption. Before creation only the flag is stored, and Refresh applies the status
        /// caption.
        /// </summary>
        public void ProductTypeVisible(bool visible)
        {
            m_ProductTypeVisible = visible;

            if (Created && labelProductLabel.Created)
            {
                if (visible)
                {
                    // ApplyResources re-applies every resourced property of the label, not only
                    // its text.
                    ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
                    resources.ApplyResources(this.labelProductLabel, "labelProductLabel");
                }
                else
                    labelProductLabel.Text = AssemblyContext.GetResourceString("FormMain.StatusLabel");
            }
        }

        /// <summary>
        /// Has the EventHandler signature, so the message filter and the button handler can call it
        /// directly. All key values come from a single SecurityKey session, and the display is
        /// built from them after the session is disposed.
        /// </summary>
        private void Refresh(object sender, EventArgs e)
        {
            int serialNumber,
                mask;
            bool demoStatus;
            DateTime expiry;
            TimeSpan grace;
            SecurityKey.product_type productType;
            string version;

            ToolsetCollection toolsets = new ToolsetCollection();

            // Cleared before the key is opened, so the grid is empty if the key read throws.
            toolsetDataSet.ToolsetTable.Clear();

            if (!m_ProductTypeVisible)
                labelProductLabel.Text = AssemblyContext.GetResourceString("FormMain.StatusLabel");

            try
            {
                // The finally block restores the default cursor even when a key call throws.
                Cursor.Current = Cursors.WaitCursor;
                using (SecurityKey securityKey = new SecurityKey())
                {
                    securityKey.InspectKey();

                    securityKey.GetObnofenSerNum(out serialNumber);
                    securityKey.GetExpiryDateTime(out expiry, out grace, out demoStatus, out productType);
                    securityKey.GetVersion(out version);

                    // Toolsets are read with an unknown customer type.
                    toolsets = ToolsetManager.ReadToolsets(securityKey, new CustomerType(CustomerType.Customer.Unknown));                    
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            // A serial number of zero or less shows the blank resource text. The code-entry panel
            // mirrors the same text.
            if (serialNumber > 0)
                labelSerialNumber1.Text = serialNumber.ToString();
            else
                labelSerialNumber1.Text = AssemblyContext.GetResourceString("FormMain.Blank");

            labelSerialNumber2.Text = labelSerialNumber1.Text;

            labelVersion.Text = version;

            // Product-type mode converts the key's type through the ProductType converter. Status
            // mode shows Expired only when both the key and the toolset collection report demo.
            // For example, key demo true with collection demo false gives Ok. A missing serial
            // number gives Blank.
            if (m_ProductTypeVisible == true)
            {
                var productConverter = TypeDescriptor.GetConverter(typeof(ProductType));
                labelProduct.Text = productConverter.ConvertToString(productType);
            }
            else
            {
                if (serialNumber > 0)
                {
                    if (demoStatus == true && toolsets.DemoStatus() == true)
                        labelProduct.Text = AssemblyContext.GetResourceString("FormMain.Expired");
                    else
                        labelProduct.Text = AssemblyContext.GetResourceString("FormMain.Ok");
                }
                else
                    labelProduct.Text = AssemblyContext.GetResourceString("FormMain.Blank");
            }

            // A date shows only when it is above ExpiryDate.MinValue and the collection is demo.
            // Otherwise Expiry_None shows, even if the key stores a date.
            if ((expiry > ExpiryDate.MinValue) && (toolsets.DemoStatus() == true))
                labelExpiry.Text = expiry.ToShortDateString();
            else
                labelExpiry.Text = AssemblyContext.GetResourceString("Expiry_None");

            // One row per toolset. Non-demo toolsets read as full working. Demo toolsets read
            // Expired when the key's demo flag is set, and Demo otherwise.
            foreach (Toolset toolset in toolsets)
            {
                ToolsetDataSet.ToolsetTableRow row = toolsetDataSet.ToolsetTable.NewToolsetTableRow();
                row.ID = toolset.PartNumber;
                row.Name = toolset.Name;
                if (toolset.DemoStatus)
                    row.Status = AssemblyContext.GetResourceString(demoStatus ? "Toolset_Expired" : "Toolset_Demo");
                else
                    row.Status = AssemblyContext.GetResourceString("Toolset_FullWorking");

                toolsetDataSet.ToolsetTable.AddToolsetTableRow(row);
            }
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Panel visibility decides which step runs. From the summary page, a click opens code
        /// entry. From code entry, a click previews the code, asks for acceptance and writes the
        /// upgrade, all within the same click.
        /// </summary>
        private void buttonUpgrade_Click(object sender, EventArgs e)
        {
            // Toggle between upgrade page and display page

            // Show upgrade information page
            if (panel1.Visible == true)
            {
                // panel2 is still hidden here, so the TextChanged handler skips the button; that
                // is why the button is disabled explicitly below.
                textBoxUpgradeCode.Text = String.Empty;

                // panel2 is shown before Focus because a control inside a hidden panel cannot take
                // focus.
                panel2.Visible = true;
                textBoxUpgradeCode.Focus();

                panel1.Visible = false;

                // The group box caption takes the prompt text from the code-entry panel.
                groupBox1.Text = labelEnterUpgrade.Text;
                buttonUpgrade.Text = AssemblyContext.GetResourceString("ButtonNextText");
                buttonUpgrade.Enabled = false;

                buttonCopy.Enabled = false;

                // The grid is deselected and grayed while a code is typed.
                dataGridView1.ClearSelection();
                dataGridView1.Enabled = false;
                dataGridView1.ForeColor = Color.Gray; // Because Window XP doesn't fade (disable) datagridview
            }
            // Show summary information page
            else if (panel2.Visible == true)
            {
                // Dashes are stripped so the code can be typed in groups. A zero result means the
                // labels and grid now show what the code would install, not what the key holds.
                if (ShowKeyDetails(textBoxUpgradeCode.Text.Replace("-", "")) == 0)
                {
                    // Show summary page
                    dataGridView1.Enabled = true;
                    dataGridView1.ForeColor = dataGridViewForeColor; // Because Window XP doesn't fade (disable) datagridview

                    buttonUpgrade.Enabled = true;
                    buttonUpgrade.Text = AssemblyContext.GetResourceString("ButtonAcceptText");
                    groupBox1.Text = AssemblyContext.GetResourceString("GroupboxSummaryText");

                    panel1.Visible = true;
                    panel2.Visible = false;

                    // Prompt for license acceptance
                    DialogResult dialog = VceMessageBox.Show(this,
                        AssemblyContext.GetResourceString("AcceptLicensePrompt"),
                        AssemblyContext.GetResourceString("AcceptLicensePromptTitle"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    // Accept upgrade
                    if (dialog == DialogResult.Yes)
                    {
                        // Stays -1 when the code does not parse as valid, so that case reaches the
                        // default branch with -1 in its message.
                        int errorCode = -1;

                        // temporarily change the text for buttonAccept (short time)
                        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
                        // Restores the designer captions for the button and group box before the
                        // blocking key write. The following event pump lets them repaint.
                        resources.ApplyResources(this.buttonUpgrade, "buttonUpgrade");
                        resources.ApplyResources(this.groupBox1, "groupBox1");

                        // Force refresh
                        Application.DoEvents();

                        // Opens a new key session, separate from the preview's, and parses the
                        // code again from the text box.
                        using (SecurityKey securityKey = new SecurityKey())
                        {
                            LicenseKeyCode licenseCode = new LicenseKeyCode(textBoxUpgradeCode.Text.Replace("-", ""));
                            if (licenseCode.IsValid == true)
                                errorCode = licenseCode.UpgradeKey(securityKey);
                        }

                        buttonCopy.Enabled = true;

                        // Runs after every write attempt, replacing the preview with the key's
                        // actual contents.
                        Refresh(sender, e);

                        if (errorCode == 0)
                        {
                            VceMessageBox.Show(this, AssemblyContext.GetResourceString("UpgradeSuccessMessage"),
                               AssemblyContext.GetResourceString("UpgradeSuccessTitle"),
                               MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            // SpecificERROR Codes
                            switch (errorCode)
                            {
                                case 15: // POSLocus key is not the POS serial number.
                                    ShowUpgradeError(AssemblyContext.GetResourceString("SerialNumberNotMatch"));
                                    break;
                                case 122: // Expired
                                    DateTime expiry;
                                    TimeSpan grace;
                                    bool demoStatus;
                                    int errorCodeExpiry;

                                    SecurityKey.product_type productType;
                                    // For this code the key is read again to get its expiry. The
                                    // detailed message is used only if that read returns 0 and the
                                    // key reports demo status.
                                    using (SecurityKey securityKey = new SecurityKey())
                                    {
                                        securityKey.InspectKey();
                                        errorCodeExpiry = securityKey.GetExpiryDateTime(out expiry, out grace, out demoStatus, out productType);
                                    }
                                    if (errorCodeExpiry == 0 && demoStatus != false)
                                        ShowUpgradeError(String.Format(AssemblyContext.GetResourceString("LicenseHasExpiredDetails"), expiry));
                                    else
                                        ShowUpgradeError(AssemblyContext.GetResourceString("LicenseHasExpired"));

                                    break;
                                case 121: // Expired
                                    ShowUpgradeError(AssemblyContext.GetResourceString("LicenseHasExpired"));
                                    break;

                                default:
                                    ShowUpgradeError(String.Format(AssemblyContext.GetResourceString("UpgradeFailureDetails"), errorCode));
                                    break;
                            }

                            // Each failed write uses up one attempt, and the form closes when the
                            // count reaches zero.
                            if (--m_UpgradeCount <= 0)
                                Close();
                        }
                    }
                    else
                        Close();
                }
                else // Fails to get the key details 
                {
                    // pop up error/error message, return to original screen
                    if (--m_UpgradeCount <= 0)
                        Close();
                    
                        // restore the form back   
                        dataGridView1.Enabled = true;
                        // The restore steps still run after Close when attempts are used up.
                        dataGridView1.ForeColor = dataGridViewForeColor;

                        buttonUpgrade.Enabled = true;


                        // Puts back the designer captions and the summary page, then Refresh
                        // replaces the emptied preview grid with the key's contents.
                        ComponentResourceManager resources = new ComponentResourceManager(typeof(FormMain));
                        resources.ApplyResources(this.buttonUpgrade, "buttonUpgrade");
                        resources.ApplyResources(this.groupBox1, "groupBox1");

                        panel1.Visible = true;
                        panel2.Visible = false;

                        buttonCopy.Enabled = true;

                        // refresh summary page
                        Refresh(sender, e);
                }
            }
        }

        /// <summary>
        /// Used by both the preview and the write steps, with a shared failure title and a warning
        /// icon.
        /// </summary>
        private void ShowUpgradeError(string message)
        {
            VceMessageBox.Show(this, message,
                AssemblyContext.GetResourceString("UpgradeFailureTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Validates the code's format, reads the key's serial number, and decodes the code's
        /// expiry, serial number and product type against the key. It then requires the serial
        /// numbers to match and a demo expiry not to be past, and only then writes the preview into
        /// the labels and grid. It returns 0 on success or an error code. Non-zero codes from
        /// GetExpiryInfo other than KEY_ERROR and 121 return without a message.
        /// </summary>
        private int ShowKeyDetails(string password)
        {
            int errorCode,
                serialNumberDecoded = 0,
                serialNumberKey = 0;
            // This is never assigned after initialization, so demo toolsets in the preview always
            // read Demo.
            bool demoStatus = false;

            // Cleared up front, so every failure return leaves the grid empty until the caller
            // refreshes.
            toolsetDataSet.ToolsetTable.Clear();

            DateTime expiry;
            SecurityKey.product_type productType;
            ToolsetCollection toolsets;

            LicenseKeyCode licenseCode = new LicenseKeyCode(password);
            // A code that fails to parse is rejected before the key is opened.
            if (licenseCode == null || licenseCode.IsValid == false)
            {
                ShowUpgradeError(AssemblyContext.GetResourceString("LicenseNotValid"));
                return (int)SecurityKey.error_code.KEY_ERROR;
            }

            using (SecurityKey securityKey = new SecurityKey())
            {
                // The product type read here is overwritten by the value decoded from the code
                // below.
                securityKey.InspectKey(out productType);

                errorCode = securityKey.GetObnofenSerNum(out serialNumberKey);
                if (errorCode != (int)SecurityKey.error_code.NO_ERROR)
                {
                    ShowUpgradeError(AssemblyContext.GetResourceString("SerialNumberCannotRead"));
                    return errorCode;
                }

                // Expiry, serial number and product type come from the code, decoded with the open
                // key session.
                errorCode = licenseCode.GetExpiryInfo(securityKey, out expiry, out serialNumberDecoded, out productType);
            }

            if(errorCode != 0)
            {
                if (errorCode == (int)SecurityKey.error_code.KEY_ERROR)
                {
                    ShowUpgradeError(AssemblyContext.GetResourceString("SerialNumberInvalid"));
                    return errorCode;
                }
                else if (errorCode == 121)
                {
                    ShowUpgradeError(AssemblyContext.GetResourceString("ExpiryDateInvalid"));
                    return errorCode;
                
                }
                return errorCode;
            }

            // For example, a key holding 1234 and a code for 5678 shows a message naming 5678 and
            // returns INVALID_PASSWORD.
            if (serialNumberKey != serialNumberDecoded)
            {
                ShowUpgradeError(String.Format(AssemblyContext.GetResourceString("SerialNumberNotMatchDetails"), serialNumberDecoded));

                return (int)SecurityKey.error_code.INVALID_PASSWORD;
            }

			toolsets = licenseCode.Toolsets;
            // A demo code whose expiry is already past is rejected with 122 before anything is
            // shown. A non-demo code shows Expiry_None.
            if ((expiry > ExpiryDate.MinValue) && (toolsets.DemoStatus() == true))
            {
                if (expiry < DateTime.Now)
                {
                    ShowUpgradeError(AssemblyContext.GetResourceString("LicenseHasExpired"));
                    return 122;
                }
                else
                    labelExpiry.Text = expiry.ToShortDateString();
            }
            else
                labelExpiry.Text = AssemblyContext.GetResourceString("Expiry_None");

            // The key's serial number, which equals the decoded one after the check above.
            labelSerialNumber1.Text = serialNumberKey.ToString();
            labelSerialNumber2.Text = labelSerialNumber1.Text;

            var productConverter = TypeDescriptor.GetConverter(typeof(ProductType));
            labelProduct.Text = productConverter.ConvertToString(productType);

            labelVersion.Text = licenseCode.Version;

            // Toolsets without a part number are numbered in order: the ExtraOptionsName text
            // followed by 1, then 2, and so on.
            int extraOptionCount = 0;
            foreach (Toolset toolset in toolsets)
            {
                ToolsetDataSet.ToolsetTableRow row = toolsetDataSet.ToolsetTable.NewToolsetTableRow();
                if (String.IsNullOrEmpty(toolset.PartNumber))
                    row.ID = String.Concat(AssemblyContext.GetResourceString("ExtraOptionsName"), ++extraOptionCount);
                else
                    row.ID = toolset.PartNumber;

                row.Name = toolset.Name;

                if (toolset.DemoStatus)
                    row.Status = AssemblyContext.GetResourceString(demoStatus ? "Toolset_Expired" : "Toolset_Demo");
                else
                    row.Status = AssemblyContext.GetResourceString("Toolset_FullWorking");

                toolsetDataSet.ToolsetTable.AddToolsetTableRow(row);
            }

            return (int)SecurityKey.error_code.NO_ERROR;
        }

        /// <summary>
        /// The button tracks whether the box is empty only while the box is visible. Changes made
        /// while panel2 is hidden leave the button alone.
        /// </summary>
        private void textBoxUpgradeCode_TextChanged(object sender, EventArgs e)
        {
            if (textBoxUpgradeCode.Visible == true)
                buttonUpgrade.Enabled = !String.IsNullOrEmpty(textBoxUpgradeCode.Text);
        }

        /// <summary>
        /// Reads the product type fresh from the key, builds a fixed-width text report from the
        /// current labels and grid rows, and places it on the clipboard.
        /// </summary>
        private void buttonCopy_Click(object sender, EventArgs e)
        {
            string productType;
            using (SecurityKey securityKey = new SecurityKey())
            {
                SecurityKey.product_type key_product_type = SecurityKey.product_type.pt_None;
                int error = securityKey.InspectKey();
                // INITIAL_VERSION counts as success with no product type. Any other error puts its
                // numeric code on the Product Type line.
                if (error == (int)SecurityKey.error_code.NO_ERROR)
                {
                    bool demo;
                    System.DateTime expDate;
                    System.TimeSpan timeLeft;
                    securityKey.GetExpiryDateTime(out expDate, out timeLeft, out demo, out key_product_type);
                }
                else if (error == (int)SecurityKey.error_code.INITIAL_VERSION)
                {
                    // Special gathering of info for POSLocus initial version
                    error = (int)SecurityKey.error_code.NO_ERROR;
                    key_product_type = SecurityKey.product_type.pt_None;
                }

                // Special management of error for this info screen: Initial version of POSLocus is not an error for this screen.
                if (error == (int)SecurityKey.error_code.NO_ERROR)
                {
                    var productConverter = TypeDescriptor.GetConverter(typeof(ProductType));
                    productType = productConverter.ConvertToString(key_product_type);
                }
                else
                    productType = error.ToString();
            }

            StringBuilder text = new StringBuilder();

            // The company name is left-aligned in 40 columns, followed by the current local time.
            text.AppendFormat("{0,-40}{1}", Application.CompanyName, DateTime.Now.ToString());
            text.AppendLine();
            text.AppendLine();

            text.AppendLine("POSPac License Summary");
            text.AppendLine("----------------------");
            text.AppendLine("Serial Number  : " + labelSerialNumber1.Text);
            text.AppendLine("Product Type   : " + productType);
            text.AppendLine("POSPac Version : " + labelVersion.Text);
            text.AppendLine("Expiry         : " + labelExpiry.Text);
            text.AppendLine();
            text.AppendLine("Product License(s)");
            text.AppendLine(new String('-', 70));
            text.AppendLine();

            // Rows come from the current table, so after a preview they reflect whatever Refresh
            // or ShowKeyDetails last wrote.
            foreach (ToolsetDataSet.ToolsetTableRow row in toolsetDataSet.ToolsetTable)
            {
                // ID and Status are each left-aligned in 14 columns, and the name follows
                // unpadded. An ID of "ABC" takes 11 padding spaces plus the separator.
                text.AppendFormat(CultureInfo.CurrentUICulture, "{0,-14} {1,-14} {2}", row.ID, row.Status, row.Name);
                text.AppendLine();
            }

            text.AppendLine();
            text.AppendLine(new String('-', 70));

            text.AppendLine("Note: xx is either 67, 68, 69 or 70.");
            text.AppendLine("POSPac License Summary End.");

            // Clipboard.SetText throws ExternalException when the clipboard cannot be opened; a
            // message box is shown instead.
            try
            {
                Clipboard.SetText(text.ToString());
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                VceMessageBox.Show(this, "Clipboard is being used by another process. Cannot copy information",
                    "Clipboard Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }
    }
}
