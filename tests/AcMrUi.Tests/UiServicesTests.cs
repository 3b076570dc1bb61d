/*
 * Checks how UiServices chooses and refreshes the display state shown for each document. Recording
 * shows a state that wraps the recorder's root and keeps it once idle; each document keeps its own
 * state. Recorded nodes reach the tree only on Idle. Saving, deleting and playing macros choose
 * which kept state is shown, and label edits and unit variables flow back to the macros and their
 * labels. The tests observe this through Shown, the document's mode, and the StateChanged and
 * NodeModified events.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.MacroRecorderUi;
using Autodesk.AutoCAD.Runtime;
using Xunit;

namespace AcMrUi.Tests
{
    public class UiServicesTests : AcMrTest
    {
        [Fact]
        public void RecordingIsShownAndStaysShownOnceIdle()
        {
            // Starting to record switches the document to Recording and shows a state whose UI
            // root wraps the recorder's root node.
            Recorder.StartRecording();
            UIDisplayState recording = Shown;
            Assert.Equal(RecordingMode.Recording, Ui.GetDocData().Mode);
            Assert.Same(Recorder.RootNode, recording.UiMacroNode.INode);

            Recorder.StopRecording();

            Assert.Equal(RecordingMode.Idle, Ui.GetDocData().Mode);
            // After stopping, the same state object stays shown and becomes the idle state.
            Assert.Same(recording, Shown);
            Assert.Same(recording, Ui.CurrentIdleDisplayState);
        }

        [Fact]
        public void PlugInFindsAcMrLoaded()
        {
            // Initializing the plug-in is what sets IsAcMrLoaded.
            IExtensionApplication plugIn = new ThisApplication();
            plugIn.Initialize();
            Assert.True(RibbonItemFactory.IsAcMrLoaded);
            plugIn.Terminate();
        }

        [Fact]
        public void SwitchingDocumentsShowsEachOnesState()
        {
            Document first = Application.DocumentManager.MdiActiveDocument;
            Recorder.StartRecording();
            UIDisplayState recording = Shown;
            UIDisplayState newState = null;
            UiStateChangeEventHandler handler = (sender, ea) => newState = ea.NewState;
            Ui.StateChanged += handler;

            // A new document has its own data, so it starts Idle and StateChanged reports
            // NullState.
            Document second = Application.DocumentManager.Add("Drawing2.dwg");
            Assert.Equal(RecordingMode.Idle, Ui.GetDocData().Mode);
            Assert.Same(UIDisplayState.NullState, newState);

            Application.DocumentManager.MdiActiveDocument = first;
            // The handler is removed before the close, so newState holds what the switch back to
            // the first document reported: its recording state.
            Ui.StateChanged -= handler;
            second.CloseAndDiscard();
            Assert.Same(recording, newState);
            Assert.Equal(RecordingMode.Recording, Ui.GetDocData().Mode);
        }

        [Fact]
        public void NodeRecordedShowsInTheTreeAfterIdle()
        {
            Recorder.StartRecording();
            Send("LINE\n0,0\n3,4\n\n");
            UiMacroNode root = Shown.UiMacroNode;
            IUiNode line = root.Children[0];
            Assert.Equal("LINE", line.Label);
            Assert.Equal(2, root.Children[0].Children.Count);

            // CIRCLE is queued for execution; the tree is only marked Dirty and not rebuilt yet.
            Util.SendStringToExecuteHelper(Application.DocumentManager.MdiActiveDocument, "CIRCLE\n", true, false, true);
            Assert.True(Shown.Dirty);
            Assert.Single(root.Children);

            Application.RaiseIdle();
            Assert.False(Shown.Dirty);
            // The rebuild on Idle keeps the existing LINE UI node and appends CIRCLE.
            Assert.Same(line, root.Children[0]);
            Assert.Equal("CIRCLE", root.Children[1].Label);
            Recorder.StopRecording();
        }

        [Fact]
        public void SavingKeepsTheRecordedStateUnderTheSavedName()
        {
            RecordAndSave("CIRCLE\n0,0\n2\n\n");
            // Two macros are saved; the shown state wraps the second proxy.
            MacroProxy macro = RecordAndSave("LINE\n0,0\n5,5\n\n");
            UIDisplayState recorded = Shown;
            Assert.Same(macro, recorded.UiMacroNode.INode);

            // Playback ends on the idle state kept under the macro's name, else on the first one kept
            Ui.SetDisplayState(UIDisplayState.NullState);
            // Sending the macro's name plays it.
            Send(macro.Name + "\n");
            Assert.Same(recorded, Shown);
        }

        [Fact]
        public void DeletingTheShownMacroShowsTheNextMRUMacroThenNothing()
        {
            MacroProxy first = RecordAndSave("LINE\n0,0\n1,1\n\n");
            UIDisplayState firstState = Shown;
            MacroProxy second = RecordAndSave("CIRCLE\n0,0\n2\n\n");
            Assert.Same(second, Shown.UiMacroNode.INode);

            // Removing the shown macro shows the state kept for the remaining macro.
            Services.Macros.RemoveMacro(second.Name, true);
            Assert.Same(firstState, Shown);

            Services.Macros.RemoveMacro(first.Name, true);
            // With no macros left, nothing is shown.
            Assert.Same(UIDisplayState.NullState, Shown);
        }

        [Fact]
        public void EditingALabelRenamesTheMacroOrTheMessage()
        {
            MacroProxy macro = RecordAndSave("LINE\n0,0\n\n");
            // The message goes to the macro root after LINE; Idle then builds its UI node.
            AcMrUiUtil.AddMessageNode("first", null);
            Application.RaiseIdle();
            UiMacroNode root = Shown.UiMacroNode;

            // A name with a space is rejected, and the label stays the default name.
            root.Label = "bad name";
            Assert.Equal("ActMacro001", root.Label);
            // A valid label renames the proxy, the macro list and the file, and the old file is
            // gone.
            root.Label = "Lines";
            Assert.Equal("Lines", macro.Name);
            Assert.Equal(new[] { "Lines" }, Services.Macros.MacroNames);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Folder, "Lines.actm")));
            Assert.False(System.IO.File.Exists(System.IO.Path.Combine(Folder, "ActMacro001.actm")));

            // Child 1 is the message, so editing its label changes the message text.
            root.Children[1].Label = "second";
            Assert.Equal("second", macro.Children[1].ToString());
        }

        [Fact]
        public void UnitVariableChangeRelabelsTheShownPoints()
        {
            RecordAndSave("LINE\n1,2\n\n");
            IUiNode point = Shown.UiMacroNode.Children[0].Children[0];
            // The label shows the default four decimal places.
            Assert.Equal("1.0000,2.0000,0.0000", point.Label);

            // Changing LUPREC updates the document's unit settings and relabels the existing UI
            // node in place.
            Application.SetSystemVariable("LUPREC", 1);

            Assert.Equal("1", Ui.GetDocData().UnitVars.LuPrec);
            Assert.Equal("1.0,2.0,0.0", point.Label);
        }

        [Fact]
        public void PlaybackShowsThePlayedMacroThenTheIdleOne()
        {
            MacroProxy macro = Record("LINE\n0,0\n\n");
            ((ValueNode)macro.Children[0].Children[0]).Paused = true;
            Services.Macros.SaveMacro(macro, SaveMacroFlag.NoConfirmation);
            UIDisplayState idle = Shown;
            // LINE is selected so the play state can be checked for keeping that selection.
            idle.SelectedNode = idle.UiMacroNode.Children[0];
            List<NodeModifiedEventArgs.EventId> played = new List<NodeModifiedEventArgs.EventId>();
            // Only events for this macro are collected.
            NodeModifiedEventHandler handler = (sender, ea) => { if (ea.Node == macro) played.Add(ea.Id); };
            Services.NodeModified += handler;

            Send(macro.Name + "\n"); // stops at the paused point
            // Only Started has been raised while playback waits at the paused point.
            Assert.Equal(new[] { NodeModifiedEventArgs.EventId.Started }, played);
            Assert.Equal(RecordingMode.Playback, Ui.GetDocData().Mode);
            Assert.NotSame(idle, Shown);
            Assert.Same(macro, Shown.UiMacroNode.INode);
            Assert.Same(Shown.UiMacroNode.Children[0], Shown.SelectedNode); // the play state keeps the view
            // A cursor bitmap is set while playback is paused and cleared once it ends.
            Assert.NotNull(Utils.CursorBitmap);

            // Giving the paused point ends playback: Ended follows Started, and the idle state
            // kept earlier is shown again.
            Send("7,7\n");
            Assert.Equal(RecordingMode.Idle, Ui.GetDocData().Mode);
            Services.NodeModified -= handler;
            Assert.Equal(NodeModifiedEventArgs.EventId.Ended, played[1]);
            Assert.Same(idle, Shown);
            Assert.Null(Utils.CursorBitmap);
        }
    }
}
