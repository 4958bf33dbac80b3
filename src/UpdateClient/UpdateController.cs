/*
 * Polls on a background thread for an upgrade description XML beside the executable and applies
 * it: listed services are stopped, the named files are copied from the source folder to the
 * destination folder, the services are started again, and the XML is deleted only if every copy
 * succeeded. start creates the worker and must come before stop, which signals the shared stop
 * event and joins the worker. Each pass parses the XML into a Hashtable that UpdateInfo reads. An
 * upgrade that fails validation or copying stays in place and is retried on the next pass.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

using log4net;

[assembly: log4net.Config.XmlConfigurator]

namespace dradaria.agent.UpdateClient
{
    /// <summary>
    /// Checks for the upgrade XML file at once, then every CHECK_INTERVAL until stopped, and
    /// applies the upgrade that it describes.
    /// </summary>
    public class UpdateController
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpdateController));

        /// <summary>
        /// Milliseconds between checks, so ten seconds.
        /// </summary>
        private const int CHECK_INTERVAL = 10000;
        /// <summary>
        /// If a service does not reach the wanted state in time, WaitForStatus throws, and
        /// ChangeService catches and logs it.
        /// </summary>
        private static readonly TimeSpan SERVICE_TIMEOUT = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A ManualResetEvent stays signalled once set, so every later WaitOne returns at once.
        /// </summary>
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread worker;

        public void start()
        {
            worker = new Thread(Run);
            // A background thread does not keep the process alive on its own.
            worker.IsBackground = true;
            worker.Start();
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Update controller started");
            }
        }

        /// <summary>
        /// Ends the worker once a check under way has finished.
        /// </summary>
        public void stop()
        {
            stopEvent.Set();
            // Join blocks until the current Check returns, and that can include a wait of up to
            // SERVICE_TIMEOUT for each service stop and start.
            worker.Join();
            if (Logger.IsInfoEnabled)
            {
                Logger.Info("Update controller stopped");
            }
        }

        private void Run()
        {
            // do-while runs the first check at once. WaitOne returns true when stop signals, which
            // ends the loop, and false after the interval, which loops again.
            do
            {
                try
                {
                    Check();
                }
                catch (Exception e)
                {
                    // Catching here keeps the worker alive, so a malformed XML is logged and tried
                    // again each interval.
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error("Upgrade check failed", e);
                    }
                }
            }
            while (!stopEvent.WaitOne(CHECK_INTERVAL));
        }

        private void Check()
        {
            // If the setting is a rooted path, Path.Combine returns it unchanged and ignores the
            // base directory.
            string xmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationManager.AppSettings["UpgradeXmlFile"] ?? "UpgradeMaster.xml");
            if (!File.Exists(xmlFile))
            {
                return;
            }

            // An element with child elements is a list; any other holds text.
            XmlDocument document = new XmlDocument();
            document.Load(xmlFile);
            Hashtable info = new Hashtable();
            // Each child of the root becomes one entry. For example,
            // <FileList><File>a.txt</File><File>b.txt</File></FileList> gives info["FileList"] =
            // {"a.txt","b.txt"}, and <SourceDirectory>x</SourceDirectory> gives "x". A repeated
            // element name overwrites the earlier entry.
            foreach (XmlElement element in document.DocumentElement.SelectNodes("*"))
            {
                XmlNodeList items = element.SelectNodes("*");
                string[] values = new string[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    values[i] = items[i].InnerText;
                }
                info[element.Name] = items.Count > 0 ? (object)values : element.InnerText;
            }

            UpdateInfo update = new UpdateInfo(info, xmlFile);
            // Returning leaves the XML on disk, so the same upgrade is validated again on every
            // pass.
            if (!update.Validate())
            {
                return;
            }

            // A missing service list counts as empty, so the loops below do nothing.
            string[] services = update.RestartServiceArray ?? new string[0];
            foreach (string service in services)
            {
                // All services are stopped, in list order, before any file is copied.
                ChangeService(service, false);
            }
            bool copied = false;
            try
            {
                foreach (string file in update.FileArray)
                {
                    // Overwrite is on. A failure partway leaves the earlier files copied, and the
                    // next pass copies the whole list again.
                    File.Copy(Path.Combine(update.SourceDirectory, file), Path.Combine(update.DestDirectory, file), true);
                }
                copied = true;
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Failed to copy the files of " + xmlFile + "; it stays for the next check", e);
                }
            }
            // Services are started again even when copying failed.
            foreach (string service in services)
            {
                ChangeService(service, true);
            }

            if (copied)
            {
                // Deletion marks the upgrade as done, and only a complete copy reaches it.
                File.Delete(xmlFile);
                if (Logger.IsInfoEnabled)
                {
                    Logger.Info("Applied " + xmlFile + ": copied " + string.Join(", ", update.FileArray)
                        + " to " + update.DestDirectory + "; services: " + string.Join(", ", services));
                }
            }
        }

        /// <summary>
        /// Starts or stops a service by name; a failure is logged and the upgrade goes on.
        /// </summary>
        private static void ChangeService(string name, bool run)
        {
            try
            {
                // An unknown service name or a refused stop throws inside this try, so one bad
                // service never aborts the upgrade.
                using (ServiceController service = new ServiceController(name))
                {
                    if (run)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, SERVICE_TIMEOUT);
                    }
                    else
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, SERVICE_TIMEOUT);
                    }
                }
            }
            catch (Exception e)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Failed to " + (run ? "start" : "stop") + " service " + name, e);
                }
            }
        }
    }
}
