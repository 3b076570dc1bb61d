// Stand-in for AcMr's macro store (Autodesk.AutoCAD.MacroRecorder): the macros kept as files in the
// folder that ACTRECPATH names, their names, the most recently used list, and their events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public enum MacroNameStatus
    {
        NotChanged = 0, valid = NotChanged,           // free and valid
        Good = 1, fileExists = Good,                  // a macro has this name
        Empty = 2, macroEmpty = Empty,
        TooLong = 3, invalidName = TooLong,
        BadFileName = 4, invalidChar = BadFileName,
        ConflictWithCommandName = 5, commandExists = ConflictWithCommandName,
        AutoLoadReservedName = 6, osReserved = AutoLoadReservedName,
        ReadOnly = 7, writeProtect = ReadOnly,
        InPlayback = 8, inPlayback = InPlayback,
        InRecording = 9, inRecording = InRecording,
    }

    public enum SaveMacroFlag
    {
        NoConfirmation = 0,
        UserConfirmed = 1,
        SkipNameAlreadyExists = 2,
        RENAME = 3,
    }

    // A macro: its root node, and what the store knows of it.
    public class MacroProxy : Node, IMacroNode, IEditable
    {
        private const int MaxNameLength = 31;
        private static readonly string[] s_reservedNames = { "CON", "PRN", "AUX", "NUL" };

        public enum StatusFlag
        {
            STATUS_NONE = 0,
            STATUS_INPLAYBACK = 1,
        }

        internal MacroProxy(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public string MacroDescription { get; set; }
        public bool RestoreViewAtInput { get; set; }
        public bool RestoreViewAfterPlayback { get; set; }
        public bool CheckInconsistency { get; set; }
        public StatusFlag Status { get; internal set; }

        // The name under which the store keeps it; null until saved.
        internal string SavedName { get; set; }

        public string PathName
        {
            get { return MacroManager.GetDefaultSavePath(SavedName ?? Name); }
        }

        public bool ReadOnly
        {
            get { return File.Exists(PathName) && new FileInfo(PathName).IsReadOnly; }
        }

        public bool IsEditable
        {
            get { return !ReadOnly; }
        }

        public MacroNameStatus ValidateMacroName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return MacroNameStatus.Empty;
            if (name.Length > MaxNameLength)
                return MacroNameStatus.TooLong;
            if (!name.All(c => char.IsLetterOrDigit(c) || c == '-' || c == '_'))
                return MacroNameStatus.BadFileName;
            string upper = name.ToUpperInvariant();
            if (s_reservedNames.Contains(upper) || (upper.Length == 4 && (upper.StartsWith("COM") || upper.StartsWith("LPT")) && char.IsDigit(upper[3])))
                return MacroNameStatus.AutoLoadReservedName;
            if (ReadOnly)
                return MacroNameStatus.ReadOnly;
            RecorderServices services = RecorderServices.Instance();
            MacroProxy other = services.Macros.GetProxy(name);
            if (other != null && other.Status == StatusFlag.STATUS_INPLAYBACK)
                return MacroNameStatus.InPlayback;
            if (services.IsRecordingMacro(name))
                return MacroNameStatus.InRecording;
            if (other != null)
                return MacroNameStatus.Good;
            if (Utils.IsCommandNameInUse(name))
                return MacroNameStatus.ConflictWithCommandName;
            return MacroNameStatus.NotChanged;
        }

        public override string ToString()
        {
            return Name;
        }

        internal override string Save()
        {
            throw new InvalidOperationException("A macro is not a node of another macro.");
        }

        // The file: the description, the three options, then a line per node with its depth.
        internal List<string> ToLines()
        {
            List<string> lines = new List<string>();
            lines.Add(Escape(MacroDescription));
            lines.Add(string.Concat(RestoreViewAtInput ? "1" : "0", RestoreViewAfterPlayback ? "1" : "0", CheckInconsistency ? "1" : "0"));
            AddLines(lines, this, 0);
            return lines;
        }

        private static void AddLines(List<string> lines, INode parent, int depth)
        {
            foreach (Node child in parent.Children)
            {
                lines.Add(depth + "\t" + child.Save());
                AddLines(lines, child, depth + 1);
            }
        }

        internal static MacroProxy FromLines(string name, IList<string> lines)
        {
            MacroProxy macro = new MacroProxy(name);
            macro.MacroDescription = Uri.UnescapeDataString(lines[0]);
            macro.RestoreViewAtInput = lines[1][0] == '1';
            macro.RestoreViewAfterPlayback = lines[1][1] == '1';
            macro.CheckInconsistency = lines[1][2] == '1';
            List<INode> parents = new List<INode> { macro };
            foreach (string line in lines.Skip(2))
            {
                string[] fields = line.Split('\t');
                int depth = int.Parse(fields[0]);
                Node node = Load(fields[1], fields[2], fields[3]);
                parents[depth].Children.Add(node);
                parents.RemoveRange(depth + 1, parents.Count - depth - 1);
                parents.Add(node);
            }
            return macro;
        }
    }

    public interface IMacroManager
    {
    }

    public delegate void MacroNameCollectionEventHandler(object sender, MacroProxyModifiedEventArgs ea);

    public class MacroProxyModifiedEventArgs : EventArgs
    {
        public enum EventId
        {
            Renamed = 1, Rename = Renamed, ActionRecordingPostRename = Renamed,
            Deleted = 2, Erase = Deleted, ActionRecordingPostRemove = Deleted,
            Saved = 3, Add = Saved, ActionRecordingPostSave = Saved,
            CollectionCleared = 4, CollectionChanged = CollectionCleared, ActionRecordingSaved = CollectionCleared,
            Modify = 5,
            ActionRecordingCancelSave = 6,
        }

        public MacroProxyModifiedEventArgs(EventId id, MacroProxy proxy, string originalMacroName)
        {
            Id = id;
            Proxy = proxy;
            OriginalMacroName = originalMacroName;
        }

        public EventId Id { get; private set; }
        public MacroProxy Proxy { get; private set; }
        public string OriginalMacroName { get; private set; }
    }

    public delegate void MacroMRUListEventHandler(object sender, MacroMRUListEventArgs ea);

    public class MacroMRUListEventArgs : EventArgs
    {
        public enum EventId
        {
            Add = 1,
            Select = 2,
            Erase = 3,
        }

        public MacroMRUListEventArgs(EventId id, string macroName)
        {
            Id = id;
            MacroName = macroName;
        }

        public EventId Id { get; private set; }
        public string MacroName { get; private set; }
    }

    public class MacroManager : IMacroManager
    {
        public const string MacroFileExt = ".actm";
        private const int MaxMRUCount = 3;

        private readonly SortedDictionary<string, MacroProxy> m_macros = new SortedDictionary<string, MacroProxy>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_mruList = new List<string>();

        public event MacroNameCollectionEventHandler MacroCollectionModified;
        public event MacroMRUListEventHandler MacroMRUListModified;

        internal MacroManager()
        {
            Load();
            Application.SystemVariableChanged += (sender, e) =>
            {
                if (string.Compare(e.Name, "ACTRECPATH", true) != 0)
                    return;
                Load();
                FireCollection(MacroProxyModifiedEventArgs.EventId.CollectionChanged, null, null);
            };
        }

        public static string GetDefaultSavePath(string name)
        {
            return Path.Combine((string)Application.GetSystemVariable("ACTRECPATH"), name + MacroFileExt);
        }

        public ICollection<string> MacroNames
        {
            get { return m_macros.Keys; }
        }

        public IList<string> MRUList
        {
            get { return m_mruList; }
        }

        // Re-reads the folder.
        private void Load()
        {
            foreach (string name in m_macros.Keys)
                Utils.RemoveCommand(name);
            m_macros.Clear();
            m_mruList.Clear();
            string folder = Path.GetDirectoryName(GetDefaultSavePath("x"));
            if (!Directory.Exists(folder))
                return;
            foreach (string path in Directory.GetFiles(folder, "*" + MacroFileExt))
            {
                MacroProxy macro = MacroProxy.FromLines(Path.GetFileNameWithoutExtension(path), File.ReadAllLines(path));
                Add(macro);
            }
        }

        private void Add(MacroProxy macro)
        {
            macro.SavedName = macro.Name;
            m_macros[macro.Name] = macro;
            string name = macro.Name;
            Utils.AddCommand(name, () => RecorderServices.Instance().PlayMacro(GetProxy(name)));
        }

        // "load": whether to read it in; the stand-in holds every macro read.
        public IMacroNode GetMacro(string name, bool load)
        {
            return GetProxy(name);
        }

        public MacroProxy GetProxy(IMacroNode macro)
        {
            return macro as MacroProxy;
        }

        public MacroProxy GetProxy(string name)
        {
            MacroProxy macro;
            return name != null && m_macros.TryGetValue(name, out macro) ? macro : null;
        }

        internal string NextDefaultName()
        {
            for (int i = 1; ; i++)
            {
                string name = "ActMacro" + i.ToString("000");
                if (GetProxy(name) == null && !File.Exists(GetDefaultSavePath(name)))
                    return name;
            }
        }

        public bool SaveMacro(IMacroNode macroNode, SaveMacroFlag flag)
        {
            MacroProxy macro = GetProxy(macroNode);
            MacroProxy other = GetProxy(macro.Name);
            string path = GetDefaultSavePath(macro.Name);
            if ((other != null && other != macro) || (File.Exists(path) && new FileInfo(path).IsReadOnly))
                return false;

            string oldName = macro.SavedName;
            string oldPath = macro.PathName;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, macro.ToLines());

            if (oldName == null)
            {
                Add(macro);
                FireCollection(MacroProxyModifiedEventArgs.EventId.Saved, macro, null);
                AddToMRU(macro.Name);
            }
            else if (oldName != macro.Name)
            {
                if (string.Compare(oldPath, path, true) != 0)
                    File.Delete(oldPath);
                m_macros.Remove(oldName);
                Utils.RemoveCommand(oldName);
                Add(macro);
                FireCollection(MacroProxyModifiedEventArgs.EventId.Renamed, macro, oldName);
                int index = m_mruList.FindIndex(n => string.Compare(n, oldName, true) == 0);
                if (index >= 0)
                {
                    m_mruList[index] = macro.Name;
                    FireMRU(MacroMRUListEventArgs.EventId.Erase, oldName);
                    FireMRU(MacroMRUListEventArgs.EventId.Add, macro.Name);
                }
            }
            else
            {
                FireCollection(MacroProxyModifiedEventArgs.EventId.Modify, macro, null);
            }
            return true;
        }

        // An action of a saved macro that is added, removed or modified is written to its file at once.
        internal void OnNodeModified(object sender, NodeModifiedEventArgs e)
        {
            MacroProxy macro = Node.Root((INode)sender) as MacroProxy;
            if (e.Id >= NodeModifiedEventArgs.EventId.Added && macro != null && macro.SavedName != null && !macro.ReadOnly)
                File.WriteAllLines(macro.PathName, macro.ToLines());
        }

        public void RemoveMacro(string name, bool deleteFile)
        {
            MacroProxy macro = GetProxy(name);
            if (macro == null)
                return;
            if (deleteFile && File.Exists(macro.PathName))
                File.Delete(macro.PathName);
            m_macros.Remove(name);
            Utils.RemoveCommand(name);
            FireCollection(MacroProxyModifiedEventArgs.EventId.Deleted, macro, null);
            if (m_mruList.Remove(macro.Name))
                FireMRU(MacroMRUListEventArgs.EventId.Erase, macro.Name);
            macro.SavedName = null;
        }

        // A copy under the next default name, saved.
        public IMacroNode CloneMacro(IMacroNode macroNode)
        {
            MacroProxy macro = MacroProxy.FromLines(NextDefaultName(), GetProxy(macroNode).ToLines());
            SaveMacro(macro, SaveMacroFlag.NoConfirmation);
            return macro;
        }

        // A played or saved macro goes to the top of the MRU list.
        internal void AddToMRU(string name)
        {
            int index = m_mruList.FindIndex(n => string.Compare(n, name, true) == 0);
            if (index == 0)
                return;
            if (index > 0)
            {
                m_mruList.RemoveAt(index);
                m_mruList.Insert(0, name);
                FireMRU(MacroMRUListEventArgs.EventId.Select, name);
                return;
            }
            if (m_mruList.Count == MaxMRUCount)
            {
                string last = m_mruList[MaxMRUCount - 1];
                m_mruList.RemoveAt(MaxMRUCount - 1);
                FireMRU(MacroMRUListEventArgs.EventId.Erase, last);
            }
            m_mruList.Insert(0, name);
            FireMRU(MacroMRUListEventArgs.EventId.Add, name);
        }

        private void FireCollection(MacroProxyModifiedEventArgs.EventId id, MacroProxy macro, string originalName)
        {
            if (MacroCollectionModified != null)
                MacroCollectionModified(this, new MacroProxyModifiedEventArgs(id, macro, originalName));
        }

        private void FireMRU(MacroMRUListEventArgs.EventId id, string name)
        {
            if (MacroMRUListModified != null)
                MacroMRUListModified(this, new MacroMRUListEventArgs(id, name));
        }
    }
}
