namespace BeldeLix.Console.AdxComponents
{
    /// <summary>
    /// Installation status of a component, kept as text in its key component.&lt;family&gt;.installstatus.
    /// </summary>
    public enum CAdxComponentStatus
    {
        /// <summary>No status text ("").</summary>
        STATUS_NOT_SET,
        /// <summary>Installed, not configured yet ("idle").</summary>
        IDLE,
        /// <summary>Configured ("active").</summary>
        ACTIVE,
        /// <summary>Installed again over a configured one, to be configured again ("update").</summary>
        UPDATE,
        /// <summary>Declared by hand in the console, not published on its host ("notpublished").</summary>
        NOT_PUBLISHED,
        /// <summary>Runtime installed without its daemon ("missingadxd").</summary>
        MISSING_ADXD,
        /// <summary>Status unknown: any other text, such as "unknow" when it could not be read.</summary>
        NOK
    }
}
