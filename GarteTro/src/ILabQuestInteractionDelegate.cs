/// <summary>
/// Provides a central delegate for communications to a specific device.
/// </summary>
public interface ILabQuestInteractionDelegate
{

    /// <summary>
    /// Processes a mouse event at the specified device specifying a relative mouse position, button being pressed and presses button(s).
    /// </summary>
    /// <param name="presentedDeviceID">Identifies presented device id.</param>
    /// <param name="buttonMask">The mask indicating which buttons are pressed. E.g. 4 is right button.</param>
    /// <param name="x">Relative x position where the mouse event should be sent, must be between 0.0 .. 1.0</param>
    /// <param name="y">Relative y position where the mouse event should be sent, must be between 0.0 .. 1.0</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Keeping it this way for readability.")]
    void ProcessMouseEvent(int presentedDeviceID, int buttonMask, double x, double y);

    /// <summary>
    /// Processes a key event.
    /// </summary>
    /// <param name="presentedDeviceID">Identifies presented device id.</param>
    /// <param name="key">The key that was pressed/.</param>
    /// <param name="isKeyDown">if set to <c>true</c> [is key down].</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "Keeping it this way for readability.")]
    void ProcessKeyEvent(int presentedDeviceID, int key, bool isKeyDown);

}
