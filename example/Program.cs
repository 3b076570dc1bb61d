// A plain host in AutoCAD's place, over the stand-ins: it does AutoCAD's part and no more. It makes a
// document and the Action Recorder panel of the ribbon, loads the plug-in and then AcMr, and passes
// each line of standard input to the document's command line. It runs where WPF runs (Windows).
using System;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorderUi;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;

namespace AcMrUi.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Document doc = Application.DocumentManager.Add("Drawing1.dwg");

            // The panel as AutoCAD's menu file lays it out: the macro list before the action tree
            RibbonPanelSource source = new RibbonPanelSource { Id = "ID_PanelActionRecorder", Title = "Action Recorder" };
            source.Items.Add(new RecorderButtonItem());
            source.Items.Add(new PlaybackButtonItem());
            source.Items.Add(new RecorderComboBoxItem());
            source.Items.Add(new ActionRecorderTreeViewRibbonItem());
            source.Items.Add(new UserInputButtonItem());
            source.Items.Add(new UserMessageButtonItem());
            source.Items.Add(new BasePointButtonItem());
            source.Items.Add(new PreferenceButtonItem());
            source.Items.Add(new ManageMacrosButtonItem());
            RibbonTab tab = new RibbonTab { Id = "ID_TabManage", Title = "Manage" };
            tab.Panels.Add(new RibbonPanel { Source = source });
            RibbonControl ribbon = RibbonServices.CreateRibbonPaletteSet().RibbonControl;
            ribbon.Tabs.Add(tab);

            IExtensionApplication plugin = new ThisApplication();
            plugin.Initialize();
            Assembly.Load("AcMr");
            ribbon.ActiveTab = tab;

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Util.SendStringToExecuteHelper(Application.DocumentManager.MdiActiveDocument, line + "\n", true, false, true);
                Application.RaiseIdle();
            }
            plugin.Terminate();
        }
    }
}
