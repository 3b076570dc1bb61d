/*
 * Declares the two outcomes of the action macro dialog, recording the macro or cancelling it, with
 * explicit numeric values.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Windows;
using Autodesk.Internal.Windows;
using System.Drawing;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    #region enum ActionMacroDialogResult

    public enum ActionMacroDialogResult
    {
        RecordMacro = 0,

        CancelMacro = 1,
    }
    #endregion
}
