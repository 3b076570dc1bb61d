/*
 * Empty overrides replace whatever the base combo box does when its drop-down opens or closes,
 * without calling it, so neither step runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    internal class RecorderPanelComboBox : RecorderComboBox
    {
        protected override void OnDropDownClosed(EventArgs e)
        {
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
        }
    }
}
