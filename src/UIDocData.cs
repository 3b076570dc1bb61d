/*
 * Keeps the action recorder UI's data for one document. Mode asks the recorder engine about this
 * document on every read instead of caching the answer. DisplayState follows Mode, giving the
 * recording state, the playback state, or when idle the state that UiServices holds for all
 * documents. UnitVariables takes a snapshot of seven unit system variables as strings when it is
 * built, and each UIDocData takes one such snapshot when it is constructed.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    // The unit system variables that the node labels depend on, as last seen.
    internal class UnitVariables
    {
        public UnitVariables()
        {
            AngBase = Read("ANGBASE");
            LUnits = Read("LUNITS");
            LuPrec = Read("LUPREC");
            AUnits = Read("AUNITS");
            AuPrec = Read("AUPREC");
            AngDir = Read("ANGDIR");
            UnitMode = Read("UNITMODE");
        }

        public string AngBase { get; set; }
        public string LUnits { get; set; }
        public string LuPrec { get; set; }
        public string AUnits { get; set; }
        public string AuPrec { get; set; }
        public string AngDir { get; set; }
        public string UnitMode { get; set; }

        private static string Read(string name)
        {
            // Uses the value's own ToString, which follows the current culture, so a real such as
            // 0.5 may read "0,5"; these strings match only values turned to text the same way.
            return AcadApplication.GetSystemVariable(name).ToString();
        }
    }

    // The UI's data of one document: its recorder's mode, and the display states of its recording and playback.
    internal class UIDocData
    {
        private Document m_doc;
        /// <summary>
        /// Both states are NullState rather than null until a caller sets them, so DisplayState
        /// gives a usable state before any recording or playback has begun.
        /// </summary>
        private UIDisplayState m_playDisplayState = UIDisplayState.NullState;
        private UIDisplayState m_recordDisplayState = UIDisplayState.NullState;
        private bool m_isDialogExpanded = false;
        private UnitVariables m_unitVars = new UnitVariables();

        public UIDocData(Document doc)
        {
            m_doc = doc;
        }

        // Recording wins over a macro that plays while recording.
        public RecordingMode Mode
        {
            get
            {
                // Fetched anew for m_doc on each read, not for the active document, so the answer
                // follows the engine without needing any event.
                IDocumentData data = RecorderServices.Instance().GetDocumentData(m_doc);
                if (data.MacroRecorder.IsRecording)
                    return RecordingMode.Recording;
                if (data.IsPlayingBack)
                    return RecordingMode.Playback;
                return RecordingMode.Idle;
            }
        }

        public UIDisplayState DisplayState
        {
            get
            {
                switch (Mode)
                {
                    case RecordingMode.Recording:
                        return m_recordDisplayState;
                    case RecordingMode.Playback:
                        return m_playDisplayState;
                    default:
                        return UiServices.Instance().CurrentIdleDisplayState;
                }
            }
        }

        public UIDisplayState PlayDisplayState
        {
            get { return m_playDisplayState; }
            set { m_playDisplayState = value; }
        }

        public UIDisplayState RecordDisplayState
        {
            get { return m_recordDisplayState; }
            set { m_recordDisplayState = value; }
        }

        public bool IsDialogExpanded
        {
            get { return m_isDialogExpanded; }
            set { m_isDialogExpanded = value; }
        }

        public UnitVariables UnitVars
        {
            get { return m_unitVars; }
        }
    }
}
