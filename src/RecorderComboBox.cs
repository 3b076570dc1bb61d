using System.Windows.Controls;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// Implements a combo box to display all the action macros with properties.
    /// It will pop up the modaless ACTMANAGER dialog while select the manage dialog item.
    /// </summary>
    internal class RecorderComboBox : ComboBox
    {
        public RecorderComboBox()
        {
            MaxDropDownHeight = 224;
            // Static and overwritten by each new instance, so only the most recently constructed
            // combo box handles selection changes.
            m_activeCombo = this;
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            // Disable the context menu while right click this combo box.
            e.Handled = true;
        }

        protected override void OnDropDownOpened(System.EventArgs e)
        {
            base.OnDropDownOpened(e);
            // start up the status machine when click the combo box drop down button
            UiServices.Instance();
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Older instances still update their own selection but run none of the logic below.
            if (m_activeCombo != this)
                return;

            if (!RibbonItemFactory.IsAcMrLoaded)
                return;

            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            string selectedItem = this.SelectedItem as string;
            Document doc;

            // When select the manage dialog item, restore the selected item and pop up the ACTMANAGER command.
            if (RecorderComboBoxItem.IsManageDialogItem(selectedItem))
            {
                // Restore the selected item after pop-up the ACTMANAGER dialog.
                if (RibbonItemFactory.ComboboxItem.MacroList.Contains(m_preSelected))
                    this.SelectedItem = m_preSelected;
                else
                    this.SelectedItem = null;

                // Post the ACTMANAGER command
                doc = Application.DocumentManager.MdiActiveDocument;
                if (null != doc)
                    // Start the ACTMANAGER command
                    RibbonItemCmdHelper.RibbonItemSendStringToExecute(
                        doc, "'_ACTMANAGER\n", true, false, true);

                return;
            }

            // Stored before anything else so that choosing the manage item later can return to
            // this selection.
            m_preSelected = selectedItem;
            string currentItem = selectedItem;
            UIDisplayState oldDisplayState = UiServices.Instance().GetCurrentDisplayState();
            // Old and new display state are the same value; the event only reports the selection.
            UiStateChangeEventArgs args = new UiStateChangeEventArgs(
                StateChangeEvent.ComboBoxSelectionChanged, oldDisplayState, oldDisplayState, currentItem);

            UiServices.Instance().FireStateChanged(args);

            // Not switch the playback candidate during initial and in recording
            if ((UiServices.Instance().GetDocData() != null) &&
                (UiServices.Instance().GetDocData().Mode == RecordingMode.Recording))
                    return;

            if (string.IsNullOrEmpty(currentItem))
            {
                UiServices.Instance().SetDisplayState(UIDisplayState.NullState);
                return;
            }

            // Switch the playback candidate(it is actually when change the recording state from null to show top level node).
            IMacroNode candidate = RecorderServices.Instance().Macros.GetMacro(currentItem, true) as IMacroNode;
            // A name that does not resolve to an IMacroNode falls back to the null state, like an
            // empty selection.
            if (candidate == null)
            {
                UiServices.Instance().SetDisplayState(UIDisplayState.NullState);
                return;
            }

            // Fire event to change Ui
            UiServices.Instance().SetDisplayState(candidate);
        }

        ////// Remember the selected item before select the manage dialog item in the combobox.
        string m_preSelected = null;

        ////// The combobox arise the event.
        static RecorderComboBox m_activeCombo = null;
    }
}
