/*
 * Drives the main form's Search against played base units and checks three things: which units the
 * device tree lists, the status and log line when another socket holds UDP port 30303, and that
 * Ctrl+C copies the selected row's text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using LogFile;
using Xunit;

namespace NotionLiteBaseUtil.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SearchShowsOnlyTheLiteUnits()
        {
            // Flags 1 and 3 include Lite, but 2 does not. The fourth host name is 64 characters,
            // so that reply stops after the MAC field with tag 1, has no flags and is not listed.
            using (BaseUnits.Play("IMC_1001,02:00:00:00:10:01,10.30.30.11,1", "IMC_1002,02:00:00:00:10:02,10.30.30.12,3",
                "IMC_1003,02:00:00:00:10:03,10.30.30.13,2", "IMC_" + new string('4', 60) + ",02:00:00:00:10:04,10.30.30.14,1"))
            using (var program = new RunningProgram())
            {
                Assert.Equal("Search completed", program.StatusAfterSearch());

                TreeView tree = RunningProgram.Field<TreeView>(program.MainForm, "devicesTreeView");
                string[] units = program.Ui(() => tree.Nodes["root"].Nodes.Cast<TreeNode>().Select(unit =>
                    unit.Text + " / " + unit.Nodes["mac"].Text + " / " + unit.Nodes["ip"].Text + " / " + unit.Nodes["ip"].Nodes["ipv4"].Text).ToArray());
                // Replies arrive in no set order, so the rows are sorted before they are compared.
                Assert.Equal(new[]
                {
                    "Serial Number: 0000001001 / MAC Address: 02:00:00:00:10:01 / IP Settings / IP Address: 10.30.30.11",
                    "Serial Number: 0000001002 / MAC Address: 02:00:00:00:10:02 / IP Settings / IP Address: 10.30.30.12"
                }, units.OrderBy(unit => unit));
            }
        }

        [Fact]
        public void SearchReportsTheSocketErrorWhenThePortIsHeld()
        {
            // Mono's sockets share a port by default; this one holds it alone, as another
            // program does.
            using (var holder = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
            using (var program = new RunningProgram())
            {
                // The port is bound once the main window is open and before Search is clicked, so
                // the search finds it taken.
                holder.Bind(new IPEndPoint(IPAddress.Any, 30303));
                program.Click(program.MainForm, "searchToolStripMenuItem");
                // The failure opens a message box with this caption, which is closed before the
                // status is read.
                program.Dismiss("NotionLite: Base Utility");

                Assert.Equal("Search failed", program.StatusOnceSearchEnds());
                // The log's last line names the UDPBroadcast step that failed.
                Assert.Contains("Error: UDPBroadcast", File.ReadAllLines(CLogFile.Filename).Last());
            }
        }

        [Fact]
        public void CtrlCCopiesTheSelectedRow()
        {
            using (var program = new RunningProgram())
            {
                TreeView tree = RunningProgram.Field<TreeView>(program.MainForm, "devicesTreeView");
                string copied = program.Ui(() =>
                {
                    Clipboard.Clear();
                    tree.SelectedNode = tree.Nodes["root"];
                    // OnKeyDown is protected, so it is invoked by reflection to press Ctrl+C on
                    // the tree.
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree, new object[] { new KeyEventArgs(Keys.Control | Keys.C) });
                    return Clipboard.GetText();
                });

                Assert.Equal("Devices", copied);
            }
        }
    }
}
