/*
 * Declares the delegates for node-selection and UI state-change notifications, plus enums for the
 * kind of state change, the recorder mode (idle, recording or playback) and a yes/no/cancel
 * answer.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public delegate void UiNodeSelectedEventHandler(object senderNode, EventArgs ea);

    public delegate void UiStateChangeEventHandler(object sender, UiStateChangeEventArgs ea);

    //
    // Some enum declarations
    //
    public enum StateChangeEvent
    {
        Reset = 1,
        Switch = 2,
        SelectedNodeChanged = 3,
        ComboBoxSelectionChanged = 4,
        UserInputButtonChanged = 5,
        Null = 6,
    }

    public enum RecordingMode
    {
        /// <summary>
        /// Idle is 0, so a default-initialized RecordingMode reads as Idle.
        /// </summary>
        Idle = 0,
        Recording = 1,
        Playback = 2,
    }

    public enum YesNoCancelResult
    {
        Yes = 0,
        No = 1,
        Cancel = 2,
    }
}
