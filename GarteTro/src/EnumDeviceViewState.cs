namespace GarteTro
{
    /// <summary>
    /// Status of all devices
    /// </summary>
    public enum EnumDeviceViewState
    {
        /// <summary>
        /// Default state for a device when the app starts
        /// </summary>
        Unknown,

        /// <summary>
        /// The LabQuest is turned on and the user is at the main splash page.
        /// </summary>
        AvailableToConnect,

        /// <summary>
        /// A connection attempt has been made but has not completed.
        /// </summary>
        ConnectionAttempted,

        /// <summary>
        /// Connection attempt has completed successfully
        /// </summary>
        Connected,

        /// <summary>
        /// The device is connected to the app, but the app lost its connection; however, the thread that is
        /// checking to see if the device has become available hasn't completed yet.
        /// </summary>
        Locked,

        /// <summary>
        /// A problem in during the attempt to connect
        /// </summary>
        ProblemWithConnection,

        /// <summary>
        /// The device is known (found on the network or entered) but not connected.
        /// </summary>
        HostDiscovered
    }
}
