/*
 * Shows a modal WPF dialog where the user names a recorded macro, describes it and sets its
 * playback options, then checks the chosen name and saves the macro. The constructor fills the
 * fields from the macro and its registered proxy. OnNameChanged keeps the file name and the OK
 * button in step with the name box. OnOK checks the name's status: each problem shows a message
 * and returns focus to the name, while an accepted name writes the settings back and saves.
 * ShowModalDialog keeps the expander state in per-document data and returns the result field that
 * OnOK or the cancel paths set.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.IO;
using System;

using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Forms;
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.AutoCAD.MacroRecorder;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// Interaction logic for ActionMacroDialog.xaml
    /// </summary>

    public partial class ActionMacroDialog : Window
    {
        /// <summary>
        /// Maximum number of description lines; OnDescriptionChanged cuts off anything past this.
        /// </summary>
        const int m_limitedLineCount = 10;
        /// <summary>
        /// Value returned by ShowModalDialog; it starts as CancelMacro, so the dialog reports a
        /// cancel unless OnOK changes it.
        /// </summary>
        private ActionMacroDialogResult m_optResult = ActionMacroDialogResult.CancelMacro;
        private IMacroNode m_macro;
        private HelpProvider m_helpProvider;
        /// <summary>
        /// When true, a typed name that belongs to a different macro is refused outright instead of
        /// offering to overwrite it, and saving starts with SkipNameAlreadyExists.
        /// </summary>
        private bool m_bForProperties = false;

        public ActionMacroDialog(IMacroNode macro)
        {
            InitializeComponent();
            m_macro = macro;
            
            // The proxy supplies the full path and display name; FileInfo below splits the path
            // into the folder shown in one box and the file name shown in the other.
            MacroProxy proxy = RecorderServices.Instance().Macros.GetProxy(m_macro);
 
            FileInfo fileInfo = new FileInfo(proxy.PathName);
            m_tbFilePath.Text = fileInfo.DirectoryName; 
            m_tbFileName.Text = fileInfo.Name;
            m_tbName.Text = proxy.Name;

            // Copy the macro's description and three view and consistency options into the
            // controls; OnOK writes them back only when it saves.
            m_tbDesc.Text = macro.MacroDescription;
            m_cbRestoreViewAtInput.IsChecked = macro.RestoreViewAtInput;
            m_cbRestoreViewAfterPlayback.IsChecked = macro.RestoreViewAfterPlayback;
            m_cbCheckInconsistency.IsChecked = macro.CheckInconsistency;

            m_helpProvider = new HelpProvider();
            m_helpProvider.HelpTopic = "ActionMacroDialog";
 
        }

        /// <summary>
        /// Chains to the first constructor, so all fields are filled before the mode flag is set.
        /// </summary>
        public ActionMacroDialog(IMacroNode macro, bool bForProperties)
            : this(macro)
        {
            this.m_bForProperties = bForProperties;
        }

        private void FocusName()
        {
            m_tbName.Focus();
            m_tbName.SelectAll();
        }

        private void TrimContentText(int caretIndex)
        {
            int limitedIndex = m_tbDesc.GetCharacterIndexFromLineIndex(m_limitedLineCount);
            if (m_tbDesc.Text.Substring(limitedIndex-2, 2) == "\r\n")
                limitedIndex -= 2;

            m_tbDesc.Text = m_tbDesc.Text.Substring(0, limitedIndex);
            m_tbDesc.CaretIndex = caretIndex; 
        }

        /// <summary>
        /// The layout is updated first so that RenderSize and ExtentWidth reflect the path text.
        /// The tooltip with the full path appears only when the path is wider than its box.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FocusName();
            m_tbFilePath.UpdateLayout();
            if (m_tbFilePath.RenderSize.Width < m_tbFilePath.ExtentWidth)
                m_ttFilePath.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// An empty name disables OK and clears the file name; otherwise the file name is the name
        /// plus the macro file extension.
        /// </summary>
        private void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_tbName.Text))
            {
                m_btOk.IsEnabled = false;
                m_tbFileName.Text = "";
                return;
            }
            else
            {
                m_btOk.IsEnabled = true;
                m_tbFileName.Text = m_tbName.Text + MacroManager.MacroFileExt;
            }
        }
        /// <summary>
        /// Trims only when the text is non-empty and has more lines than the limit, keeping the
        /// caret where it was.
        /// </summary>
        public void OnDescriptionChanged(object sender, TextChangedEventArgs args)
        {
            if (m_tbDesc.Text != "" && m_tbDesc.LineCount > m_limitedLineCount)
            {
                TrimContentText(m_tbDesc.CaretIndex);
            }
        }

        /// <summary>
        /// Each rejected name shows a message, refocuses the name box and returns with the dialog
        /// still open; only the NotChanged case saves and closes.
        /// </summary>
        private void OnOK(object sender, EventArgs e)
        {
            IRecorderServices svc = RecorderServices.Instance();
            SaveMacroFlag flag = SaveMacroFlag.NoConfirmation;
            MacroProxy macroProxy = svc.Macros.GetProxy(m_macro);
            if (!DebugUtil.Verify(macroProxy != null))
                return;

            // This is the macro already registered under the typed name. It may be null, or it may
            // be this macro's own proxy; comparing it with macroProxy decides between a rename and
            // an overwrite.
            MacroProxy proxy = svc.Macros.GetProxy(m_tbName.Text);
            MacroNameStatus nameStatus = macroProxy.ValidateMacroName(m_tbName.Text);

            // In properties mode, saving skips the name-exists check unless an overwrite below
            // sets UserConfirmed.
            if (m_bForProperties)
                flag = SaveMacroFlag.SkipNameAlreadyExists;
            switch (nameStatus)
            {
                case MacroNameStatus.Empty:
                    DebugUtil.Assert(false, "Macro Name can not be empty!");
                    FocusName();
                    return;
                case MacroNameStatus.TooLong:
                case MacroNameStatus.BadFileName:
                    svc.TaskDialogUtilities.InvalidName(true, this, nameStatus);
                    FocusName();
                    return;
                case MacroNameStatus.Good:
                    // The typed name is either new or owned by another macro.
                    if (proxy != macroProxy)
                    {
                        if (m_bForProperties)
                        {
                            // Names the conflicting file: the existing macro's path, or the
                            // default save path when no macro has that name.
                            FileInfo fileInfo = new FileInfo(proxy != null ? proxy.PathName : MacroManager.GetDefaultSavePath(m_tbName.Text));
                            svc.TaskDialogUtilities.FileNameAlreadyExists(true, this, fileInfo.Name, fileInfo.FullName);
                            FocusName();
                            return;
                        }
 
                        // Otherwise the user is asked whether to overwrite; choosing Cancel sends
                        // them back to the name.
                        if (TaskDialogUtil.NameAlreadyExistsChoice.Cancel ==
                            svc.TaskDialogUtilities.NameAlreadyExists(true, this, m_tbName.Text))
                        {
                            FocusName();
                            return;
                        }

                        // if the file already exists, check access rights
                        if (proxy != null)
                        {
                            // A read-only file at the default save path would block the overwrite,
                            // so it is reported before anything is removed.
                            FileInfo fileInfo = new FileInfo(MacroManager.GetDefaultSavePath(m_tbName.Text));
                            if (fileInfo.Exists && fileInfo.IsReadOnly)
                            {
                                svc.TaskDialogUtilities.Error(true, this,
                                    string.Format(MacroRecorder.LocalResources.ERROR_FILE_READONLY, m_tbFileName.Text));
                                FocusName();
                                return;
                            }
                        }

                        // UserConfirmed marks an accepted overwrite, which makes NotChanged remove
                        // the old macro.
                        flag = SaveMacroFlag.UserConfirmed;
                    }
                    else
                    {
                        // the same macro file
                        m_optResult = ActionMacroDialogResult.RecordMacro;
                    }
                    // Shares the save code in the NotChanged case.
                    goto case MacroNameStatus.NotChanged;
                case MacroNameStatus.ConflictWithCommandName:
                    svc.TaskDialogUtilities.ConflictWithCommandName(true, this);
                    FocusName();
                    return;
                case MacroNameStatus.InRecording:
                    if (DebugUtil.Verify(proxy != null))
                        svc.TaskDialogUtilities.Error(true, this,
                                    string.Format(LocalResources.ACTMACRO_INRECORDING, m_tbName.Text));
                    FocusName();
                    return;

                case MacroNameStatus.InPlayback:
                    // A case-insensitive match with this macro's own name is allowed through even
                    // while it plays.
                    if (string.Compare(m_macro.Name, m_tbName.Text, true) == 0)
                    {
                        m_optResult = ActionMacroDialogResult.RecordMacro;
                        goto case MacroNameStatus.NotChanged;   // macro with the same name might be playing
                    }
                    if (DebugUtil.Verify(proxy != null))
                        svc.TaskDialogUtilities.Error(true, this,
                                    string.Format(LocalResources.ACTMACRO_INPLAYBACK, m_tbName.Text));
                    FocusName();
                    return;

                case MacroNameStatus.AutoLoadReservedName:
                    svc.TaskDialogUtilities.Error(true, this,
                                string.Format(MacroRecorder.LocalResources.ERROR_FILE_OSRESERVED, m_tbFileName.Text));
                    FocusName();
                    return;

                case MacroNameStatus.ReadOnly:
                    svc.TaskDialogUtilities.Error(true, this,
                                string.Format(MacroRecorder.LocalResources.ERROR_FILE_READONLY, m_tbFileName.Text));
                    FocusName();
                    return;

                default:
                    DebugUtil.Assert(false, "New MacroNameStatus added?");
                    FocusName();
                    return;
                // Also reached by goto from the Good and InPlayback cases.
                case MacroNameStatus.NotChanged:
                    //Only remove proxy when we are overwriting an existing one
                    if (proxy != null && proxy != macroProxy && flag == SaveMacroFlag.UserConfirmed)
                        svc.Macros.RemoveMacro(proxy.Name, false);
                    // The rename happens after the overwritten macro is removed, so the two names
                    // do not clash.
                    macroProxy.Name = m_tbName.Text;

                    m_macro.MacroDescription = m_tbDesc.Text;
                    m_macro.RestoreViewAtInput = m_cbRestoreViewAtInput.IsChecked.Value;
                    m_macro.RestoreViewAfterPlayback = m_cbRestoreViewAfterPlayback.IsChecked.Value;
                    m_macro.CheckInconsistency = m_cbCheckInconsistency.IsChecked.Value;

                    // If the save fails and the macro is not read-only, the dialog stays open; a
                    // read-only macro falls through and closes with RecordMacro.
                    if (!svc.Macros.SaveMacro(m_macro, flag))
                    {
                        if (!macroProxy.ReadOnly) // not ActionRecorderReservedName or ReadOnly, keep modal
                        {
                            FocusName();
                            return; // keep the dialog box if SaveMacro fails
                        }
                    }

                    m_optResult = ActionMacroDialogResult.RecordMacro;

                    // Updates the UI display state for the saved macro before the dialog closes.
                    UiServices.Instance().SetDisplayState(m_macro);

                    Close();
                    break;
            }
        }

        private void OnCancel(object sender, EventArgs e)
        {
            // Any earlier RecordMacro set by a failed save is reset, so cancelling always reports
            // a cancel.
            m_optResult = ActionMacroDialogResult.CancelMacro;
            Close();
        }

        /// <summary>
        /// Marking each key as handled stops it from reaching other handlers; F1 opens help and
        /// Escape cancels just as OnCancel does.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs args)
        {
            //If they press F1 then bring up the help
            if( Key.F1 == args.Key )
            {
                args.Handled = true;
                m_helpProvider.InvokeHelp();
            }

            // If they press escape then cancel the macro

            if (Key.Escape == args.Key)
            {
                args.Handled = true;
                m_optResult = ActionMacroDialogResult.CancelMacro;
                Close(); 
            }
        }

        private void OnHelp(object sender, EventArgs e)
        {
            m_helpProvider.InvokeHelp();
        }

        /// <summary>
        /// Uses AutoCAD's main window as owner. The expander state is read from the document data
        /// before showing and stored after closing, so it carries over between uses. Without
        /// document data the dialog is never shown and CancelMacro is returned.
        /// </summary>
        public ActionMacroDialogResult ShowModalDialog()
        {
            UIDocData data = UiServices.Instance().GetDocData();
            if (!DebugUtil.Verify(data != null))
                return ActionMacroDialogResult.CancelMacro;

            m_expander.IsExpanded = data.IsDialogExpanded;

            IntPtr hwnd = AcAp.MainWindow.Handle; // main window must have handle
            AcAp.ShowModalWindow(hwnd, this, false);
            data.IsDialogExpanded = m_expander.IsExpanded;
            return m_optResult;
        }

        /// <summary>
        /// Same as the overload above, but it is owned by the given WPF window and shown with
        /// ShowDialog.
        /// </summary>
        public ActionMacroDialogResult ShowModalDialog(Window owner)
        {
            UIDocData data = UiServices.Instance().GetDocData();
            if (!DebugUtil.Verify(data != null))
                return ActionMacroDialogResult.CancelMacro;

            Owner = owner;
            m_expander.IsExpanded = data.IsDialogExpanded;
            ShowDialog();
            data.IsDialogExpanded = m_expander.IsExpanded;
            return m_optResult;
        }
    }

}
