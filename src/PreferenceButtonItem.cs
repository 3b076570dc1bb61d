/*
 * A ribbon button that acts as its own command and opens PreferenceWindow modally over the AutoCAD
 * main window. It listens to UI state changes and allows execution only while the recorder is
 * idle.
 */
namespace Autodesk.AutoCAD.MacroRecorderUi
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media;

    public class PreferenceButtonItem : MrRibbonButton, System.Windows.Input.ICommand
    {
        public PreferenceButtonItem()
        {
            Image = Module.Resources["preferenceIcon"] as ImageSource;
            LargeImage = Module.Resources["preferenceLargeIcon"] as ImageSource;
            ToolTip = AcMrUiUtil.GetToolTip("preferenceToolTip");
            RibbonItemFactory.m_preferenceItem = this;
            CommandHandler = this;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        public void Execute(object parameter)
        {
            PreferenceWindow pw = new PreferenceWindow();
            IntPtr acadWin = Autodesk.AutoCAD.ApplicationServices.Application.MainWindow.Handle;
            // Execute blocks until the modal preference window is closed.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(acadWin, pw, true);
        }

        void SetCanExecute(bool bExecute)
        {
            if (mbExecute != bExecute)
            {
                mbExecute = bExecute;
                if (CanExecuteChanged != null)
                    CanExecuteChanged(this, new EventArgs());
            }
        }

        bool mbExecute = true;

        protected override void m_uiServices_StateChanged(object sender, UiStateChangeEventArgs ea)
        {
            if (ea.Id == StateChangeEvent.SelectedNodeChanged ||
                ea.Id == StateChangeEvent.ComboBoxSelectionChanged ||
                ea.Id == StateChangeEvent.UserInputButtonChanged)
            {
                //these events have nothing to do with enable or disable the UI
                //skip them so that we can avoid unnecessary UI refresh
                return;
            }
            // Without document data the mode counts as Idle, so the button is enabled.
            RecordingMode currentMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();
            if (docData != null)
                currentMode = docData.Mode;

            // m_mode caches the last mode seen, so only real mode changes reach SetCanExecute.
            if (m_mode == currentMode)
                return; //nothing changed

            m_mode = currentMode;
            // Example: entering Recording passes false, raises CanExecuteChanged and disables the
            // button; returning to Idle enables it again.
            SetCanExecute(currentMode == RecordingMode.Idle);
        }
    } //end of class PreferenceButtonItem
}
