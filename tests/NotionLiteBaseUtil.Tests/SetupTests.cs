/*
 * Runs a set-up through the main form's Set-up command against one played unit. It checks that a
 * static address is found by the next search and that bad static input is refused before anything
 * is sent. It also checks that DHCP leaves the unit's address alone, and that a command no unit
 * answers ends in failure. Each test first searches, then selects the unit's MAC row before
 * opening the configuration dialog.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NotionLiteBaseUtil.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Host name, MAC, IPv4 address and flags of the one unit played; flags 3 include Lite, so
        /// searches list it.
        /// </summary>
        private const string Unit = "IMC_1001,02:00:00:00:10:01,10.30.30.11,3";

        /// <summary>
        /// Searches, selects the unit's MAC row and clicks Set-up, as a user does.
        /// </summary>
        private static ConfigureDialog OpenSetup(RunningProgram program)
        {
            Assert.Equal("Search completed", program.StatusAfterSearch());
            TreeView tree = RunningProgram.Field<TreeView>(program.MainForm, "devicesTreeView");
            program.Ui(() => tree.SelectedNode = tree.Nodes["root"].Nodes[0].Nodes["mac"]);
            program.Click(program.MainForm, "setupToolStripMenuItem");
            return (ConfigureDialog)program.WaitForWindow(form => form is ConfigureDialog);
        }

        private static void Fill(RunningProgram program, ConfigureDialog dialog, bool staticIP, string ip, string dns, string gateway, string subnetMask)
        {
            program.Ui(() =>
            {
                dialog.staticIPCheck.Checked = staticIP;
                RunningProgram.Field<TextBox>(dialog, "ipEdit").Text = ip;
                RunningProgram.Field<TextBox>(dialog, "dnsEdit").Text = dns;
                RunningProgram.Field<TextBox>(dialog, "gatewayEdit").Text = gateway;
                RunningProgram.Field<TextBox>(dialog, "subnetMaskEdit").Text = subnetMask;
            });
            // The click does not wait, since OK may open a modal message box; callers then wait
            // for that box with Dismiss.
            program.Click(dialog, "okButton");
        }

        private static string UnitAddressAfterSearch(RunningProgram program)
        {
            Assert.Equal("Search completed", program.StatusAfterSearch());
            TreeView tree = RunningProgram.Field<TreeView>(program.MainForm, "devicesTreeView");
            // Single fails the test unless exactly one unit is listed.
            return program.Ui(() => tree.Nodes["root"].Nodes.Cast<TreeNode>().Single().Nodes["ip"].Nodes["ipv4"].Text);
        }

        [Fact]
        public void SetupGivesTheUnitItsStaticAddress()
        {
            using (BaseUnits.Play(Unit))
            using (var program = new RunningProgram())
            {
                ConfigureDialog dialog = OpenSetup(program);
                // The dialog opens with the address the search found.
                Assert.Equal("10.30.30.11", program.Ui(() => RunningProgram.Field<TextBox>(dialog, "ipEdit").Text));

                Fill(program, dialog, true, "10.30.30.21", "10.30.30.53", "10.30.30.1", "255.255.255.0");

                program.Dismiss("Done");
                // OK stores the DHCP choice, DNS, gateway and mask in the program's settings.
                Assert.False(Properties.Settings.Default.UseDHCP);
                Assert.Equal(new[] { "10.30.30.53", "10.30.30.1", "255.255.255.0" }, new[] { Properties.Settings.Default.IPDns, Properties.Settings.Default.IPGateway, Properties.Settings.Default.IPSubnet });
                // The unit now replies with its new address, so a fresh search lists it.
                Assert.Equal("IP Address: 10.30.30.21", UnitAddressAfterSearch(program));
            }
        }

        [Fact]
        public void StaticAddressesAreCheckedAndDhcpSendsOn()
        {
            using (BaseUnits.Play(Unit))
            using (var program = new RunningProgram())
            {
                ConfigureDialog dialog = OpenSetup(program);

                // 300 is out of range for an IPv4 octet, and the next fill leaves the gateway
                // empty. Each is refused with an Invalid Input box, and the dialog stays open.
                Fill(program, dialog, true, "10.30.30.300", "10.30.30.53", "10.30.30.1", "255.255.255.0");
                program.Dismiss("Invalid Input");
                Fill(program, dialog, true, "10.30.30.21", "10.30.30.53", "", "255.255.255.0");
                program.Dismiss("Invalid Input");
                Assert.True(program.Ui(() => dialog.Visible));

                // With DHCP nothing is checked, and the unit keeps its address.
                Fill(program, dialog, false, "10.30.30.21", "", "", "");
                program.Dismiss("Done");
                Assert.True(Properties.Settings.Default.UseDHCP);
                Assert.Equal("IP Address: 10.30.30.11", UnitAddressAfterSearch(program));
            }
        }

        [Fact]
        public void SetupOfAUnitThatNoLongerAnswersFails()
        {
            using (BaseUnits.Play(Unit))
            using (var program = new RunningProgram())
            {
                ConfigureDialog dialog = OpenSetup(program);
                // The unit played here has another MAC, and a unit acks only a command naming its
                // own MAC. The set-up's command therefore goes unanswered and ends in a Failed
                // box.
                using (BaseUnits.Play("IMC_1002,02:00:00:00:10:02,10.30.30.12,3"))
                {
                    Fill(program, dialog, false, "", "", "", "");
                    program.Dismiss("Failed");
                }
            }
        }
    }
}
