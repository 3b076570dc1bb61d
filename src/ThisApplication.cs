/*
 * Detects whether the AcMr assembly is present and tells RibbonItemFactory, either during
 * extension startup or later when that assembly loads. Initialize scans the already loaded
 * assemblies and subscribes to AssemblyLoad only if none matches; the handler then hooks ribbon
 * items created meanwhile and removes itself, and Terminate removes it in case it never fired.
 */
using System;

using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public class ThisApplication : IExtensionApplication
    {
        void IExtensionApplication.Initialize()
        {
            AppDomain currentDomain = AppDomain.CurrentDomain;
            foreach (System.Reflection.Assembly currentAssembly in currentDomain.GetAssemblies())
            {
                System.Reflection.AssemblyName myAssembly = currentAssembly.GetName();
                // The name match ignores case, so acmr or ACMR also counts.
                if (myAssembly != null && string.Compare(myAssembly.Name, "AcMr", true) == 0)
                {
                    RibbonItemFactory.IsAcMrLoaded = true;
                    return;
                }
            }
            // Handle when AssemblyLoad event is raised
            currentDomain.AssemblyLoad += new AssemblyLoadEventHandler(domain_AssemblyLoad);
        }

        void domain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            System.Reflection.Assembly loadedAssembly = args.LoadedAssembly;
            if (loadedAssembly == null)
            {
                return;
            }
            System.Reflection.AssemblyName myAssembly = loadedAssembly.GetName();
            if (myAssembly == null)
            {
                return;
            }
            if (string.Compare(myAssembly.Name, "AcMr", true) == 0)
            {
                RibbonItemFactory.IsAcMrLoaded = true;
                // Items constructed before this point skipped their subscriptions because the flag
                // was false, so they are hooked now, once.
                RibbonItemFactory.SetupEventListener();
                // Remove handler 
                AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(domain_AssemblyLoad);
            }
        }

        void IExtensionApplication.Terminate()
        {
            // A fresh delegate removes the earlier one because delegates to the same method and
            // target compare equal; if the handler is already gone this does nothing.
            AppDomain.CurrentDomain.AssemblyLoad -= new AssemblyLoadEventHandler(domain_AssemblyLoad);
        }
    }
}
