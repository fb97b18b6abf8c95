using System;
using GarteTro;

/// <summary>
/// Delegate for the Multi-Purpose Button interface.
/// </summary>
public interface IMultiPurposeButtonDelegate
{
    /// <summary>
    /// Handles the event where the Multi-Purpose Button is clicked.
    /// </summary>
    /// <param name="device">The device having a state change.</param>
    /// <param name="stateWhenClicked">The state of the control before it was clicked.</param>
    void MultiPurposeButtonClick(LabQuestControl device, EnumMultiPurposeButtonStates stateWhenClicked);
}
