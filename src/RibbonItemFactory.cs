/*
 * Builds the action recorder's ribbon buttons and keeps their enabled state, icons and checked
 * state in step with the active document's recording mode. Each of the five button classes
 * registers its newest instance in a static field of RibbonItemFactory and answers ribbon clicks
 * through ICommand by being its own CommandHandler. A button subscribes to UiServices.StateChanged
 * in its base constructor only when IsAcMrLoaded is already true; otherwise ThisApplication later
 * calls RibbonItemFactory.SetupEventListener to hook the stored instances. While recording,
 * Execute sends a command string through RibbonItemCmdHelper. While idle, the user-input,
 * user-message and base-point buttons instead raise a Click on the matching context-menu item of
 * the selected tree node.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Autodesk.Windows;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public class RibbonItemFactory
    {
        /// <summary>
        /// Each field holds the most recently constructed instance of its type, assigned by that
        /// button's constructor, so SetupEventListener can reach items built before AcMr loaded. A
        /// newer instance overwrites an older one, so only the latest instance of each type gets
        /// hooked later.
        /// </summary>
        internal static RecorderButtonItem m_recorderItem = null;
        internal static PlaybackButtonItem m_playbackItem = null;
        internal static UserInputButtonItem m_userInputItem = null;
        internal static UserMessageButtonItem m_userMessageItem = null;
        internal static PreferenceButtonItem m_preferenceItem= null;

        internal static RecorderComboBoxItem m_comboboxItem = null;
        internal static BasePointButtonItem m_basePointItem = null;

        internal static ManageMacrosButtonItem m_manageMacrosItem = null;

        /// <summary>
        /// Read-only view of the stored combo box item; it stays null until a RecorderComboBoxItem
        /// registers itself.
        /// </summary>
        internal static RecorderComboBoxItem ComboboxItem
        {
            get
            {
                return m_comboboxItem;
            }
        }
        
        //Set true if acmr is loaded into AutoCAD.
        private static bool m_isAcMrLoaded = false;
        /// <summary>
        /// Read by the button base constructors: true makes them subscribe at once, false leaves
        /// them waiting for SetupEventListener. ThisApplication sets it when the AcMr assembly is
        /// found.
        /// </summary>
        public static bool IsAcMrLoaded
        {
            get
            {
                return m_isAcMrLoaded;
            }
            set
            {
                m_isAcMrLoaded = value;
            }
        }

        /// <summary>
        /// Hooks items whose constructors ran while IsAcMrLoaded was false and so skipped
        /// subscribing. Null fields are skipped, so calling it before any item exists does nothing.
        /// Each call adds another handler with +=, so it must run only once per instance to avoid
        /// duplicate event handling.
        /// </summary>
        public static void SetupEventListener()
        {
            if (m_recorderItem != null)
            {
                m_recorderItem.SetupEventListener();
            }

            if (m_playbackItem != null)
            {
                m_playbackItem.SetupEventListener();
            }

            if (m_userInputItem != null)
            {
                m_userInputItem.SetupEventListener();
            }

            if (m_userMessageItem != null)
            {
                m_userMessageItem.SetupEventListener();
            }

            if (m_preferenceItem != null)
            {
                m_preferenceItem.SetupEventListener();
            }

            if (m_comboboxItem != null)
            {
                m_comboboxItem.SetupEventListener();
            }

            if (m_basePointItem != null)
            {
                m_basePointItem.SetupEventListener();
            }

            if (m_manageMacrosItem != null)
            {
                m_manageMacrosItem.SetupEventListener();

            }
        }
    }

    /// <summary>
    /// Plain ribbon item whose only setup is a tooltip looked up under the actionTreeToolTip key.
    /// </summary>
    public class ActionRecorderTreeViewRibbonItem : RibbonItem
    {
        public ActionRecorderTreeViewRibbonItem()
        {
            this.ToolTip = AcMrUiUtil.GetToolTip("actionTreeToolTip");
        }
    }

    /// <summary>
    /// Base for the recorder's push buttons; m_mode caches the last RecordingMode a subclass
    /// reacted to and starts at Idle.
    /// </summary>
    public class MrRibbonButton : RibbonButton
    {
        protected RecordingMode m_mode = RecordingMode.Idle;

        /// <summary>
        /// The virtual SetupEventListener runs from this base constructor, so an override executes
        /// before the derived constructor body and must not depend on fields that body sets.
        /// </summary>
        public MrRibbonButton()
        {
            //Add Event Listener
            if (RibbonItemFactory.IsAcMrLoaded)
            {
                this.SetupEventListener();
            }
        }

        /// <summary>
        /// Overrides that add more events call this base method so the StateChanged subscription is
        /// kept.
        /// </summary>
        public virtual void SetupEventListener()
        {
            UiServices.Instance().StateChanged += new UiStateChangeEventHandler(m_uiServices_StateChanged);
        }

        /// <summary>
        /// Empty default; subclasses override it to refresh their image, text, enabled or checked
        /// state.
        /// </summary>
        protected virtual void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {

        }

    }

    /// <summary>
    /// Toggle-button twin of MrRibbonButton with the same subscription rule, used where IsChecked
    /// must mirror recorder state.
    /// </summary>
    public class MrToggleRibbonButton : RibbonToggleButton
    {
        protected RecordingMode m_mode = RecordingMode.Idle;

        public MrToggleRibbonButton()
        {
            //Add Event Listener
            if (RibbonItemFactory.IsAcMrLoaded)
            {
                this.SetupEventListener();
            }
        }

        public virtual void SetupEventListener()
        {
            UiServices.Instance().StateChanged += new UiStateChangeEventHandler(m_uiServices_StateChanged);
        }

        protected virtual void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {

        }
    }

    #region ButtonCommand
    /// <summary>
    /// Single button that starts recording when idle, stops it while recording and interrupts
    /// playback, choosing by the mode read at click time. Its CanExecute follows the recorder flags
    /// rather than the mode.
    /// </summary>
    public class RecorderButtonItem : MrRibbonButton, ICommand
    {   
        /// <summary>
        /// Cached CanExecute answer; starts true so the button works before any flags event
        /// arrives.
        /// </summary>
        bool mbExecute = true;
        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        /// <summary>
        /// Raises CanExecuteChanged only on a real change, so repeated flag events with the same
        /// result do not make controls requery.
        /// </summary>
        private void SetCanExecute(bool bExecute)
        {
            if (mbExecute == bExecute)
            {
                return;
            }
            mbExecute = bExecute;

            // Tell controls to refresh CanExecute
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new System.EventArgs());
            }
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Reads the mode from UiServices instead of the cached m_mode, so a click acts on the
        /// document's actual state even if no StateChanged has been handled yet. With no doc data
        /// the click does nothing.
        /// </summary>
        public void Execute(object parameter)
        {
            UIDocData docData = UiServices.Instance().GetDocData();
            if (docData == null)
            {
                return;
            }
            RecordingMode mode = docData.Mode;

            //When Mode is idle and user clicks the button "Record", the app should
            //change the mode to Recording and change button text to "Stop"
            if (mode == RecordingMode.Idle)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    if (RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, "_ACTRECORD\n", true, false, true) != ErrorStatus.OK)
                    {
                    }
                }
            }
            else if (mode == RecordingMode.Recording)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    // The leading apostrophe sends ACTSTOP as a transparent command, so it can run
                    // while another command is still in progress.
                    if (RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, "'_ACTSTOP\n", true, false, true) != ErrorStatus.OK)
                    {
                    }
                }
            }
            else if (mode == RecordingMode.Playback)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    // During playback a one-character string of character code 3 is sent directly
                    // through Util.SendStringToExecuteHelper with echo off, skipping the telemetry
                    // logging done by RibbonItemCmdHelper.
                    Util.SendStringToExecuteHelper(doc, new string((char)3, 1), true, false, false);
                }
            }

            //Update ribbon item
            this.IsEnabled = ((int)RecorderServices.Instance().RecorderFlags & 0x01) == 0;
        }

        /// <summary>
        /// Text, ShowText and a vertical layout are applied when the ribbon initializes the item,
        /// after the constructor has already set images, tooltip and handler.
        /// </summary>
        protected override void OnInitialized(System.Object sender, System.EventArgs e)
        {
        	base.OnInitialized(sender, e);
            this.Text = LocalResources.RIBBONBUTTON_DISPLAYNAME_RECORD;
            this.ShowText = true;
            this.Orientation = System.Windows.Controls.Orientation.Vertical;
        }

        /// <summary>
        /// Setting CommandHandler to this routes ribbon clicks to Execute. When AcMr is loaded, the
        /// recorder panel's visibility hook is first unhooked and then hooked again before the tab
        /// check below.
        /// </summary>
        public RecorderButtonItem()
        {
            this.Image = Module.Resources["recordIcon"] as ImageSource;
            this.LargeImage = Module.Resources["recordLargeIcon"] as ImageSource;
            this.ToolTip = AcMrUiUtil.GetToolTip("createToolTip");

            this.CommandHandler = this;

            if (RibbonItemFactory.IsAcMrLoaded)
            {
                UiServices.Instance().UnhookRecorderPanelVisibleChangedEvent();
                UiServices.Instance().HookRecorderPanelVisibleChangedEvent();

                //Force an update if panel is already active when new document created.
                RibbonPanel recorderPanel = AcMrUiUtil.GetActionRecorderPanel();

                // Tab_Activated is invoked by hand with null sender and arguments, so it must
                // accept nulls; this covers a panel whose tab was already active when the button
                // was built.
                if (recorderPanel != null && recorderPanel.Tab.IsActive == true)
                {
                    UiServices.Instance().Tab_Activated(null, null);
                }
            }

            // Registers this instance after the base constructor has run, so SetupEventListener
            // can hook it if AcMr loads later.
            RibbonItemFactory.m_recorderItem = this;
        }

        /// <summary>
        /// Adds RecorderFlagsChanged on top of the base StateChanged subscription, so CanExecute
        /// tracks the recorder flags as they change.
        /// </summary>
        public override void SetupEventListener()
        {
            base.SetupEventListener();
            RecorderServices.Instance().RecorderFlagsChanged += new RecorderFlagsChangedEventHandler(RecorderButtonItem_RecorderFlagsChanged);
        }

        void RecorderButtonItem_RecorderFlagsChanged(object services, EventArgs ea)
        {
            // CanExecute is true only while bit 0x01 of RecorderFlags is clear; for example flags
            // 0x03 mask to 0x01 and disable, while flags 0x02 mask to 0 and enable.
            SetCanExecute(((int)RecorderServices.Instance().RecorderFlags & 0x01) == 0);
        }

        /// <summary>
        /// Selection, combo box and user-input toggle events are ignored here. Missing doc data
        /// counts as Idle, and the face is swapped only when the mode differs from m_mode, so
        /// repeated events in the same mode cost nothing. Playback and Recording share the stop
        /// icon, text and tooltip; Idle restores the record face.
        /// </summary>
        protected override void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {
            if (ea.Id == StateChangeEvent.SelectedNodeChanged
                || ea.Id == StateChangeEvent.ComboBoxSelectionChanged
                || ea.Id == StateChangeEvent.UserInputButtonChanged)
            {
                return;
            }

            RecordingMode newMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();

            if (docData != null)
            {
                newMode = docData.Mode;
            }

            if (m_mode != newMode)
            {
                switch (newMode)
                {
                    case RecordingMode.Idle:
                        this.Image = Module.Resources["recordIcon"] as ImageSource;
                        this.LargeImage = Module.Resources["recordLargeIcon"] as ImageSource;
                        this.Text = LocalResources.RIBBONBUTTON_DISPLAYNAME_RECORD;
                        this.ToolTip = AcMrUiUtil.GetToolTip("createToolTip");
                        break;
                    case RecordingMode.Playback:
                        this.Image = Module.Resources["stopIcon"] as ImageSource;
                        this.LargeImage = Module.Resources["stopLargeIcon"] as ImageSource;
                        this.Text = LocalResources.RIBBONBUTTON_DISPLAYNAME_STOP;
                        this.ToolTip = AcMrUiUtil.GetToolTip("stopToolTip");
                        break;
                    case RecordingMode.Recording:
                        this.Image = Module.Resources["stopIcon"] as ImageSource;
                        this.LargeImage = Module.Resources["stopLargeIcon"] as ImageSource;
                        this.Text = LocalResources.RIBBONBUTTON_DISPLAYNAME_STOP;
                        this.ToolTip = AcMrUiUtil.GetToolTip("stopToolTip");
                        break;
                }

                m_mode = newMode;
            }
        }
    }

    /// <summary>
    /// Plays the macro named in m_macroname, which starts as the latest MRU entry and is replaced
    /// by each combo box selection carried in a StateChanged event.
    /// </summary>
    public class PlaybackButtonItem : MrRibbonButton, ICommand
    {
        bool mbExecute = true;
        /// <summary>
        /// Null or empty means nothing to play: Execute returns early and StateChanged disables the
        /// button.
        /// </summary>
        string    m_macroname;
        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        private void SetCanExecute(bool bExecute)
        {
            if (mbExecute == bExecute)
            {
                return;
            }
            mbExecute = bExecute;

            // Tell controls to refresh CanExecute
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new System.EventArgs());
            }
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Returns during playback, with DebugUtil.Verify given the condition and its result gating
        /// the return. The macro name comes from the parameter, so the caller must pass a
        /// PlaybackButtonItem; another type fails the cast and null fails at the field read.
        /// </summary>
        public void Execute(object parameter)
        {
            UIDocData docData = UiServices.Instance().GetDocData();
            if (docData == null)
            {
                return;
            }

            if (!DebugUtil.Verify(docData.Mode != RecordingMode.Playback))
            {
                return;
            }

            PlaybackButtonItem item = (PlaybackButtonItem)parameter;
            if (string.IsNullOrEmpty(item.m_macroname))
            {
                return;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                if (RibbonServices.RibbonPaletteSet != null)
                {
                    // KeepFocus on the ribbon palette is turned off before the macro is sent, when
                    // the palette exists.
                    RibbonServices.RibbonPaletteSet.KeepFocus = false;
                }
                // The macro name plus a newline is sent as a command line; a name MyMacro becomes
                // "MyMacro\n".
                RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, item.m_macroname + "\n", true, false, true);
            }
        }

        /// <summary>
        /// Uses a horizontal layout, unlike the vertical record button.
        /// </summary>
        protected override void OnInitialized(System.Object sender, System.EventArgs e)
        {
            base.OnInitialized(sender, e);
            this.Text = LocalResources.RIBBONBUTTON_DISPLAYNAME_PLAY;
            this.ShowText = true;
            this.Orientation = System.Windows.Controls.Orientation.Horizontal;
        }

        public PlaybackButtonItem()
        {
            this.Image = Module.Resources["playBackIcon"] as ImageSource;
            this.LargeImage = Module.Resources["playBackLargeIcon"] as ImageSource;
            this.ToolTip = AcMrUiUtil.GetToolTip("playbackToolTip");
            this.CommandHandler = this;

            // IsEnabled is only raised here when an MRU entry exists; with null it is left as the
            // base sets it until a combo box selection arrives.
            m_macroname = AcMrUiUtil.FindLatestActionInMRU();

            if (m_macroname != null)
            {
                this.IsEnabled = true;
            }
            RibbonItemFactory.m_playbackItem = this;
        }

        /// <summary>
        /// Selection and user-input toggle events are ignored. A combo box event replaces
        /// m_macroname with MoreInfo, which becomes null if MoreInfo is not a string. Enabled then
        /// needs a non-empty name, is forced off in Playback, and in Idle also needs doc data; for
        /// example name M1 in Idle with no doc data ends disabled, while M1 while Recording stays
        /// enabled.
        /// </summary>
        protected override void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {
            if (ea.Id == StateChangeEvent.SelectedNodeChanged
                || ea.Id == StateChangeEvent.UserInputButtonChanged)
            {
                return;
            }
            else if (ea.Id == StateChangeEvent.ComboBoxSelectionChanged)
            {
                m_macroname = ea.MoreInfo as string;
            }

            this.IsEnabled = ((!string.IsNullOrEmpty(m_macroname)));

            RecordingMode newMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();

            if (docData != null)
            {
                newMode = docData.Mode;
            }

            switch (newMode)
            {
                case RecordingMode.Idle:
                    this.IsEnabled = this.IsEnabled && (docData != null);
                    break;
                case RecordingMode.Playback:
                    this.IsEnabled = false;
                    break;
                case RecordingMode.Recording:
                    this.IsEnabled = this.IsEnabled;
                    break;
            }
        }
    }

    /// <summary>
    /// Toggle that sends ACTUSERINPUT while recording, and while idle inserts an input request at
    /// the selected tree node by clicking the node's own itemRequestInput context-menu entry.
    /// IsChecked mirrors the recorder's PauseNextRecordedNode.
    /// </summary>
    public class UserInputButtonItem : MrToggleRibbonButton, ICommand
    {
        bool mbExecute = true;
        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        private void SetCanExecute(bool bExecute)
        {
            if (mbExecute == bExecute)
            {
                return;
            }
            mbExecute = bExecute;

            // Tell controls to refresh CanExecute
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new System.EventArgs());
            }
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Needs both recorder document data and a selected tree node; if either is missing it
        /// returns, even while recording, where the node itself is not used.
        /// </summary>
        public void Execute(object parameter)
        {
            IDocumentData docData = RecorderServices.Instance().GetDocumentData();
            if (docData == null)
            {
                return;
            }

            IUiNode node = null;
            UIDocData uiData = UiServices.Instance().GetDocData();
            if (uiData != null && uiData.DisplayState != null)
            {
                node = uiData.DisplayState.SelectedNode;
            }

            if (node == null) {return;}

            if (docData.MacroRecorder.IsRecording)
            {
                // The toggle is checked before the command is sent; a later UserInputButtonChanged
                // event in StateChanged resets it from PauseNextRecordedNode.
                if (this.IsChecked == false)
                {
                    this.IsChecked = true;
                }
                // Hooking Recorder functionality to DocumentData. CIP
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    AcMrUiUtil.SetFocusToAcadMainFrame();

                    if (RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, "'_ACTUSERINPUT\n", true, false, true) != ErrorStatus.OK)
                    {
                        return;
                    }
                }
            }
            else
            {
                // Outside recording the selected node must allow input requests, otherwise the
                // click does nothing.
                if (!node.CanRequestUserInput)
                {
                    return;
                }

                // A throwaway menu is filled by the node and searched for the entry matching the
                // itemRequestInput resource; raising that entry's Click lets the tree's own
                // handler do the insertion, so both paths share one implementation.
                ContextMenu menu = new ContextMenu();
                MenuItem insertUserInputMenuItem = null;

                node.PopulateContextMenu(ref menu);
                insertUserInputMenuItem = AcMrUiUtil.FindContextMenuItem(menu, Module.Resources["itemRequestInput"] as MenuItem);
                if (!DebugUtil.Verify(null != insertUserInputMenuItem, "Can't find related context menu item."))
                {
                    return;
                }

                insertUserInputMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent, insertUserInputMenuItem));

                this.IsChecked = false;
            }
        }

        /// <summary>
        /// Starts disabled; only StateChanged enables it.
        /// </summary>
        public UserInputButtonItem()
        {
            this.Image = Module.Resources["userInputIcon"] as ImageSource;
            this.LargeImage = Module.Resources["userInputLargeIcon"] as ImageSource;
            this.IsEnabled = false;
            this.ToolTip = AcMrUiUtil.GetToolTip("userInputToolTip");
            this.CommandHandler = this;
            RibbonItemFactory.m_userInputItem = this;
        }

        /// <summary>
        /// Returns at once without recorder document data. m_mode is updated first, so the later
        /// tests on m_mode and newMode see the same value. Playback disables; Recording enables
        /// unless the active node is an IMacroNode; Idle needs an expanded tree and, on selection
        /// or reset events, a selected node whose CanRequestUserInput is true. Other Idle events
        /// keep the current enabled state.
        /// </summary>
        protected override void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {
            RecordingMode newMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();
            IDocumentData ed = RecorderServices.Instance().GetDocumentData();
            if (ed == null) { return;}
            IRecorder recorder = ed.MacroRecorder;
            if (docData != null)
            {
                newMode = docData.Mode;
            }

            if (m_mode != newMode)
            {
                m_mode = newMode;
            }

            if (newMode == RecordingMode.Playback)
            {
                this.IsEnabled = false;
            }
            else if (m_mode == RecordingMode.Recording)
            {
                INode node = recorder.ActiveNode;
                if (node is IMacroNode)
                {
                    this.IsEnabled = false;
                }
                else
                {
                    this.IsEnabled = true;
                }

                // The checked state is refreshed only for the UserInputButtonChanged event, so
                // other events leave it as it was.
                if (ea.Id == StateChangeEvent.UserInputButtonChanged)
                {
                    this.IsChecked = recorder.PauseNextRecordedNode;
                }
            }
            else
            {
                if (!UiServices.Instance().IsTreePanelExpanded)
                {
                    this.IsEnabled = false;
                    return;
                }

                IUiNode node = null;
                if (docData != null && docData.DisplayState != null)
                {
                    node = docData.DisplayState.SelectedNode;
                }

                if (ea.Id == StateChangeEvent.SelectedNodeChanged || ea.Id == StateChangeEvent.Reset)
                {
                    if (node == null)
                    {
                        this.IsEnabled = false;
                        return;
                    }

                    this.IsEnabled = node.CanRequestUserInput;
                }
                else if (ea.Id == StateChangeEvent.ComboBoxSelectionChanged)
                {
                    //do nothing
                }
                else if (ea.Id == StateChangeEvent.UserInputButtonChanged)
                {
                    this.IsChecked = recorder.PauseNextRecordedNode;
                }
            }
        }
    }

    /// <summary>
    /// Same pattern as the input button for user messages: sends ACTUSERMESSAGE while recording,
    /// otherwise clicks the itemInsertMessage entry of the selected node's context menu.
    /// </summary>
    public class UserMessageButtonItem : MrRibbonButton, ICommand
    {
        bool mbExecute = true;
        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        private void SetCanExecute(bool bExecute)
        {
            if (mbExecute == bExecute)
            {
                return;
            }
            mbExecute = bExecute;

            // Tell controls to refresh CanExecute
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new System.EventArgs());
            }
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// While recording no tree node is needed. While idle, the menu lookup alone decides
        /// whether anything happens, since no CanInsertUserMessage test is made here.
        /// </summary>
        public void Execute(object parameter)
        {
            IDocumentData docData = RecorderServices.Instance().GetDocumentData();
            if (docData == null) { return;}
            if (docData.MacroRecorder.IsRecording)
            {
                // Hooking Recorder functionality to DocumentData CIP
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    if (RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, "'_ACTUSERMESSAGE\n", true, false, true) != ErrorStatus.OK)
                    {
                        return;
                    }
                }
            }
            else
            {
                IUiNode node = null;
                UIDocData uiData = UiServices.Instance().GetDocData();
                if (uiData != null && uiData.DisplayState != null)
                {
                    node = uiData.DisplayState.SelectedNode;
                }

                if (node == null) { return;}

                ContextMenu menu = new ContextMenu();
                MenuItem insertUserMessageMenuItem = null;

                node.PopulateContextMenu(ref menu);
                insertUserMessageMenuItem = AcMrUiUtil.FindContextMenuItem(menu, Module.Resources["itemInsertMessage"] as MenuItem);
                if (!DebugUtil.Verify(null != insertUserMessageMenuItem, "Can't find related context menu item."))
                {
                    return;
                }

                insertUserMessageMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent, insertUserMessageMenuItem));
            }
        }

        public UserMessageButtonItem()
        {
            this.Image = Module.Resources["userMessageIcon"] as ImageSource;
            this.LargeImage = Module.Resources["userMessageLargeIcon"] as ImageSource;
            this.IsEnabled = false;
            this.ToolTip = AcMrUiUtil.GetToolTip("userMessageToolTip");
            this.CommandHandler = this;
            RibbonItemFactory.m_userMessageItem = this;
        }

        /// <summary>
        /// Ignores the user-input toggle event and returns with the state unchanged when UI doc
        /// data is missing. Recording always enables; Idle needs an expanded tree and a selected
        /// node, and takes CanInsertUserMessage only on selection or reset events, so combo box
        /// events keep the previous value.
        /// </summary>
        protected override void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {
            if (ea.Id == StateChangeEvent.UserInputButtonChanged)
            {
                return;
            }

            RecordingMode newMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();
            if (docData == null) { return;}

            newMode = docData.Mode;
            if (m_mode != newMode)
            {
                m_mode = newMode;
            }

            if (newMode == RecordingMode.Playback)
            {
                this.IsEnabled = false;
            }
            else if (m_mode == RecordingMode.Recording)
            {
                this.IsEnabled = true;
            }
            else
            {
                if (!UiServices.Instance().IsTreePanelExpanded)
                {
                    this.IsEnabled = false;
                    return;
                }

                IUiNode node = null;
                if (docData.DisplayState != null)
                {
                    node = docData.DisplayState.SelectedNode;
                }

                if (node == null)
                {
                    this.IsEnabled = false;
                    return;
                }

                if (ea.Id == StateChangeEvent.SelectedNodeChanged || ea.Id == StateChangeEvent.Reset)
                {
                    this.IsEnabled = node.CanInsertUserMessage;
                }
                else if (ea.Id == StateChangeEvent.ComboBoxSelectionChanged)
                {
                    //do nothing
                }
            }
        }
    }

    /// <summary>
    /// Sends ACTBASEPOINT while recording; while idle it clicks the itemInsertBasePoint entry of
    /// the selected node's context menu when that node's CanInsertBasePoint is true.
    /// </summary>
    public class BasePointButtonItem : MrRibbonButton, ICommand
    {
        bool mbExecute = true;
        public bool CanExecute(object parameter)
        {
            return mbExecute;
        }

        private void SetCanExecute(bool bExecute)
        {
            if (mbExecute == bExecute)
            {
                return;
            }
            mbExecute = bExecute;

            // Tell controls to refresh CanExecute
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new System.EventArgs());
            }
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            IDocumentData docData = RecorderServices.Instance().GetDocumentData();
            if (docData == null) { return;}
            if (docData.MacroRecorder.IsRecording)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    AcMrUiUtil.SetFocusToAcadMainFrame();
                    RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, "_ACTBASEPOINT\n", true, false, true);
                }
            }
            else
            {
                IUiNode node = null;
                UIDocData uiData = UiServices.Instance().GetDocData();
                if (uiData != null && uiData.DisplayState != null)
                {
                    node = uiData.DisplayState.SelectedNode;
                }
                if (node == null) { return;}
                if (!node.CanInsertBasePoint) { return;}

                ContextMenu menu = new ContextMenu();
                MenuItem insertBasePointMenuItem = null;

                node.PopulateContextMenu(ref menu);
                insertBasePointMenuItem = AcMrUiUtil.FindContextMenuItem(menu, Module.Resources["itemInsertBasePoint"] as MenuItem);
                if (!DebugUtil.Verify(null != insertBasePointMenuItem, "Can't find related context menu item."))
                {
                    return;
                }

                insertBasePointMenuItem.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent, insertBasePointMenuItem));
            }
        }

        public BasePointButtonItem()
        {
            this.Image = Module.Resources["basePointIcon"] as ImageSource;
            this.LargeImage = Module.Resources["basePointLargeIcon"] as ImageSource;
            this.IsEnabled = false;
            this.ToolTip = AcMrUiUtil.GetToolTip("basePointToolTip");
            this.CommandHandler = this;
            RibbonItemFactory.m_basePointItem = this;
        }

        /// <summary>
        /// While recording it is enabled only when the recorder's active node is an IMacroBaseNode,
        /// the reverse kind of test from the input button's IMacroNode check. While idle it follows
        /// CanInsertBasePoint of the selected node on every event type, not only on selection
        /// changes.
        /// </summary>
        protected override void m_uiServices_StateChanged(System.Object sender, UiStateChangeEventArgs ea)
        {
            RecordingMode newMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();
            IDocumentData ed = RecorderServices.Instance().GetDocumentData();
            if (ed == null) { return;}
            IRecorder recorder = ed.MacroRecorder;
            if (docData != null)
            {
                newMode = docData.Mode;
            }

            if (m_mode != newMode)
            {          
                m_mode = newMode;
            }

            if (newMode == RecordingMode.Playback)
            {
                this.IsEnabled = false;
            }
            else if (m_mode == RecordingMode.Recording)
            {
                INode node = recorder.ActiveNode;
                if (node is IMacroBaseNode)
                {
                    this.IsEnabled = true;
                }
                else
                {
                    this.IsEnabled = false;
                }
            }
            else
            {
                if (!UiServices.Instance().IsTreePanelExpanded)
                {
                    this.IsEnabled = false;
                    return;
                }

                IUiNode node = null;
                if (docData != null && docData.DisplayState != null)
                {
                    node = docData.DisplayState.SelectedNode;
                }

                if (node == null)
                {
                    this.IsEnabled = false;
                    return;
                }
                this.IsEnabled = node.CanInsertBasePoint;
            }
        }
    }
    #endregion //ButtonCommand
}
