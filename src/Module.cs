/*
 * Loads the WPF resource dictionary from Resources.xaml in the AcMrUi assembly the first time
 * Resources is read, then returns that cached dictionary on every later read.
 */
namespace Autodesk.AutoCAD.MacroRecorderUi
{
    using System;
    using System.Diagnostics;
    using System.Windows;

    internal class Module
    {
        internal static ResourceDictionary Resources
        {
            get
            {
                if (m_resourceDictionary == null)
                {
                    // This is a relative pack URI: the assembly short name, then the component
                    // path inside that assembly.
                    Uri uri = new Uri("/AcMrUi;component/Resources/Resources.xaml", UriKind.Relative);
                    m_resourceDictionary = (ResourceDictionary)Application.LoadComponent(uri);
                }

                Debug.Assert(m_resourceDictionary != null);
                return m_resourceDictionary;
            }
        }

        static ResourceDictionary m_resourceDictionary = null;
    }
}
