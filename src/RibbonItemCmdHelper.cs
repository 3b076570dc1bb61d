using Autodesk.Windows;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Internal.Windows;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// Sends a command raised from a ribbon item, first logging telemetry about the ribbon's active
    /// tab, recorder panel and dock side when logging is available.
    /// </summary>
    public class RibbonItemCmdHelper
    {
        /// <summary>
        /// Executes the command on the document and logs telemetry data from the ribbon UI
        /// </summary>
        /// <param name="doc">Document to execute command to</param>
        /// <param name="command">Command to execute</param>
        /// <param name="activate">indicate if we need to activate the document.</param>
        /// <param name="wrapUpInactiveDoc">indicate if we need to wrap up the inactive document.</param>
        /// <param name="echoCommand">indicate if we need to echo the command.</param>
        /// <returns>ErrorStatus enumeration.</returns>
        public static ErrorStatus RibbonItemSendStringToExecute(Document doc, string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            // Logging needs CipUtils to report operational and both the palette set and its
            // control to exist; otherwise the command is still sent, just without logging.
            if (CipUtils.Instance().IsOperational() && RibbonServices.RibbonPaletteSet != null && RibbonServices.RibbonPaletteSet.RibbonControl != null)
            {
                RibbonControl ribbonControl = RibbonServices.RibbonPaletteSet.RibbonControl;
                string tabName = string.Empty;
                string panelName = string.Empty;

                // Get active tab name
                if (null != ribbonControl.ActiveTab)
                {
                    // With no active tab, both names stay empty; the panel name is only read when
                    // a tab is active.
                    tabName = ribbonControl.ActiveTab.Title;

                    RibbonPanel panel = AcMrUiUtil.GetActionRecorderPanel();
                    if (null != panel && null != panel.Source)
                    {
                        panelName = panel.Source.Title;
                    }
                }

                // Get docked positio 
                RibbonDock dc = RibbonServices.RibbonPaletteSet.DockState;
                // Values logged are 1 left, 2 right, 3 top, 4 bottom; any other dock state leaves
                // 0.
                int dockState = 0; //Unknown state

                switch (dc)
                {
                    case RibbonDock.Left:
                        dockState = 1; //Ribbon is docked at left side
                        break;
                    case RibbonDock.Right:
                        dockState = 2; //Ribbon is docked at right side
                        break;
                    case RibbonDock.Top:
                        dockState = 3; //Ribbon is docked at top
                        break;
                    case RibbonDock.Bottom:
                        dockState = 4; //Ribbon is docked at bottom
                        break;
                }
                CipUtils.Instance().LogRibbonItemCommandExecute(command, tabName, panelName, false, dockState);
            }
            // The result is this call's status only; whether logging ran does not affect it.
            return Util.SendStringToExecuteHelper(doc, command, activate, wrapUpInactiveDoc, echoCommand);
        }
    }
}
