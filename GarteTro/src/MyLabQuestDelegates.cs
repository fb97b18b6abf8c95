namespace GarteTro
{
    /// <summary>
    /// Defines a handler for when the focus changes to the specified device.
    /// </summary>
    /// <param name="device">The device that is the focus.</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix", Justification = "Focus naming correct for PCL")]
    public delegate void MyLabFocusHandler(LabQuestControl device);
}
