using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The form and the stand-in both use UDP port 30303, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NotionLiteBaseUtil.Tests
{
    /// <summary>
    /// Plays base units through stubs/baseunit.sh, the stand-in in a network namespace of its own.
    /// </summary>
    internal sealed class BaseUnits : IDisposable
    {
        /// <summary>
        /// The stand-in's address, where the tests point the program's BroadcastAddress.
        /// </summary>
        public const string Address = "10.30.30.2";

        private BaseUnits(params string[] units)
        {
            Run(units);
        }

        public static BaseUnits Play(params string[] units)
        {
            return new BaseUnits(units);
        }

        public void Dispose()
        {
            Run("stop");
        }

        private static void Run(params string[] args)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            using (Process script = Process.Start(new ProcessStartInfo("bash", Path.Combine(root, "stubs", "baseunit.sh") + " " + string.Join(" ", args)) { UseShellExecute = false }))
            {
                script.WaitForExit();
                Assert.Equal(0, script.ExitCode);
            }
        }
    }
}
