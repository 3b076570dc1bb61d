// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime, Internal, DatabaseServices, Ribbon and Windows
// members that AcMrUi and the AcMr stand-in call. AutoCAD's help, Options dialog and usage logging
// (CIP) are not rebuilt: they do nothing here.
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum ErrorStatus
    {
        OK = 0,
        NotApplicable = 3,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        /// <summary>
        /// This stub takes only the global name; AutoCAD's attribute also has forms that take a
        /// group name, a local name and command flags.
        /// </summary>
        public CommandMethodAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; private set; }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    using Autodesk.AutoCAD.Runtime;

    public static class Util
    {
        // The command line: each "\n"-ended word runs on the document; an unended rest too (Ctrl-C).
        public static ErrorStatus SendStringToExecuteHelper(Document doc, string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            if (doc == null)
                return ErrorStatus.NotApplicable;
            if (activate)
                Application.DocumentManager.MdiActiveDocument = doc;

            // Each word runs at once, before this method returns, whereas AutoCAD queues the
            // string and runs it later, when the application is idle.
            string[] words = command.Split('\n');
            for (int i = 0; i < words.Length; i++)
            {
                if (i < words.Length - 1 || words[i].Length > 0)
                    doc.Execute(words[i]);
            }
            return ErrorStatus.OK;
        }
    }

    public static class Utils
    {
        private static readonly Dictionary<string, Action> s_commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

        // The cursor shown over the drawing; null for AutoCAD's own.
        public static System.Drawing.Bitmap CursorBitmap { get; set; }

        public static bool IsCommandActive(string name)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            return doc != null && doc.IsCommandActive(name);
        }

        public static void InvokeOptionsDialog(string tab, bool showOnlyTab, uint flags, bool modal)
        {
        }

        public static void AddCommand(string name, Action callback)
        {
            s_commands[name] = callback;
        }

        public static void RemoveCommand(string name)
        {
            s_commands.Remove(name);
        }

        public static bool IsCommandNameInUse(string name)
        {
            return FindCommand(name) != null;
        }

        // A command that AddCommand registered, else a [CommandMethod] of a loaded assembly.
        internal static Action FindCommand(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (s_scanned.Add(assembly))
                    ScanCommandMethods(assembly);
            }
            Action command;
            return s_commands.TryGetValue(name, out command) ? command : null;
        }

        private static void ScanCommandMethods(Assembly assembly)
        {
            if (!Array.Exists(assembly.GetReferencedAssemblies(), a => a.Name == "acmgd"))
                return;
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types; // types built on what this runtime lacks (WPF) are left out
            }
            foreach (Type type in types)
            {
                if (type == null)
                    continue;
                // Only static methods are registered here; AutoCAD also runs instance methods
                // marked [CommandMethod], creating an instance of their class for each document.
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    CommandMethodAttribute attribute = (CommandMethodAttribute)Attribute.GetCustomAttribute(method, typeof(CommandMethodAttribute));
                    if (attribute != null)
                    {
                        MethodInfo target = method;
                        s_commands[attribute.GlobalName] = () => target.Invoke(null, null);
                    }
                }
            }
        }
    }

    public class CipUtils
    {
        private static readonly CipUtils s_instance = new CipUtils();

        public static CipUtils Instance()
        {
            return s_instance;
        }

        public bool IsOperational()
        {
            return false;
        }

        public void LogRibbonItemCommandExecute(string command, string tabName, string panelName, bool isContextual, int dockState)
        {
        }
    }

    public static class DebugUtil
    {
        public static bool Verify(bool condition)
        {
            return Verify(condition, null);
        }

        public static bool Verify(bool condition, string message)
        {
            Assert(condition, message);
            return condition;
        }

        public static void Assert(bool condition)
        {
            Assert(condition, null);
        }

        public static void Assert(bool condition, string message)
        {
            System.Diagnostics.Debug.WriteLineIf(!condition, "Assertion failed: " + message);
        }
    }
}

namespace Autodesk.AutoCAD.Internal.Forms
{
    public class HelpProvider
    {
        public string HelpTopic { get; set; }

        public void InvokeHelp()
        {
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public class HostApplicationServices
    {
        private static readonly HostApplicationServices s_current = new HostApplicationServices();

        public static HostApplicationServices Current { get { return s_current; } }

        /// <summary>
        /// The key is fixed here; AutoCAD's key also names its release and product.
        /// </summary>
        public string RegistryProductRootKey { get { return "Software\\Autodesk\\AutoCAD"; } }
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    using Autodesk.Windows;

    public enum RibbonDock
    {
        Floating = 0,
        Left = 1,
        Right = 2,
        Top = 3,
        Bottom = 4,
    }

    public class RibbonPaletteSet
    {
        internal RibbonPaletteSet()
        {
            RibbonControl = new RibbonControl();
            DockState = RibbonDock.Top;
        }

        public RibbonControl RibbonControl { get; private set; }
        public bool KeepFocus { get; set; }
        public RibbonDock DockState { get; set; }
    }

    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; private set; }

        public static RibbonPaletteSet CreateRibbonPaletteSet()
        {
            if (RibbonPaletteSet == null)
                RibbonPaletteSet = new RibbonPaletteSet();
            return RibbonPaletteSet;
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    // AutoCAD's main frame: there is no window here.
    public class Window
    {
        public IntPtr Handle { get { return IntPtr.Zero; } }
    }
}
