/*
 * A modal dialog that collects network settings for a device: DHCP or a static address, plus
 * subnet, gateway, DNS and address family. The constructor fills empty or mismatched gateway, DNS
 * and subnet settings from the chosen local network adapter and saves them. Load then copies the
 * saved settings into the controls. Switching family repeats both steps. OK checks every static
 * field against the chosen family before saving the settings and closing. Callers read the results
 * through the parsed-address properties, which return null for text that does not parse.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Net.Sockets;

namespace NotionLiteBaseUtil
{
    public class ConfigureDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// FeatureFlags passed in by the caller. SetDefaultValues uses the FixedIP bit to decide
        /// whether any static-address controls are enabled.
        /// </summary>
        private FeatureFlags features;
        private System.Resources.ResourceManager locRM;

        public ConfigureDialog(FeatureFlags features)
        {
            this.features = features;
            locRM = new System.Resources.ResourceManager("NotionLiteBaseUtil.NotionLiteBaseUtilStrings", typeof(ConfigureDialog).Assembly);
            InitializeComponent();
            // Only settings are changed here, not controls. The Load handler later copies them
            // into the form.
            this.SetDefaultConfiguration();
        }

        /// <summary>
        /// Parsed again on each read, so it reflects the current text. Text that does not parse
        /// gives null.
        /// </summary>
        public IPAddress IP
        {
            get { return GetIPAddress(ipEdit.Text); }
        }

        /// <summary>
        /// Set by the caller before the dialog is shown. SetDefaultValues puts whichever one
        /// matches the saved family into the address box.
        /// </summary>
        public IPAddress IPv4
        {
            get;
            set;
        }

        public IPAddress IPv6
        {
            get;
            set;
        }

        public bool DhcpEnabled
        {
            get { return !staticIPCheck.Checked; }
        }

        public bool IsIPv6
        {
            get { return ipv6Check.Checked; }
        }

        public IPAddress DnsAddress
        {
            get { return GetIPAddress(dnsEdit.Text); }
        }

        public IPAddress GatewayAddress
        {
            get { return GetIPAddress(gatewayEdit.Text); }
        }

        public IPAddress SubnetMask
        {
            get { return GetIPAddress(subnetMaskEdit.Text); }
        }

        /// <summary>
        /// TryParse leaves address null on failure, so both paths return null for invalid text, and
        /// the caller must check for it.
        /// </summary>
        private IPAddress GetIPAddress(string input)
        {
            IPAddress address;

            if (IPAddress.TryParse(input, out address))
            {
                return address;
            }

            return address;
        }

        private void staticIPCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            this.StaticIPGroup.Enabled = this.staticIPCheck.Checked;
        }

        private bool ValidateIPEdit(TextBox edit, AddressFamily family)
        {
            IPAddress parsedIP;

            if (IPAddress.TryParse(edit.Text, out parsedIP))
            {
                if (parsedIP.AddressFamily == family)
                    return true;
            }

            return false;
        }

        private void SetDefaultValues()
        {
            // Without the FixedIP feature, the static controls are cleared and disabled, so only
            // DHCP can be chosen.
            if ((features & FeatureFlags.FixedIP) != 0)
            {
                // The saved family picks which caller-supplied address to show. If that address is
                // null, the box is left empty instead of throwing.
                ipEdit.Text = Properties.Settings.Default.IsIPv6 ? (IPv6 == null) ? "" : IPv6.ToString() : (IPv4 == null) ? "" : IPv4.ToString();
                staticIPCheck.Enabled = true;
                // The checkbox is the inverse of the saved UseDHCP, and the group's enabled state
                // follows it.
                staticIPCheck.Checked = StaticIPGroup.Enabled = !Properties.Settings.Default.UseDHCP;
                subnetMaskEdit.Text = Properties.Settings.Default.IPSubnet;
                gatewayEdit.Text = Properties.Settings.Default.IPGateway;
                dnsEdit.Text = Properties.Settings.Default.IPDns;
            }
            else
            {
                ipEdit.Text = "";
                staticIPCheck.Checked = staticIPCheck.Enabled = StaticIPGroup.Enabled = false;
            }
            // A changed value here raises ipCheck_CheckedChanged, which reruns this method. That
            // second pass assigns the same values and raises no further events.
            ipv6Check.Checked = Properties.Settings.Default.IsIPv6;
            ipv4Check.Checked = !Properties.Settings.Default.IsIPv6;
        }

        /// <summary>
        /// Only the DHCP choice, subnet, gateway, DNS and family are stored. Callers read the
        /// address itself through IP.
        /// </summary>
        private void SaveDefaultValues()
        {
            Properties.Settings.Default.UseDHCP = !staticIPCheck.Checked;
            Properties.Settings.Default.IPSubnet = subnetMaskEdit.Text;
            Properties.Settings.Default.IPGateway = gatewayEdit.Text;
            Properties.Settings.Default.IPDns = dnsEdit.Text;
            Properties.Settings.Default.IsIPv6 = ipv6Check.Checked;
            Properties.Settings.Default.Save();
        }

        private void SetDefaultConfiguration()
        {
            // Select the default network adapter
            NetworkInterface networkInterface = GetDefaultAdapter();

            // Get the adapters properties
            IPInterfaceProperties adapterProperties = networkInterface.GetIPProperties();
           
            // Depending on whether we're going to use IPVersion 4 or 6, set the IP string to the adapter's gateway IP address if it isn't already set in the settings
            AddressFamily family = Properties.Settings.Default.IsIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork;

            // A stored value is replaced when it is empty or does not parse as the current family.
            // For example, a stored IPv4 gateway is refetched after a switch to IPv6.
            if (String.IsNullOrEmpty(Properties.Settings.Default.IPGateway) || !IsMatchingAddressFamily(Properties.Settings.Default.IPGateway, family))
            {
               GatewayIPAddressInformation gateway = adapterProperties.GatewayAddresses.FirstOrDefault((g) => g.Address.AddressFamily == family);
               // Stores an empty string when the adapter has no gateway of this family.
               Properties.Settings.Default.IPGateway = (gateway != null) ? gateway.Address.ToString() : "";
            }

            // Similar to above, except we need the subnet mask, which is only available in version 4, so it's trivial to set
            if (family == AddressFamily.InterNetwork && String.IsNullOrEmpty(Properties.Settings.Default.IPSubnet))
            {
                // Only IPv4 entries carry a mask. An existing subnet setting is kept even if it
                // would not parse.
                UnicastIPAddressInformation ipv4Unicast = adapterProperties.UnicastAddresses.FirstOrDefault((u) => ((u.IPv4Mask != null) && u.Address.AddressFamily == family));
                Properties.Settings.Default.IPSubnet = (ipv4Unicast != null) ? ipv4Unicast.IPv4Mask.MapToIPv4().ToString() :  "255.255.255.0";
            }

            if (String.IsNullOrEmpty(Properties.Settings.Default.IPDns) || !IsMatchingAddressFamily(Properties.Settings.Default.IPDns, family))
            {
               IPAddress dns = adapterProperties.DnsAddresses.FirstOrDefault((d) => d.AddressFamily == family);
               Properties.Settings.Default.IPDns = (dns != null) ? dns.ToString() : "" ;
            }

            // Saved at once so the Load handler and later dialogs see the filled values.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// For adapters [A down, B up without a DNS suffix, C up with one], C is returned. For [A
        /// down, B up without a suffix], B is returned. With none up, the first adapter is
        /// returned, and with no adapters at all, null.
        /// </summary>
        private NetworkInterface GetDefaultAdapter()
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            NetworkInterface defaultAdapter = adapters.FirstOrDefault();

            foreach (NetworkInterface adapter in adapters)
            {
                IPInterfaceProperties properties = adapter.GetIPProperties();

                // Prefer interfaces that are up, and among those the first one with a DNS suffix
                if (adapter.OperationalStatus == OperationalStatus.Up)
                {
                    // Each adapter that is up overwrites the choice, so when none has a suffix,
                    // the last one up wins.
                    defaultAdapter = adapter;

                    if (!String.IsNullOrEmpty(properties.DnsSuffix))
                    {
                        return adapter;
                    }
                }
            }
            return defaultAdapter;
        }

        /// <summary>
        /// False for text that does not parse or has the other family. For example, "fe80::1"
        /// checked against InterNetwork is false.
        /// </summary>
        private bool IsMatchingAddressFamily(string field, AddressFamily family)
        {
            IPAddress address = GetIPAddress(field);
            return address != null && address.AddressFamily == family;

        }
        /// <summary>
        /// Both radio buttons are wired here. The family must be saved before
        /// SetDefaultConfiguration, which reads IsIPv6 to refetch gateway, DNS and subnet.
        /// SetDefaultValues then shows the result.
        /// </summary>
        private void ipCheck_CheckedChanged(object sender, System.EventArgs e)
        {
            subnetMaskEdit.Enabled = ipv4Check.Checked;
            Properties.Settings.Default.IsIPv6 = ipv6Check.Checked;
            Properties.Settings.Default.Save();
            SetDefaultConfiguration();
            SetDefaultValues();
        }


        /// <summary>
        /// DialogResult is set only on success, so invalid input leaves the dialog open after the
        /// message.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            AddressFamily family = (ipv4Check.Checked == true) ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6;

            // DHCP is always accepted. A static setup needs a valid address, DNS and gateway, and
            // also a subnet mask when the family is IPv4, all in the selected family.
            if(((staticIPCheck.Checked == true) && 
                (ValidateIPEdit(ipEdit,family) && 
                 ValidateIPEdit(dnsEdit,family) && 
                 ValidateIPEdit(gatewayEdit,family) &&
                 ((family == AddressFamily.InterNetworkV6) || ValidateIPEdit(subnetMaskEdit,family)))) ||
                (staticIPCheck.Checked == false))
            {
                SaveDefaultValues();
                DialogResult = DialogResult.OK;
            }
            else
            {
                MessageBox.Show(this, NotionLiteBaseUtil.LocRM.GetString("InvalidInput"),NotionLiteBaseUtil.LocRM.GetString("InvalidInputTitle"),MessageBoxButtons.OK,MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Captions come from the shared resource manager before SetDefaultValues fills the fields.
        /// </summary>
        private void ConfigureDialog_Load(object sender, EventArgs e)
        {
            System.Resources.ResourceManager LocRM = NotionLiteBaseUtil.LocRM;

            staticIPCheck.Text = LocRM.GetString("StaticIPCheck");
            StaticIPGroup.Text = LocRM.GetString("StaticIPGroup");
            ipv4Check.Text = LocRM.GetString("IPv4Check");
            ipv6Check.Text = LocRM.GetString("IPv6Check");
            ipLabel.Text = LocRM.GetString("IPLabel");
            gatewayLabel.Text = LocRM.GetString("GatewayLabel");
            dnsLabel.Text = LocRM.GetString("DNSLabel");
            subnetLabel.Text = LocRM.GetString("SubnetLabel");
            okButton.Text = LocRM.GetString("OkButton");
            cancelButton.Text = LocRM.GetString("CancelButton");

            // Update form from saved settings
            SetDefaultValues();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureDialog));
            this.staticIPCheck = new System.Windows.Forms.CheckBox();
            this.StaticIPGroup = new System.Windows.Forms.GroupBox();
            this.ipv6Check = new System.Windows.Forms.RadioButton();
            this.ipv4Check = new System.Windows.Forms.RadioButton();
            this.subnetMaskEdit = new System.Windows.Forms.TextBox();
            this.subnetLabel = new System.Windows.Forms.Label();
            this.gatewayEdit = new System.Windows.Forms.TextBox();
            this.dnsEdit = new System.Windows.Forms.TextBox();
            this.ipEdit = new System.Windows.Forms.TextBox();
            this.gatewayLabel = new System.Windows.Forms.Label();
            this.dnsLabel = new System.Windows.Forms.Label();
            this.ipLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.StaticIPGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // staticIPCheck
            // 
            this.staticIPCheck.AutoSize = true;
            this.staticIPCheck.Location = new System.Drawing.Point(12, 12);
            this.staticIPCheck.Name = "staticIPCheck";
            this.staticIPCheck.Size = new System.Drawing.Size(129, 17);
            this.staticIPCheck.TabIndex = 4;
            this.staticIPCheck.Text = "Use Static IP Address";
            this.staticIPCheck.UseVisualStyleBackColor = true;
            this.staticIPCheck.CheckedChanged += new System.EventHandler(this.staticIPCheck_CheckedChanged);
            // 
            // StaticIPGroup
            // 
            this.StaticIPGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.StaticIPGroup.Controls.Add(this.subnetMaskEdit);
            this.StaticIPGroup.Controls.Add(this.subnetLabel);
            this.StaticIPGroup.Controls.Add(this.gatewayEdit);
            this.StaticIPGroup.Controls.Add(this.dnsEdit);
            this.StaticIPGroup.Controls.Add(this.ipEdit);
            this.StaticIPGroup.Controls.Add(this.gatewayLabel);
            this.StaticIPGroup.Controls.Add(this.dnsLabel);
            this.StaticIPGroup.Controls.Add(this.ipLabel);
            this.StaticIPGroup.Enabled = false;
            this.StaticIPGroup.Location = new System.Drawing.Point(12, 47);
            this.StaticIPGroup.Name = "StaticIPGroup";
            this.StaticIPGroup.Size = new System.Drawing.Size(371, 182);
            this.StaticIPGroup.TabIndex = 5;
            this.StaticIPGroup.TabStop = false;
            this.StaticIPGroup.Text = "Static IP Settings";
            // 
            // ipv6Check
            // 
            this.ipv6Check.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ipv6Check.AutoSize = true;
            this.ipv6Check.Enabled = false;
            this.ipv6Check.Location = new System.Drawing.Point(12, 269);
            this.ipv6Check.Name = "ipv6Check";
            this.ipv6Check.Size = new System.Drawing.Size(104, 17);
            this.ipv6Check.TabIndex = 9;
            this.ipv6Check.Text = "Use IP Version 6";
            this.ipv6Check.UseVisualStyleBackColor = true;
            this.ipv6Check.Visible = false;
            this.ipv6Check.CheckedChanged += new System.EventHandler(this.ipCheck_CheckedChanged);
            // 
            // ipv4Check
            // 
            this.ipv4Check.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.ipv4Check.AutoSize = true;
            this.ipv4Check.Checked = true;
            this.ipv4Check.Location = new System.Drawing.Point(12, 250);
            this.ipv4Check.Name = "ipv4Check";
            this.ipv4Check.Size = new System.Drawing.Size(104, 17);
            this.ipv4Check.TabIndex = 8;
            this.ipv4Check.TabStop = true;
            this.ipv4Check.Text = "Use IP Version 4";
            this.ipv4Check.UseVisualStyleBackColor = true;
            this.ipv4Check.Visible = false;
            this.ipv4Check.CheckedChanged += new System.EventHandler(this.ipCheck_CheckedChanged);
            // 
            // subnetMaskEdit
            // 
            this.subnetMaskEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.subnetMaskEdit.Location = new System.Drawing.Point(136, 120);
            this.subnetMaskEdit.Name = "subnetMaskEdit";
            this.subnetMaskEdit.Size = new System.Drawing.Size(182, 20);
            this.subnetMaskEdit.TabIndex = 7;
            // 
            // subnetLabel
            // 
            this.subnetLabel.AutoSize = true;
            this.subnetLabel.Location = new System.Drawing.Point(51, 123);
            this.subnetLabel.Name = "subnetLabel";
            this.subnetLabel.Size = new System.Drawing.Size(70, 13);
            this.subnetLabel.TabIndex = 6;
            this.subnetLabel.Text = "Subnet Mask";
            // 
            // gatewayEdit
            // 
            this.gatewayEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gatewayEdit.Location = new System.Drawing.Point(136, 92);
            this.gatewayEdit.Name = "gatewayEdit";
            this.gatewayEdit.Size = new System.Drawing.Size(182, 20);
            this.gatewayEdit.TabIndex = 5;
            // 
            // dnsEdit
            // 
            this.dnsEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dnsEdit.Location = new System.Drawing.Point(136, 64);
            this.dnsEdit.Name = "dnsEdit";
            this.dnsEdit.Size = new System.Drawing.Size(182, 20);
            this.dnsEdit.TabIndex = 4;
            // 
            // ipEdit
            // 
            this.ipEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ipEdit.Location = new System.Drawing.Point(136, 36);
            this.ipEdit.Name = "ipEdit";
            this.ipEdit.Size = new System.Drawing.Size(182, 20);
            this.ipEdit.TabIndex = 3;
            // 
            // gatewayLabel
            // 
            this.gatewayLabel.AutoSize = true;
            this.gatewayLabel.Location = new System.Drawing.Point(35, 95);
            this.gatewayLabel.Name = "gatewayLabel";
            this.gatewayLabel.Size = new System.Drawing.Size(86, 13);
            this.gatewayLabel.TabIndex = 2;
            this.gatewayLabel.Text = "Default Gateway";
            // 
            // dnsLabel
            // 
            this.dnsLabel.AutoSize = true;
            this.dnsLabel.Location = new System.Drawing.Point(54, 67);
            this.dnsLabel.Name = "dnsLabel";
            this.dnsLabel.Size = new System.Drawing.Size(67, 13);
            this.dnsLabel.TabIndex = 1;
            this.dnsLabel.Text = "Primary DNS";
            // 
            // ipLabel
            // 
            this.ipLabel.AutoSize = true;
            this.ipLabel.Location = new System.Drawing.Point(63, 39);
            this.ipLabel.Name = "ipLabel";
            this.ipLabel.Size = new System.Drawing.Size(58, 13);
            this.ipLabel.TabIndex = 0;
            this.ipLabel.Text = "IP Address";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(193, 263);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(109, 23);
            this.okButton.TabIndex = 6;
            this.okButton.Text = "&Apply Settings";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(308, 263);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 7;
            this.cancelButton.Text = "&Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // ConfigureDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(395, 298);
            this.ControlBox = false;
            this.Controls.Add(this.ipv6Check);
            this.Controls.Add(this.ipv4Check);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.StaticIPGroup);
            this.Controls.Add(this.staticIPCheck);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ConfigureDialog";
            this.ShowInTaskbar = false;
            this.Text = "Base Configuration";
            this.Load += new System.EventHandler(this.ConfigureDialog_Load);
            this.StaticIPGroup.ResumeLayout(false);
            this.StaticIPGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TextBox gatewayEdit;
        private System.Windows.Forms.TextBox dnsEdit;
        private System.Windows.Forms.TextBox ipEdit;
        private System.Windows.Forms.Label gatewayLabel;
        private System.Windows.Forms.Label dnsLabel;
        private System.Windows.Forms.Label ipLabel;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox subnetMaskEdit;
        private System.Windows.Forms.Label subnetLabel;
        private System.Windows.Forms.RadioButton ipv6Check;
        private System.Windows.Forms.RadioButton ipv4Check;
        internal System.Windows.Forms.CheckBox staticIPCheck;
        internal System.Windows.Forms.GroupBox StaticIPGroup;
    }
}
