/*
 * Exercises AcMrUiUtil's helpers against recorded and saved macros: the relative state of recorded
 * points, how the ACTUI variable drives the recorder ribbon panel and the name prompt, where
 * message nodes land, and whether edits to a saved macro reach its file. Each test builds its
 * macro through the shared Record, RecordAndSave and Recorder helpers, then reads results from
 * both the model nodes and the shown UI tree.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.MacroRecorderUi;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using Xunit;

namespace AcMrUi.Tests
{
    public class AcMrUiUtilTests : AcMrTest
    {
        [Fact]
        public void RelativeStateFollowsThePointsThatCanBeRelative()
        {
            // A LINE with only its first point: the first point of a command cannot be relative,
            // so no point qualifies.
            MacroProxy macro = Record("LINE\n0,0\n\n");
            Assert.Equal(AcMrUiUtil.RelativeState.NonePointsCanRelative, AcMrUiUtil.GetPointsRelativeState(macro));

            // Three points; the second and third can be relative, but none is yet.
            macro = Record("LINE\n0,0\n1,1\n2,2\n\n");
            Assert.Equal(AcMrUiUtil.RelativeState.NonePointsRelative, AcMrUiUtil.GetPointsRelativeState(macro));

            // Turning relative on marks only the points that qualify, so the first point stays
            // absolute, as the next asserts check.
            AcMrUiUtil.SetPointsRelativeState(macro, true);
            Assert.Equal(AcMrUiUtil.RelativeState.AllPointsRelative, AcMrUiUtil.GetPointsRelativeState(macro));
            Assert.False(((PointNode)macro.Children[0].Children[0]).Relative);

            ((PointNode)macro.Children[0].Children[2]).Relative = false;
            // With the third point cleared, only the second stays relative, which gives the mixed
            // state.
            Assert.Equal(AcMrUiUtil.RelativeState.SomePointsRelative, AcMrUiUtil.GetPointsRelativeState(macro));
        }

        [Fact]
        public void ActuiBitsExpandThePanelAndPromptForName()
        {
            RibbonPanel panel = RecorderPanel();

            Application.SetSystemVariable("ACTUI", 2); // expand on recording only
            // With value 2, playback leaves the panel collapsed.
            AcMrUiUtil.ShowRecorderPanel(RecordingMode.Playback);
            Assert.True(panel.IsCollapsed);
            // Recording expands the panel and pins it open; value 2 does not turn on the name
            // prompt.
            AcMrUiUtil.ShowRecorderPanel(RecordingMode.Recording);
            Assert.False(panel.IsCollapsed);
            Assert.True(panel.IsPinned);
            Assert.False(AcMrUiUtil.IsPromptForName());

            // The panel is collapsed again so the next call shows whether value 4 expands it.
            panel.IsCollapsed = true;
            Application.SetSystemVariable("ACTUI", 4); // prompt for name, expand never
            AcMrUiUtil.ShowRecorderPanel(RecordingMode.Recording);
            Assert.True(panel.IsCollapsed);
            Assert.True(AcMrUiUtil.IsPromptForName());
        }

        [Fact]
        public void MessageGoesToTheActiveCommandOrBesideTheNode()
        {
            // With no node given, a message goes into the command still running, or else to the
            // end of the macro root.
            Recorder.StartRecording();
            Send("LINE\n0,0\n");
            AcMrUiUtil.AddMessageNode("in the line", null);
            Send("\n");
            AcMrUiUtil.AddMessageNode("after the line", null);
            Recorder.StopRecording();
            INode line = Recorder.RootNode.Children[0];
            // Index 0 of LINE is the point 0,0, so the message follows it.
            Assert.Equal("in the line", line.Children[1].ToString());
            Assert.Equal("after the line", Recorder.RootNode.Children[1].ToString());

            UiMacroNode root = Shown.UiMacroNode;
            // Given a UI node, the message goes into the model beside that node's command; with
            // the earlier message already in LINE, it ends up at index 2.
            AcMrUiUtil.AddMessageNode("beside the point", root.Children[0].Children[0]);
            Assert.Equal("beside the point", line.Children[2].ToString());
            AcMrUiUtil.AddMessageNode("under the macro", root);
            Assert.Equal("under the macro", Recorder.RootNode.Children[2].ToString());
        }

        [Fact]
        public void MessageGoesBesideAnActionOfASavedMacroInADocumentThatRecordedNothing()
        {
            MacroProxy macro = RecordAndSave("LINE\n0,0\n\n");
            // A new document that has recorded nothing becomes active before the saved macro is
            // shown there.
            Document second = Application.DocumentManager.Add("Drawing3.dwg");
            try
            {
                Ui.SetDisplayState(macro);
                AcMrUiUtil.AddMessageNode("beside the point", Shown.UiMacroNode.Children[0].Children[0]);
                // The shown tree gains the message's UI node only once Idle rebuilds it.
                Application.RaiseIdle();
                Assert.Equal("beside the point", Shown.UiMacroNode.Children[0].Children[1].Label);
            }
            finally
            {
                // Discarding the extra document returns the session to the first one for the next
                // test.
                second.CloseAndDiscard();
            }
        }

        [Fact]
        public void EditsOfASavedMacroAreReadBackFromItsFile()
        {
            MacroProxy macro = RecordAndSave("LINE\n0,0\n\n");
            INode point = macro.Children[0].Children[0];
            ((ValueNode)point).Paused = true;
            // Both edits go to the saved macro: a pause on the model point and a message placed
            // through the UI tree.
            AcMrUiUtil.AddMessageNode("after the point", Shown.UiMacroNode.Children[0].Children[0]);

            Application.SetSystemVariable("ACTRECPATH", Folder); // re-reads the folder

            INode line = Services.Macros.GetProxy(macro.Name).Children[0];
            // The proxy's nodes are new objects, so the pause and the message below can only have
            // come back from the file.
            Assert.NotSame(point, line.Children[0]);
            Assert.True(((ValueNode)line.Children[0]).Paused);
            Assert.Equal("after the point", line.Children[1].ToString());
        }

        // The Action Recorder panel on an active tab, made once, after UiServices has started.
        private static RibbonPanel RecorderPanel()
        {
            // A panel that already exists is reused; otherwise a Manage tab holding it is built
            // once.
            RibbonPanel panel = AcMrUiUtil.GetActionRecorderPanel();
            if (panel != null)
                return panel;
            // The ribbon comes from a newly created palette set.
            RibbonControl ribbon = RibbonServices.CreateRibbonPaletteSet().RibbonControl;
            RibbonTab tab = new RibbonTab { Id = "ID_TabManage", Title = "Manage" };
            panel = new RibbonPanel { Source = new RibbonPanelSource { Id = "ID_PanelActionRecorder", Title = "Action Recorder" } };
            tab.Panels.Add(panel);
            ribbon.Tabs.Add(tab);
            ribbon.ActiveTab = tab;
            return panel;
        }
    }
}
