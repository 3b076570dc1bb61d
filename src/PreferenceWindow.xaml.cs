/*
 * Shows a dialog that mirrors three flag bits of the ACTUI system variable as check boxes. The
 * constructor reads the variable into the boxes, and OK writes the boxes back before closing.
 * Cancel, the Escape key and the frame's close button shut the window without writing. F1 and the
 * help button open the dialog's help topic.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Autodesk.AutoCAD.Internal.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// Interaction logic for PreferenceWindow.xaml
    /// </summary>
    public partial class PreferenceWindow : Window
    {
        #region Construction

        /// <summary>
        /// Create an instance of PreferenceWindow and set initial states on this window.
        /// </summary>
        public PreferenceWindow()
        {
            InitializeComponent();

            // Instance a help provider for this window
            m_helpProvider = new HelpProvider();
            m_helpProvider.HelpTopic = "ActionRecorderPreferencesDialog";

            // This must run after InitializeComponent, because the check boxes it fills are
            // created there.
            LoadPreference();
            ShowInTaskbar = false;
        }

        #endregion

        #region Event Handler

        void OnOK(object sender, RoutedEventArgs e)
        {
            StorePreference();
            Close();
        }

        void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void OnHelp(object sender, RoutedEventArgs e)
        {
            m_helpProvider.InvokeHelp();
        }

        public void OnKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.F1)
            {
                args.Handled = true;
                m_helpProvider.InvokeHelp();
            }
            else if (args.Key == Key.Escape)
            {
                args.Handled = true;
                // Escape goes through OnCancel, so StorePreference is skipped and ACTUI stays
                // unchanged.
                OnCancel(sender, args);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Show the Preference dialog modal
        /// </summary>
        public void ShowModalWindow()
        {
            // The call goes through AutoCAD's Application, so the dialog is shown modally within
            // the host.
            Application.ShowModalWindow(this);   
        }

        #endregion
        
        #region Private Methods

        private void LoadPreference()
        {
            object value = Application.GetSystemVariable("ACTUI");
            // The variable's value is narrowed to a 16-bit integer and then treated as a set of
            // Preference flags.
            AcMrUiUtil.Preference pref = (AcMrUiUtil.Preference)Convert.ToInt16(value);

            // Masking leaves only one flag; Convert.ToBoolean turns any nonzero result into true
            // and zero into false.
            ExpandOnPlayback.IsChecked =
                Convert.ToBoolean(pref & AcMrUiUtil.Preference.ExpandOnPlayback);
            ExpandOnRecording.IsChecked =
                Convert.ToBoolean(pref & AcMrUiUtil.Preference.ExpandOnRecording);
            PromptForName.IsChecked =
                Convert.ToBoolean(pref & AcMrUiUtil.Preference.PromptForName);
        }

        private void StorePreference()
        {
            // Starting from zero means that any ACTUI bit not tied to one of these three check
            // boxes is written back as cleared.
            AcMrUiUtil.Preference pref = (AcMrUiUtil.Preference)0;
            // IsChecked is a nullable bool; comparing with true treats an indeterminate (null) box
            // as unchecked.
            if (ExpandOnPlayback.IsChecked == true)
                pref |= AcMrUiUtil.Preference.ExpandOnPlayback;

            if (ExpandOnRecording.IsChecked == true)
                pref |= AcMrUiUtil.Preference.ExpandOnRecording;

            if (PromptForName.IsChecked == true)
                pref |= AcMrUiUtil.Preference.PromptForName;

            // The flags are converted to int before the value is written back to ACTUI.
            Application.SetSystemVariable("ACTUI", (int)pref);
        }

        #endregion

        #region Private Fields

        private HelpProvider m_helpProvider;    ////// Help provider instance for Action Recorder Preference.

        #endregion

    }
}
