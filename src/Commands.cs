using System;

using Autodesk.AutoCAD.Internal;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    // The Action Recorder's commands, and what they share with the ribbon items and the action tree.
    public class Commands
    {
        // The playback cursor while a macro plays, AutoCAD's own after.
        internal static void SetCursorBitmapWhilePlayingback(bool bPlayingback)
        {
            Utils.CursorBitmap = bPlayingback ? LocalResources.PlayingbackCursorIcon : null;
            try
            {
                AcMrUiUtil.RefreshCursor();
            }
            catch (DllNotFoundException)
            {
                // user32 is Windows' own: elsewhere the cursor changes at the next move of the mouse
            }
        }

        // Asks for a message and adds it beside the node, or at the end of the recording for null.
        internal static void InsertUserMessage(IUiNode node)
        {
            MessageWindow window = new MessageWindow();
            AcadApplication.ShowModalWindow(AcadApplication.MainWindow.Handle, window, false);
            if (window.IsValidContent)
                AcMrUiUtil.AddMessageNode(window.contentText.Text, node);
        }
    }
}
