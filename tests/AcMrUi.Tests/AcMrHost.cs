using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.MacroRecorderUi;
using Xunit;

namespace AcMrUi.Tests
{
    // The tests share AutoCAD's stand-in, AcMr's and UiServices' singletons: one collection, run in turn.
    [CollectionDefinition("AcMr")]
    public class AcMrCollection : ICollectionFixture<AcMrHost>
    {
    }

    // What AutoCAD does before the tests: a document, and the plug-in's state machine over AcMr.
    public class AcMrHost
    {
        public AcMrHost()
        {
            Application.DocumentManager.Add("Drawing1.dwg");
            // Xunit builds this fixture once for the whole "AcMr" collection, so the UiServices
            // singleton starts once, after a document exists.
            UiServices.Instance();
        }
    }

    [Collection("AcMr")]
    public abstract class AcMrTest : IDisposable
    {
        /// <summary>
        /// Xunit makes a new instance for each test, so every test gets a fresh folder and never
        /// sees macros saved by another.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "AcMrUi.Tests", Guid.NewGuid().ToString());

        // Each test starts idle, with no macro, in a folder of its own.
        protected AcMrTest()
        {
            // This is sent first so that a command left running by an earlier test ends before the
            // recorder state is checked.
            Send(new string((char)3, 1));
            if (Recorder.IsRecording)
                Recorder.StopRecording();
            // Macros are saved to and read from this folder, so it must be set before any test
            // records.
            Application.SetSystemVariable("ACTRECPATH", Folder);
            Application.SetSystemVariable("ACTUI", 2); // expand on recording; no name prompt: its dialog is WPF
            Application.SetSystemVariable("LUPREC", 4);
            // One test sets a flag here to refuse recording; clearing it keeps that from leaking
            // into the next test.
            Services.RecorderFlags = 0;
            Ui.SetDisplayState(UIDisplayState.NullState);
        }

        public void Dispose()
        {
            // A test that saved nothing may never have created the folder.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }

        internal static UiServices Ui { get { return UiServices.Instance(); } }
        protected static RecorderServices Services { get { return RecorderServices.Instance(); } }
        protected static IRecorder Recorder { get { return Services.GetDocumentData().MacroRecorder; } }
        internal static UIDisplayState Shown { get { return Ui.GetCurrentDisplayState(); } }

        // The command line, as the ribbon sends to it, then AutoCAD's idle time.
        protected static void Send(string text)
        {
            Util.SendStringToExecuteHelper(Application.DocumentManager.MdiActiveDocument, text, true, false, true);
            Application.RaiseIdle();
        }

        protected static MacroProxy Record(string commands)
        {
            Recorder.StartRecording();
            Send(commands);
            Recorder.StopRecording();
            // The cast assumes the finished recording's root is a MacroProxy.
            return (MacroProxy)Recorder.RootNode;
        }

        protected static MacroProxy RecordAndSave(string commands)
        {
            MacroProxy macro = Record(commands);
            // The test fails here if the macro could not be saved.
            Assert.True(Services.Macros.SaveMacro(macro, SaveMacroFlag.NoConfirmation));
            return macro;
        }
    }
}
