// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices: the application, its system variables,
// its documents and each document's command line. AutoCAD itself is not rebuilt: a "command" of its
// own is only a word that takes the words after it as input until an empty one.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void SystemVariableChangedEventHandler(object sender, SystemVariableChangedEventArgs e);

    public class SystemVariableChangedEventArgs : EventArgs
    {
        public SystemVariableChangedEventArgs(string name, bool changed)
        {
            Name = name;
            Changed = changed;
        }

        public string Name { get; private set; }
        public bool Changed { get; private set; }
    }

    public static class Application
    {
        private static readonly Dictionary<string, object> s_systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACTUI", 6 }, { "ANGBASE", 0.0 }, { "ANGDIR", 0 }, { "AUNITS", 0 }, { "AUPREC", 0 },
            { "LUNITS", 2 }, { "LUPREC", 4 }, { "UNITMODE", 0 },
            { "ACTRECPATH", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Action Recorder") },
        };
        private static readonly DocumentCollection s_documentManager = new DocumentCollection();
        private static readonly Windows.Window s_mainWindow = new Windows.Window();

        public static event SystemVariableChangedEventHandler SystemVariableChanged;
        public static event EventHandler Idle;

        public static DocumentCollection DocumentManager { get { return s_documentManager; } }
        public static Windows.Window MainWindow { get { return s_mainWindow; } }

        public static object GetSystemVariable(string name)
        {
            object value;
            if (!s_systemVariables.TryGetValue(name, out value))
                throw new ArgumentException("Unknown system variable: " + name, "name");
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            GetSystemVariable(name);
            s_systemVariables[name] = value;
            if (SystemVariableChanged != null)
                SystemVariableChanged(null, new SystemVariableChangedEventArgs(name, true));
        }

        // The host calls it when its message queue is empty.
        public static void RaiseIdle()
        {
            if (Idle != null)
                Idle(null, EventArgs.Empty);
        }

        /// <summary>
        /// The owner and persistSizeAndPosition arguments are ignored here, so the dialog has no
        /// owner window and opens at WPF's default place. AutoCAD parents the dialog to the given
        /// window and, when asked, keeps its size and position from one showing to the next.
        /// </summary>
        public static bool? ShowModalWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition)
        {
            return window.ShowDialog();
        }

        public static bool? ShowModalWindow(System.Windows.Window window)
        {
            return window.ShowDialog();
        }

        /// <summary>
        /// Also ignores owner and persistSizeAndPosition, which AutoCAD uses to parent the window
        /// and to remember its size and position.
        /// </summary>
        public static void ShowModelessWindow(IntPtr owner, System.Windows.Window window, bool persistSizeAndPosition)
        {
            window.Show();
        }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; private set; }
    }

    public class DocumentCollection
    {
        private readonly List<Document> m_documents = new List<Document>();
        private Document m_active;

        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentCollectionEventHandler DocumentDestroyed;

        public Document MdiActiveDocument
        {
            get { return m_active; }
            set
            {
                if (m_active == value)
                    return;
                m_active = value;
                if (value != null && DocumentActivated != null)
                    DocumentActivated(this, new DocumentCollectionEventArgs(value));
            }
        }

        public Document Add(string name)
        {
            Document doc = new Document(name);
            m_documents.Add(doc);
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            m_documents.Remove(doc);
            if (m_active == doc)
                MdiActiveDocument = m_documents.Count > 0 ? m_documents[m_documents.Count - 1] : null;
            if (DocumentDestroyed != null)
                DocumentDestroyed(this, new DocumentCollectionEventArgs(doc));
        }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(string globalCommandName)
        {
            GlobalCommandName = globalCommandName;
        }

        public string GlobalCommandName { get; private set; }
    }

    public delegate void InputEventHandler(object sender, InputEventArgs e);

    public class InputEventArgs : EventArgs
    {
        public InputEventArgs(string input)
        {
            Input = input;
        }

        public string Input { get; private set; }
    }

    public class Document
    {
        private readonly List<string> m_activeCommands = new List<string>();
        private string m_acadCommand;
        private Action<string> m_prompt;
        private string m_promptOwner;

        internal Document(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        // A command of AutoCAD's own starts.
        public event CommandEventHandler CommandWillStart;
        // The active command of AutoCAD's own takes a word; an empty one ends it.
        public event InputEventHandler InputAccepted;
        // Ctrl-C.
        public event EventHandler CommandCancelled;

        public void CloseAndDiscard()
        {
            Application.DocumentManager.Close(this);
        }

        public void WriteMessage(string message)
        {
            Console.WriteLine(message);
        }

        // Asks for a word: the next one on the command line goes to onInput, or null on Ctrl-C; a
        // transparent command ('NAME) runs meanwhile. The command that asks stays active until then.
        public void Prompt(string message, Action<string> onInput)
        {
            WriteMessage(message);
            string owner = m_activeCommands.Count > 0 ? m_activeCommands[m_activeCommands.Count - 1] : null;
            m_promptOwner = owner;
            m_prompt = input =>
            {
                onInput(input);
                if (m_prompt == null || m_promptOwner != owner)
                    m_activeCommands.Remove(owner);
            };
        }

        internal bool IsCommandActive(string name)
        {
            return m_activeCommands.Exists(c => string.Compare(c, name, true) == 0)
                || string.Compare(m_acadCommand, name, true) == 0;
        }

        internal void Execute(string word)
        {
            if (word.IndexOf((char)3) >= 0)
            {
                Action<string> pending = m_prompt;
                m_prompt = null;
                m_acadCommand = null;
                if (pending != null)
                    pending(null);
                if (CommandCancelled != null)
                    CommandCancelled(this, EventArgs.Empty);
                return;
            }
            string name = word.TrimStart('\'', '_');
            Action command = Utils.FindCommand(name);
            if (m_prompt != null && !(command != null && word.StartsWith("'")))
            {
                Action<string> pending = m_prompt;
                m_prompt = null;
                pending(word);
            }
            else if (command != null)
            {
                m_activeCommands.Add(name);
                try
                {
                    command();
                }
                finally
                {
                    if (m_prompt == null || m_promptOwner != name)
                        m_activeCommands.Remove(name);
                }
            }
            else if (m_acadCommand == null)
            {
                if (name.Length == 0)
                    return;
                m_acadCommand = name.ToUpperInvariant();
                if (CommandWillStart != null)
                    CommandWillStart(this, new CommandEventArgs(m_acadCommand));
            }
            else
            {
                if (word.Length == 0)
                    m_acadCommand = null;
                if (InputAccepted != null)
                    InputAccepted(this, new InputEventArgs(word));
            }
        }
    }
}
