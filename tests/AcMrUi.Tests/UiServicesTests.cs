using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.MacroRecorderUi;
using Xunit;

namespace AcMrUi.Tests
{
    public class UiServicesTests : AcMrTest
    {
        [Fact]
        public void RecordingIsShownAndStaysShownOnceIdle()
        {
            Recorder.StartRecording();
            UIDisplayState recording = Shown;
            Assert.Equal(RecordingMode.Recording, Ui.GetDocData().Mode);
            Assert.Same(Recorder.RootNode, recording.UiMacroNode.INode);

            Recorder.StopRecording();

            Assert.Equal(RecordingMode.Idle, Ui.GetDocData().Mode);
            Assert.Same(recording, Shown);
            Assert.Same(recording, Ui.CurrentIdleDisplayState);
        }

        [Fact]
        public void NodeRecordedShowsInTheTreeAfterIdle()
        {
            Recorder.StartRecording();
            Send("LINE\n0,0\n3,4\n\n");
            UiMacroNode root = Shown.UiMacroNode;
            Assert.Equal("LINE", root.Children[0].Label);
            Assert.Equal(2, root.Children[0].Children.Count);

            Util.SendStringToExecuteHelper(Application.DocumentManager.MdiActiveDocument, "CIRCLE\n", true, false, true);
            Assert.True(Shown.Dirty);
            Assert.Single(root.Children);

            Application.RaiseIdle();
            Assert.False(Shown.Dirty);
            Assert.Equal("CIRCLE", root.Children[1].Label);
            Recorder.StopRecording();
        }

        [Fact]
        public void SavingKeepsTheRecordedStateUnderTheSavedName()
        {
            RecordAndSave("CIRCLE\n0,0\n2\n\n");
            MacroProxy macro = RecordAndSave("LINE\n0,0\n5,5\n\n");
            UIDisplayState recorded = Shown;
            Assert.Same(macro, recorded.UiMacroNode.INode);

            // Playback ends on the idle state kept under the macro's name, else on the first one kept
            Ui.SetDisplayState(UIDisplayState.NullState);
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

            Services.Macros.RemoveMacro(second.Name, true);
            Assert.Same(firstState, Shown);

            Services.Macros.RemoveMacro(first.Name, true);
            Assert.Same(UIDisplayState.NullState, Shown);
        }

        [Fact]
        public void UnitVariableChangeRelabelsTheShownPoints()
        {
            RecordAndSave("LINE\n1,2\n\n");
            IUiNode point = Shown.UiMacroNode.Children[0].Children[0];
            Assert.Equal("1.0000,2.0000,0.0000", point.Label);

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
            List<NodeModifiedEventArgs.EventId> played = new List<NodeModifiedEventArgs.EventId>();
            NodeModifiedEventHandler handler = (sender, ea) => { if (ea.Node == macro) played.Add(ea.Id); };
            Services.NodeModified += handler;

            Send(macro.Name + "\n"); // stops at the paused point
            Assert.Equal(new[] { NodeModifiedEventArgs.EventId.Started }, played);
            Assert.Equal(RecordingMode.Playback, Ui.GetDocData().Mode);
            Assert.NotSame(idle, Shown);
            Assert.Same(macro, Shown.UiMacroNode.INode);
            Assert.NotNull(Utils.CursorBitmap);

            Send("7,7\n");
            Assert.Equal(RecordingMode.Idle, Ui.GetDocData().Mode);
            Services.NodeModified -= handler;
            Assert.Equal(NodeModifiedEventArgs.EventId.Ended, played[1]);
            Assert.Same(idle, Shown);
            Assert.Null(Utils.CursorBitmap);
        }
    }
}
