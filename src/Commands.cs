using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    // The Action Recorder's commands, that the ribbon items send to the command line, and what they
    // share with the ribbon items and the action tree.
    public class Commands
    {
        [CommandMethod("ACTRECORD")]
        public static void ActRecord()
        {
            RecorderServices services = RecorderServices.Instance();
            if ((services.RecorderFlags & 0x01) != 0)
            {
                WriteMessage(LocalResources.ACTRECORD_DISABLED);
                return;
            }

            switch (UiServices.Instance().GetDocData().Mode)
            {
                case RecordingMode.Playback:
                    WriteMessage(LocalResources.ACTRECORD_NOTPERMITTED_PLAYBACK);
                    return;
                case RecordingMode.Recording:
                    WriteMessage(LocalResources.ACTRECORD_NOTPERMITTED);
                    return;
            }

            AcMrUiUtil.ShowRecorderPanel(RecordingMode.Recording);
            services.GetDocumentData().MacroRecorder.StartRecording();
        }

        // Stops recording, then names and saves the macro (Cancel drops it), or saves it under its default name.
        [CommandMethod("ACTSTOP")]
        public static void ActStop()
        {
            IRecorder recorder = RecorderServices.Instance().GetDocumentData().MacroRecorder;
            if (!recorder.IsRecording)
            {
                WriteMessage(LocalResources.COMMAND_NOTPERMITTED);
                return;
            }

            recorder.StopRecording();
            IMacroNode macro = (IMacroNode)recorder.RootNode;
            if (AcMrUiUtil.IsPromptForName())
                NameMacro(macro);
            else
                RecorderServices.Instance().Macros.SaveMacro(macro, SaveMacroFlag.NoConfirmation);
        }

        // ActionMacroDialog names and saves the macro; Cancel drops it.
        private static void NameMacro(IMacroNode macro)
        {
            if (new ActionMacroDialog(macro).ShowModalDialog() == ActionMacroDialogResult.CancelMacro)
                UiServices.Instance().SetDisplayState(UIDisplayState.NullState);
        }

        // Requests user input at playback for the next value recorded, or no more.
        [CommandMethod("ACTUSERINPUT")]
        public static void ActUserInput()
        {
            IRecorder recorder = RecorderServices.Instance().GetDocumentData().MacroRecorder;
            if (!recorder.IsRecording)
            {
                WriteMessage(LocalResources.ACTUSERINPUT_INVALID_SUBPROMPT);
                return;
            }

            recorder.PauseNextRecordedNode = !recorder.PauseNextRecordedNode;
            if (recorder.PauseNextRecordedNode)
                WriteMessage(LocalResources.ACTUSERINPUT_PAUSEATPLAYBACK);
            UiServices.Instance().FireStateChanged(StateChangeEvent.UserInputButtonChanged);
        }

        [CommandMethod("ACTUSERMESSAGE")]
        public static void ActUserMessage()
        {
            if (!RecorderServices.Instance().GetDocumentData().MacroRecorder.IsRecording)
            {
                WriteMessage(LocalResources.COMMAND_NOTPERMITTED);
                return;
            }
            InsertUserMessage(null);
        }

        // Asks for a point: a base point at the end of the recording, or first under the selected node when idle.
        [CommandMethod("ACTBASEPOINT")]
        public static void ActBasePoint()
        {
            IRecorder recorder = RecorderServices.Instance().GetDocumentData().MacroRecorder;
            INode parent = recorder.ActiveNode;
            if (!recorder.IsRecording)
            {
                IUiNode selected = UiServices.Instance().GetDocData().DisplayState.SelectedNode;
                if (selected == null || !selected.CanInsertBasePoint)
                {
                    WriteMessage(LocalResources.ACTBASEPOINT_REQUIRE_SELECTED_NODE);
                    return;
                }
                parent = selected.INode;
            }

            Document doc = AcadApplication.DocumentManager.MdiActiveDocument;
            Action<string> onPoint = null;
            onPoint = input =>
            {
                if (input == null)
                    return;
                PointNode point = PointNode.TryParse(input, true);
                if (point == null)
                    doc.Prompt("Specify base point:", onPoint);
                else if (recorder.IsRecording)
                    parent.Children.Add(point);
                else
                    parent.Children.Insert(0, point);
            };
            doc.Prompt("Specify base point:", onPoint);
        }

        [CommandMethod("ACTMANAGER")]
        public static void ActManager()
        {
            MacroManagerDialog.ManageActionMacros();
        }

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

        private static void WriteMessage(string message)
        {
            AcadApplication.DocumentManager.MdiActiveDocument.WriteMessage(message);
        }
    }
}
