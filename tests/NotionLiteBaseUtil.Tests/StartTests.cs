/*
 * Starts the program and checks its first state: a device tree holding only the Devices root,
 * Search enabled and Set-up disabled. It then checks that Exit ends the program's entry point.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace NotionLiteBaseUtil.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowOpensWithDevicesRootAndExitCloses()
        {
            using (var program = new RunningProgram())
            {
                var form = program.MainForm;
                TreeView tree = RunningProgram.Field<TreeView>(form, "devicesTreeView");
                Assert.Equal(new[] { "Devices" }, program.Ui(() => tree.Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray()));
                Assert.True(program.Ui(() => RunningProgram.Field<ToolStripMenuItem>(form, "searchToolStripMenuItem").Enabled));
                Assert.False(program.Ui(() => RunningProgram.Field<ToolStripMenuItem>(form, "setupToolStripMenuItem").Enabled));

                program.Click(form, "exitToolStripMenuItem");

                // Exited waits up to ten seconds for the entry point to return.
                Assert.True(program.Exited());
            }
        }
    }
}
