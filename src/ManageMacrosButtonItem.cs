/*
 * A ribbon button that acts as its own ICommand. The constructor loads icons and tooltip and
 * registers the instance in RibbonItemFactory. Execute sends the transparent _ACTMANAGER command
 * to the active document.
 */
namespace Autodesk.AutoCAD.MacroRecorderUi
{
    using System;
    using System.Windows.Input;
    using System.Windows.Media;

    public class ManageMacrosButtonItem : MrRibbonButton, System.Windows.Input.ICommand
    {
        public ManageMacrosButtonItem()
        {
            Image = Module.Resources["macroManagerIcon"] as ImageSource;
            LargeImage = Module.Resources["macroManagerLargeIcon"] as ImageSource;
            ToolTip = AcMrUiUtil.GetToolTip("manageMacrosToolTip");
            CommandHandler = this;
            RibbonItemFactory.m_manageMacrosItem = this;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        /// <summary>
        /// Nothing is sent when no document is active.
        /// </summary>
        public void Execute(object parameter)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc =
                Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc,
                    "'_ACTMANAGER\n",
                    true, false, true);
            }
        }

        void SetCanExecute(bool bExecute)
        {
            // CanExecuteChanged fires only on an actual change, so repeated calls with the same
            // value cause no UI refresh.
            if (mbExecute != bExecute)
            {
                mbExecute = bExecute;
                if (CanExecuteChanged != null)
                    CanExecuteChanged(this, new EventArgs());
            }
        }

        bool mbExecute = true;
    } //end of class ManageMacrosButtonItem
}
