/*
 * Holds one update entry: source and destination directories, the files to copy and the services
 * to restart. The constructor copies these from a Hashtable keyed by the Keys constants and leaves
 * absent entries null. Validate then checks the required parts and logs the XML file name when one
 * is missing.
 */
using System;
using System.Collections;

using log4net;

namespace dradaria.agent.UpdateClient
{
    public class UpdateInfo
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UpdateInfo));

        /// <summary>
        /// Used only to name the source file in Validate's error messages.
        /// </summary>
        private string xmlFile = "";
        private string sourceDirectory;
        private string destDirectory;
        private string[] fileArray;
        string[] restartServiceArray;

        public UpdateInfo(Hashtable info, string XmlFile)
        {
            xmlFile = XmlFile;

            // Hashtable returns null for a missing key, so an absent entry leaves the property
            // null; a value that is not a string throws InvalidCastException.
            SourceDirectory = (String)info[Keys.UPGRADE_SOURCEDIRECTORY];

            DestDirectory = (String)info[Keys.UPGRADE_DESTDIRECTORY];

            // The null check keeps an absent list as null; a present value that is not a string
            // array throws InvalidCastException.
            if (info[Keys.UPGRADE_FILELIST] != null)
            {
                FileArray = (string[])info[Keys.UPGRADE_FILELIST];
            }
            else
            {
                FileArray = null;
            }

            if (info[Keys.UPGRADE_RESTARTSERVICELIST] != null)
            {
                RestartServiceArray = (string[])info[Keys.UPGRADE_RESTARTSERVICELIST];
            }
            else
            {
                RestartServiceArray = null;
            }
        }

        public String SourceDirectory
        {
            get
            {
                return sourceDirectory;
            }
            set
            {
                sourceDirectory = value;
            }
        }

        public String DestDirectory
        {
            get
            {
                return destDirectory;
            }
            set
            {
                destDirectory = value;
            }
        }

        public string[] FileArray
        {
            get
            {
                return fileArray;
            }
            set
            {
                fileArray = value;
            }
        }

        public string[] RestartServiceArray
        {
            get
            {
                return restartServiceArray;
            }
            set
            {
                restartServiceArray = value;
            }
        }

        /// <summary>
        /// Stops at the first missing required part, checked in the order source, destination, file
        /// list; the restart list may be null or empty. For example, with a missing source and an
        /// empty file list, only the source error is logged.
        /// </summary>
        public bool Validate()
        {
            if (SourceDirectory == null)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Invalid source directory in xml file: " + xmlFile);
                }
                return false;
            }

            if (DestDirectory == null)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Invalid destination directory in xml file: " + xmlFile);
                }
                return false;
            }

            if (FileArray == null || FileArray.Length == 0)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error("Invalid file list in xml file: " + xmlFile);
                }
                return false;
            }

            return true;
        }
    }
}
