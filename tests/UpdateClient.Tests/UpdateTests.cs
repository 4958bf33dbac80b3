/*
 * xUnit tests drive the update client through three entry points, the service class found by
 * reflection, an external harness process and a direct start/stop of UpdateController, plus a
 * theory on UpdateInfo.Validate. Each scenario writes UpgradeMaster.xml beside the test binaries,
 * which is the name Check falls back to when UpgradeXmlFile is not configured. Success is judged
 * by the copied file contents and by the XML having been deleted.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using dradaria.agent.common;
using dradaria.agent.UpdateClient;
using Xunit;

// The tests share the upgrade XML path beside the exes.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dradaria.agent.UpdateClient.Tests
{
    public class UpdateTests
    {
        private static readonly string XmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpgradeMaster.xml");

        /// <summary>
        /// Writes a.txt and b.txt to a new source folder and an upgrade naming them; returns the
        /// destination folder.
        /// </summary>
        private static string WriteUpgrade(string fileList, string serviceList)
        {
            // A fresh GUID folder per call keeps each test's source and destination files apart.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(root, "src"));
            Directory.CreateDirectory(Path.Combine(root, "dst"));
            File.WriteAllText(Path.Combine(root, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "src", "b.txt"), "b");
            // The root element's children become the Hashtable keys in Check, so the optional
            // fileList and serviceList fragments decide which keys UpdateInfo sees.
            File.WriteAllText(XmlFile, "<Upgrade><SourceDirectory>" + Path.Combine(root, "src")
                + "</SourceDirectory><DestDirectory>" + Path.Combine(root, "dst") + "</DestDirectory>"
                + fileList + serviceList + "</Upgrade>");
            return Path.Combine(root, "dst");
        }

        private const string Files = "<FileList><File>a.txt</File><File>b.txt</File></FileList>";

        private static void AssertApplied(string dest)
        {
            Assert.Equal("a", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dest, "b.txt")));
            // The XML being gone shows that Check finished the copy, because it deletes the file
            // only then.
            Assert.False(File.Exists(XmlFile));
        }

        [Fact]
        public void ServiceAppliesUpgradeBetweenStartAndStop()
        {
            string dest = WriteUpgrade(Files, "");
            // Passing true allows a non-public constructor.
            ServiceBase service = (ServiceBase)Activator.CreateInstance(
                typeof(UpdateController).Assembly.GetType("dradaria.agent.UpdateClient.AgentMaintService"), true);
            BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            // The assertion after OnStop holds only if the upgrade was applied by the time OnStop
            // returned.
            service.GetType().GetMethod("OnStart", flags).Invoke(service, new object[] { new string[0] });
            service.GetType().GetMethod("OnStop", flags).Invoke(service, null);
            AssertApplied(dest);
        }

        [Fact]
        public void HarnessAppliesUpgradePlacedBesideIt()
        {
            string dest = WriteUpgrade(Files, "");
            // The path is quoted so that a base directory containing spaces reaches mono as one
            // argument.
            using (Process harness = Process.Start("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateClientTester.exe") + "\""))
            {
                // Polls up to 300 times 100 ms, about 30 seconds, for the harness to consume the
                // XML, then kills it either way.
                for (int i = 0; i < 300 && File.Exists(XmlFile); i++)
                {
                    Thread.Sleep(100);
                }
                harness.Kill();
            }
            AssertApplied(dest);
        }

        [Fact]
        public void ControllerCopiesFilesWhenServicesFail()
        {
            // Listing the agent service makes ChangeService's stop and start part of the run, and
            // the test expects the files to be copied and the XML removed regardless of the
            // outcome.
            string dest = WriteUpgrade(Files, "<RestartServiceList><Service>" + Constants.AGENT_SERVICENAME
                + "</Service></RestartServiceList>");
            UpdateController controller = new UpdateController();
            controller.start();
            // stop cannot race past the work, because the first Check runs before any wait and
            // stop joins the worker.
            controller.stop();
            AssertApplied(dest);
        }

        [Fact]
        public void ControllerKeepsUpgradeWithoutFileList()
        {
            // With no FileList the upgrade is expected to fail validation, so nothing is copied
            // and the XML remains. The test deletes it so that later tests start clean.
            string dest = WriteUpgrade("", "");
            UpdateController controller = new UpdateController();
            controller.start();
            controller.stop();
            Assert.Empty(Directory.GetFiles(dest));
            Assert.True(File.Exists(XmlFile));
            File.Delete(XmlFile);
        }

        /// <summary>
        /// Each row removes one key and states the expected result: dropping the source,
        /// destination or file list, or leaving the file list empty, must be invalid, while
        /// dropping the restart list must still be valid.
        /// </summary>
        [Theory]
        [InlineData(Keys.UPGRADE_SOURCEDIRECTORY, false)]
        [InlineData(Keys.UPGRADE_DESTDIRECTORY, false)]
        [InlineData(Keys.UPGRADE_FILELIST, false)]
        [InlineData("empty", false)]
        [InlineData(Keys.UPGRADE_RESTARTSERVICELIST, true)]
        public void ValidateNeedsSourceDestinationAndFiles(string left, bool valid)
        {
            Hashtable info = new Hashtable();
            info[Keys.UPGRADE_SOURCEDIRECTORY] = "src";
            info[Keys.UPGRADE_DESTDIRECTORY] = "dst";
            info[Keys.UPGRADE_FILELIST] = left == "empty" ? new string[0] : new string[] { "a.txt" };
            info[Keys.UPGRADE_RESTARTSERVICELIST] = new string[] { Constants.AGENT_SERVICENAME };
            // Hashtable.Remove ignores an absent key, so the "empty" row removes nothing and tests
            // only the empty file array.
            info.Remove(left);
            Assert.Equal(valid, new UpdateInfo(info, "test.xml").Validate());
        }
    }
}
