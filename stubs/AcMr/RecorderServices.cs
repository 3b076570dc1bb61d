// Stand-in for AcMr's recorder services (Autodesk.AutoCAD.MacroRecorder): a recorder per document
// that turns what the command line runs into nodes of a new macro, the playback of a macro by its
// name, and their events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public delegate void NodeModifiedEventHandler(object senderNode, NodeModifiedEventArgs ea);
    public delegate void CurrentDocumentChangedEventHandler(object services, DocumentEventArgs ea);
    public delegate void RecorderStateChangedEventHandler(object senderRecorder, EventArgs ea);
    public delegate void RecorderFlagsChangedEventHandler(object services, EventArgs ea);

    public class NodeModifiedEventArgs : EventArgs
    {
        public enum EventId
        {
            Started = 1,   // a macro starts playing
            Ended = 2,     // it has played
            Added = 3,
            Removed = 4,
            Modified = 5,
        }

        public NodeModifiedEventArgs(EventId id, INode node)
        {
            Id = id;
            Node = node;
        }

        public EventId Id { get; private set; }
        public INode Node { get; private set; }
    }

    public class DocumentEventArgs : EventArgs
    {
        public enum EventId
        {
            Closed = 1,
            Actived = 2,
            Changing = 3,
        }

        public EventId Id;
        public IDocumentData docData;

        public DocumentEventArgs(EventId id, IDocumentData data)
        {
            Id = id;
            docData = data;
        }
    }

    public interface IRecorder
    {
        bool IsRecording { get; }
        INode RootNode { get; }
        // Where recorded nodes go: the command being recorded, else the macro.
        INode ActiveNode { get; }
        bool PauseNextRecordedNode { get; set; }
        void StartRecording();
        void StopRecording();
    }

    public interface IDocumentData
    {
        Document Doc { get; }
        IRecorder MacroRecorder { get; }
        bool IsPlayingBack { get; }
    }

    public interface IRecorderServices
    {
        IDocumentData GetDocumentData();
        MacroManager Macros { get; }
        TaskDialogUtil TaskDialogUtilities { get; }
    }

    internal class Recorder : IRecorder
    {
        internal const string RecordingName = "(Recording)";
        private readonly Document m_doc;

        // A recorder has a macro from its creation: the one it records, then the one it recorded.
        internal Recorder(Document doc)
        {
            m_doc = doc;
            RootNode = new MacroProxy(RecordingName);
        }

        public bool IsRecording { get; private set; }
        public INode RootNode { get; private set; }
        public INode ActiveNode { get; private set; }
        public bool PauseNextRecordedNode { get; set; }

        public void StartRecording()
        {
            RootNode = ActiveNode = new MacroProxy(RecordingName);
            PauseNextRecordedNode = false;
            IsRecording = true;
            m_doc.CommandWillStart += OnCommandWillStart;
            m_doc.InputAccepted += OnInputAccepted;
            m_doc.CommandCancelled += OnCommandCancelled;
            RecorderServices.Instance().FireRecorderStateChanged(this);
        }

        // The macro keeps its temporary name until the recorder has stopped, then takes a default one.
        public void StopRecording()
        {
            m_doc.CommandWillStart -= OnCommandWillStart;
            m_doc.InputAccepted -= OnInputAccepted;
            m_doc.CommandCancelled -= OnCommandCancelled;
            IsRecording = false;
            ActiveNode = null;
            RecorderServices.Instance().FireRecorderStateChanged(this);
            ((MacroProxy)RootNode).Name = RecorderServices.Instance().Macros.NextDefaultName();
        }

        private void OnCommandWillStart(object sender, CommandEventArgs e)
        {
            CommandNode node = new CommandNode(e.GlobalCommandName);
            RootNode.Children.Add(node);
            ActiveNode = node;
        }

        private void OnInputAccepted(object sender, InputEventArgs e)
        {
            if (e.Input.Length == 0)
            {
                ActiveNode = RootNode;
                return;
            }
            ValueNode node = PointNode.TryParse(e.Input, false) ?? new ValueNode(e.Input);
            node.Paused = PauseNextRecordedNode;
            PauseNextRecordedNode = false;
            ActiveNode.Children.Add(node);
        }

        private void OnCommandCancelled(object sender, EventArgs e)
        {
            ActiveNode = RootNode;
        }
    }

    internal class DocumentData : IDocumentData
    {
        internal DocumentData(Document doc)
        {
            Doc = doc;
            MacroRecorder = new Recorder(doc);
        }

        public Document Doc { get; private set; }
        public IRecorder MacroRecorder { get; private set; }
        internal MacroProxy PlayingMacro { get; set; }

        public bool IsPlayingBack
        {
            get { return PlayingMacro != null; }
        }
    }

    public class RecorderServices : IRecorderServices
    {
        private static RecorderServices s_instance;
        private readonly Dictionary<Document, DocumentData> m_documents = new Dictionary<Document, DocumentData>();
        private readonly MacroManager m_macros;
        private readonly TaskDialogUtil m_taskDialogs = new TaskDialogUtil();
        private int m_recorderFlags;

        public event CurrentDocumentChangedEventHandler CurrentDocumentChanged;
        public event NodeModifiedEventHandler NodeModified;
        public event RecorderStateChangedEventHandler RecorderStateChanged;
        public event RecorderFlagsChangedEventHandler RecorderFlagsChanged;

        private RecorderServices()
        {
            s_instance = this;
            m_macros = new MacroManager();
            NodeModified += m_macros.OnNodeModified;
            Application.DocumentManager.DocumentActivated += (sender, e) =>
                FireDocumentEvent(DocumentEventArgs.EventId.Actived, GetDocumentData(e.Document));
            Application.DocumentManager.DocumentDestroyed += (sender, e) =>
            {
                IDocumentData data = GetDocumentData(e.Document);
                m_documents.Remove(e.Document);
                FireDocumentEvent(DocumentEventArgs.EventId.Closed, data);
            };
        }

        public static RecorderServices Instance()
        {
            return s_instance ?? new RecorderServices();
        }

        public MacroManager Macros
        {
            get { return m_macros; }
        }

        public TaskDialogUtil TaskDialogUtilities
        {
            get { return m_taskDialogs; }
        }

        // Bit 0x01: recording is disabled.
        public int RecorderFlags
        {
            get { return m_recorderFlags; }
            set
            {
                m_recorderFlags = value;
                if (RecorderFlagsChanged != null)
                    RecorderFlagsChanged(this, EventArgs.Empty);
            }
        }

        public IDocumentData GetDocumentData()
        {
            return GetDocumentData(Application.DocumentManager.MdiActiveDocument);
        }

        public IDocumentData GetDocumentData(Document doc)
        {
            if (doc == null)
                return null;
            DocumentData data;
            if (!m_documents.TryGetValue(doc, out data))
                m_documents[doc] = data = new DocumentData(doc);
            return data;
        }

        internal bool IsRecordingMacro(string name)
        {
            return m_documents.Values.Any(d => d.MacroRecorder.IsRecording && string.Compare(((MacroProxy)d.MacroRecorder.RootNode).Name, name, true) == 0);
        }

        internal static void RaiseNodeModified(object sender, NodeModifiedEventArgs e)
        {
            if (s_instance != null && s_instance.NodeModified != null)
                s_instance.NodeModified(sender, e);
        }

        internal void FireRecorderStateChanged(IRecorder recorder)
        {
            if (RecorderStateChanged != null)
                RecorderStateChanged(recorder, EventArgs.Empty);
        }

        private void FireDocumentEvent(DocumentEventArgs.EventId id, IDocumentData data)
        {
            if (CurrentDocumentChanged != null)
                CurrentDocumentChanged(this, new DocumentEventArgs(id, data));
        }

        internal static IEnumerable<INode> Flatten(INode node)
        {
            foreach (INode child in node.Children)
            {
                yield return child;
                foreach (INode descendant in Flatten(child))
                    yield return descendant;
            }
        }

        #region Playback

        private class Playback
        {
            public Document Doc;
            public DocumentData Data;
            public MacroProxy Macro;
            public List<INode> Nodes;
            public bool CommandOpen;
            public double[] LastRecorded;
            public double[] LastPlayed;
        }

        // Plays the macro's nodes on the active document's command line; a paused value asks for
        // its input (Enter keeps the recorded one), and Ctrl-C there ends the playback.
        internal void PlayMacro(MacroProxy macro)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentData data = (DocumentData)GetDocumentData(doc);
            if (data == null || data.IsPlayingBack)
                return;
            m_macros.AddToMRU(macro.Name);
            Playback playback = new Playback { Doc = doc, Data = data, Macro = macro, Nodes = Flatten(macro).ToList() };
            data.PlayingMacro = macro;
            macro.Status = MacroProxy.StatusFlag.STATUS_INPLAYBACK;
            RaiseNodeModified(macro, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.Started, macro));
            PlayFrom(playback, 0);
        }

        private void PlayFrom(Playback playback, int index)
        {
            for (; index < playback.Nodes.Count; index++)
            {
                INode node = playback.Nodes[index];
                ValueNode value = node as ValueNode;
                if (value != null && value.Paused)
                {
                    int next = index + 1;
                    playback.Doc.Prompt(string.Format("Enter a value <{0}>:", value.Value), input =>
                    {
                        if (input == null)
                        {
                            EndPlayback(playback);
                            return;
                        }
                        PlayNode(playback, node, input.Length == 0 ? null : input);
                        PlayFrom(playback, next);
                    });
                    return;
                }
                PlayNode(playback, node, null);
            }
            Send(playback, playback.CommandOpen ? "" : null);
            EndPlayback(playback);
        }

        private void PlayNode(Playback playback, INode node, string input)
        {
            if (node.Parent == playback.Macro && playback.CommandOpen)
            {
                playback.CommandOpen = false;
                Send(playback, "");
            }
            PointNode point = node as PointNode;
            if (node is CommandNode)
            {
                playback.CommandOpen = true;
                Send(playback, node.ToString());
            }
            else if (node is UserMessageNode)
            {
                playback.Doc.WriteMessage(node.ToString());
            }
            else if (point != null)
            {
                PointNode given = input == null ? null : PointNode.TryParse(input, false);
                double[] played = given != null ? given.Coordinates : point.Coordinates;
                if (given == null && point.Relative && playback.LastPlayed != null)
                    played = point.Coordinates.Select((c, i) => playback.LastPlayed[i] + c - playback.LastRecorded[i]).ToArray();
                playback.LastRecorded = point.Coordinates;
                playback.LastPlayed = played;
                if (!point.IsBasePoint)
                    Send(playback, string.Join(",", played.Select(c => c.ToString(CultureInfo.InvariantCulture))));
            }
            else
            {
                Send(playback, input ?? node.ToString());
            }
        }

        private static void Send(Playback playback, string word)
        {
            if (word != null)
                Util.SendStringToExecuteHelper(playback.Doc, word + "\n", false, false, false);
        }

        private void EndPlayback(Playback playback)
        {
            RaiseNodeModified(playback.Macro, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.Ended, playback.Macro));
            playback.Data.PlayingMacro = null;
            playback.Macro.Status = MacroProxy.StatusFlag.STATUS_NONE;
        }

        #endregion
    }
}
