/*
 * Drives the recorder's commands by sending command strings to the active document, the way a user
 * types them. The tests then check recorder state, the saved macro list and files, the document's
 * mode, and the nodes the commands add. They cover stopping and saving, refusal to record, the
 * ACTUSERINPUT pause toggle, and ACTBASEPOINT during and after recording.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.MacroRecorderUi;
using Xunit;

namespace AcMrUi.Tests
{
    public class CommandsTests : AcMrTest
    {
        [Fact]
        public void RecordAndStopSaveTheMacroUnderItsDefaultName()
        {
            Send("_ACTRECORD\n");
            Send("LINE\n0,0\n4,4\n\n");
            Send("CIRCLE\n0,0\n2\n\n");
            // The leading apostrophe runs ACTSTOP as a transparent command; stopping saves the
            // macro under the first default name, as the asserts check.
            Send("'_ACTSTOP\n");

            Assert.False(Recorder.IsRecording);
            Assert.Equal(new[] { "ActMacro001" }, Services.Macros.MacroNames);
            Assert.Equal(new[] { "ActMacro001" }, Services.Macros.MRUList);
            Assert.True(File.Exists(Path.Combine(Folder, "ActMacro001.actm")));
            UiMacroNode shown = Shown.UiMacroNode;
            Assert.Equal("ActMacro001", shown.Label);
            Assert.Equal(new[] { "LINE", "CIRCLE" }, new[] { shown.Children[0].Label, shown.Children[1].Label });
        }

        [Fact]
        public void RecordIsRefusedWhenDisabledRecordingOrPlaying()
        {
            // With flag 0x01 set, ACTRECORD starts nothing; the flags are reset to 0 so recording
            // works again.
            Services.RecorderFlags = 0x01;
            Send("_ACTRECORD\n");
            Assert.False(Recorder.IsRecording);
            Services.RecorderFlags = 0;

            Send("_ACTRECORD\n");
            INode recording = Recorder.RootNode;
            // A second ACTRECORD while recording keeps the same root rather than starting over.
            Send("_ACTRECORD\n");
            Assert.Same(recording, Recorder.RootNode);
            // ACTUSERINPUT before 1,1 makes that point paused, so playing this macro stops there.
            Send("LINE\n'_ACTUSERINPUT\n1,1\n\n'_ACTSTOP\n");

            Send("ActMacro001\n"); // stops at the paused point
            Assert.Equal(RecordingMode.Playback, Ui.GetDocData().Mode);
            // ACTRECORD during playback is refused, and the mode stays Playback.
            Send("'_ACTRECORD\n");
            Assert.False(Recorder.IsRecording);
            Assert.Equal(RecordingMode.Playback, Ui.GetDocData().Mode);
        }

        [Fact]
        public void UserInputFlipsThePauseOfTheNextValue()
        {
            List<StateChangeEvent> events = new List<StateChangeEvent>();
            UiStateChangeEventHandler handler = (sender, ea) => events.Add(ea.Id);
            Ui.StateChanged += handler;
            Send("_ACTRECORD\n");
            Send("LINE\n'_ACTUSERINPUT\n");
            // One ACTUSERINPUT sets the pause for the next recorded value and raises
            // UserInputButtonChanged.
            Assert.True(Recorder.PauseNextRecordedNode);
            Assert.Contains(StateChangeEvent.UserInputButtonChanged, events);
            // Two more toggles turn it off and on again, so three toggles in all leave it on; only
            // the first value, 0,0, takes the pause.
            Send("'_ACTUSERINPUT\n'_ACTUSERINPUT\n0,0\n1,1\n\n'_ACTSTOP\n");
            Ui.StateChanged -= handler;

            INode line = Recorder.RootNode.Children[0];
            Assert.True(((ValueNode)line.Children[0]).Paused);
            Assert.False(((ValueNode)line.Children[1]).Paused);
        }

        [Fact]
        public void BasePointGoesToTheRecordingOrTheSelectedCommand()
        {
            // ACTBASEPOINT sent while LINE records stays active, waiting for its point.
            Send("_ACTRECORD\nLINE\n0,0\n_ACTBASEPOINT\n");
            Assert.True(Utils.IsCommandActive("ACTBASEPOINT"));
            // 5,5 becomes the base point at index 1, and 6,6 the next line point, giving 3
            // children.
            Send("5,5\n6,6\n\n'_ACTSTOP\n");
            Assert.False(Utils.IsCommandActive("ACTBASEPOINT"));
            INode line = Recorder.RootNode.Children[0];
            Assert.Equal(3, line.Children.Count);
            Assert.True(((PointNode)line.Children[1]).IsBasePoint);

            // With nothing selected and no recording, ACTBASEPOINT ends at once.
            Ui.GetDocData().DisplayState.SelectedNode = null;
            Send("_ACTBASEPOINT\n");
            Assert.False(Utils.IsCommandActive("ACTBASEPOINT"));

            // With LINE selected, the point given goes first in that command, giving 4 children.
            Ui.GetDocData().DisplayState.SelectedNode = Shown.UiMacroNode.Children[0];
            Send("_ACTBASEPOINT\n1,1\n");
            Assert.Equal(4, line.Children.Count);
            Assert.True(((PointNode)line.Children[0]).IsBasePoint);
        }
    }
}
