namespace GarteTro.Models
{
    /// <summary>
    /// Defines the status of software version returned by off-line 
    /// update registration method (RegisterAppForOfflineUpdate).
    /// </summary>
    public enum EnumVersionStatusSW
    {
        /// <summary>
        /// The value representing the status not known, it is still determining.
        /// </summary>
        VER_CHECK,

        /// <summary>
        /// The value representing that this version is part of known version set.
        /// </summary>
        VER_IN_SYNC,

        /// <summary>
        /// The value representing that new version is available that can be upgraded to.
        /// </summary>
        VER_NEW_AVAILABLE,

        /// <summary>
        /// The value representing that new version is available and supported, but can not be upgraded to,
        /// because this is the highest possible version of the platform.
        /// </summary>
        VER_TERMINAL,

        /// <summary>
        /// The value representing that installation is not verifiable, e.g. it has been manually modified.
        /// </summary>
        VER_NOT_VERIFIABLE
    }
}
