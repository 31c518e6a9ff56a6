namespace Jalsalix.Debugger
{
    /// <summary>
    /// Describes Jalsalix.Debugger configuration options.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Gets or sets which JALSALIX registry settings will be included in the log.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeRegistrySettings",
            "Selects which JALSALIX registry settings will be included in the debugging log",
            "none", "default", "all")]
        public string IncludedRegistrySettings { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to add Word's Jalsalix.log to the result (if exists).
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeJalsalixLog",
            "Adds Jalsalix.log (in %LocalAppData%\\Minerex Calleria\\TRIAD\\logs)",
            "true", "false")]
        public bool IncludeJalsalixLog { get; set; }


        /// <summary>
        /// Gets or sets which content of TRIAD folder (%LocalAppData%\Minerex Calleria\TRIAD) will be included in the log.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeTriadFolderContent",
            "Selects which content of TRIAD folder (%LocalAppData%\\Minerex Calleria\\TRIAD) will be included in the debugging log",
            "none", "default", "all")]
        public string IncludedTriadFolderContent { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to add TRIAD folder content for all users (exclusive of the current one).
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeTriadFolderContentForOtherUsers",
            "Adds content of TRIAD folder (%LocalAppData%\\Minerex Calleria\\TRIAD) for all users (except for the current one)",
            "true", "false")]
        public bool IncludeTriadFolderContentForOtherUsers { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include Windows Event Log related to DealProof and other applications.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeWindowsEventLog",
            "Adds Windows Event Log related to DealProof and other applications" +
                "\n    (Source: Applications and Services LogsMinerex West)" +
                "\n    (Source: Windows Logs - Application)" +
                "\n    (Source: Source: Windows Logs - System)",
            "true", "false")]
        public bool IncludeWindowsEventLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include drafting tools installation logs.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeInstallationLog",
            "Adds drafting tools installation logs",
            "true", "false")]
        public bool IncludeInstallationLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include Dealproof.log log.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeDealProofLog",
            "Add Dealproof.log log (in %ProgramData%\\Minerex Calleria\\TRIAD\\Settings\\logs)" +
                " and AnalyzerTrace.log (in %LocalAppData%\\Minerex Calleria\\TRIAD\\logs)",
            "true", "false")]
        public bool IncludeDealProofLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include client-server log (container.log).
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeLegacyWsiLog",
            "Adds legacy WSI log (in %ProgramData%\\Minerex Calleria\\TRIAD\\Settings\\logs\\wsf\\container.log)",
            "true", "false")]
        public bool IncludeLegacyWsiLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include StaticContent log.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeStaticContentLog",
            "Add Static Content log",
            "true", "false")]
        public bool IncludeStaticContentLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include StaticContent network exchange log.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeStaticContentNetworkExchangeLog",
            "Add Static Content log with all the HTTP requests and responses",
            "true", "false")]
        public bool IncludeStaticContentNetworkExchangeLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include WSI network exchange log.
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeWsiNetworkExchangeLog",
            "Add WSI network exchange log (in %USERPROFILE%\\JalsalixLogs)",
            "true", "false")]
        public bool IncludeWsiNetworkExchangeLog { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to include AWS log 
        /// </summary>
        [ConfigOptionSpecification(
            "IncludeAwsLog",
            "Add AWS log (AE.AWS)",
            "true", "false")]
        public bool IncludeAwsLog { get; set; }
    }
}
