namespace dradaria.agent.UpdateClient
{
    /// <summary>
    /// This class defines all String keys used for upgrade master XML file and
    /// registry items. 
    /// </summary>
    public class Keys
    {
        /// <summary>
        /// These strings must match the element names in the upgrade XML and the registry entries
        /// exactly.
        /// </summary>
        public const string UPGRADE_SOURCEDIRECTORY = "SourceDirectory";
        public const string UPGRADE_DESTDIRECTORY = "DestDirectory";
        public const string UPGRADE_FILELIST = "FileList";
        public const string UPGRADE_RESTARTSERVICELIST = "RestartServiceList";
        /// <summary>
        /// Not read by UpdateInfo; used only for registry lookups.
        /// </summary>
        public const string REGISTRY_KEY_SHARED = "Shared";
    }
}
