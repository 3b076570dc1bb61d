/*
 * Keeps the macro recorder UI in step with the recorder through a lazily created singleton that
 * subscribes to recorder, macro-collection, system-variable and application-idle events.
 * Per-document UI data holds the mode, unit variables and record and play display states; it is
 * built on demand and dropped when a document closes. Idle display states are kept per macro name,
 * with one of them marked current. The recording and playback start and end handlers choose which
 * display state to show. SetDisplayState(UIDisplayState) is the only place the shown state is
 * replaced, and it raises StateChanged with both the new and the previous state.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using Autodesk.Windows;

using Microsoft.Win32;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    internal class UiServices : IDisposable
    {        
        /// <summary>
        /// Shared instance, created by the first call to Instance() made while RecorderServices
        /// exists.
        /// </summary>
        private static UiServices m_uiServices = null;

        //-----------------------------------------------------//
        // core services
        private RecorderServices m_recServices;
        
        /// <summary>
        /// Static map shared by the class; CreateUiNode hands every recorder node to it to get the
        /// matching UI node.
        /// </summary>
        private static UiNodeMap m_nodeTypeMap = new UiNodeMap();

        //identify whether RecorderPanel is expanded
        #region bool m_IsTreePanelExpanded
        private bool m_IsTreePanelExpanded = false;

        public bool IsTreePanelExpanded
        {
            get {return m_IsTreePanelExpanded;}
            set 
            {
                m_IsTreePanelExpanded = value;
                              
            }
        }// IsTreePanelExpanded
        #endregion

        /// <summary>
        /// Ribbon panel whose tab events are hooked; stays null when no action recorder panel was
        /// found at construction.
        /// </summary>
        private RibbonPanel panel = null;

        #region private RecorderTreeView m_treeview
        private RecorderTreeView m_treeview = null;

        public RecorderTreeView TreePanel
        {
            get { return m_treeview; }
            set { m_treeview = value; }
        }// TreePanel
        #endregion

        /// <summary>
        /// Per-document UI data, filled lazily by GetDocData and pruned when the recorder reports
        /// that a document closed.
        /// </summary>
        private Dictionary<Document, UIDocData> m_docDataColl = new Dictionary<Document, UIDocData>();
        /// <summary>
        /// Display states used while idle, keyed by macro name, with one marked Current; ending a
        /// recording or playback, renaming, deleting, saving and clearing macros all rewrite it.
        /// </summary>
        private UiDisplayStateCollection m_idleDisplayStates = new UiDisplayStateCollection();
        /// <summary>
        /// The state currently shown. It starts as the NullState sentinel, which the code compares
        /// by reference to mean nothing is shown.
        /// </summary>
        private UIDisplayState m_currentDisplayState = UIDisplayState.NullState;

        #region UiServices c'tor

        /// <summary>
        /// Subscribes to the recorder, macro manager, system-variable and idle events and then
        /// hooks the ribbon tab events. If the recorder services instance is not a
        /// RecorderServices, it returns before subscribing anything.
        /// </summary>
        private UiServices()
        {
            m_recServices = RecorderServices.Instance() as RecorderServices;

            if (!DebugUtil.Verify(m_recServices != null))
                return;

            m_recServices.CurrentDocumentChanged += new CurrentDocumentChangedEventHandler(recServices_CurrentDocumentChanged);
            m_recServices.NodeModified += new NodeModifiedEventHandler(recServices_NodeModified);
            m_recServices.RecorderStateChanged += new RecorderStateChangedEventHandler(recServices_RecorderStateChanged);
            m_recServices.Macros.MacroCollectionModified += new MacroNameCollectionEventHandler(recServices_MacroCollectionModified);
            m_recServices.Macros.MacroMRUListModified += new MacroMRUListEventHandler(Macros_MacroMRUListModified);

            Autodesk.AutoCAD.ApplicationServices.Application.SystemVariableChanged += new SystemVariableChangedEventHandler(Application_SystemVariableChanged);
            
            Application.Idle += new EventHandler(Application_Idle);
            
            HookRecorderPanelVisibleChangedEvent();
        }
        #endregion

        #region UiServices singleton

        //
        // Factory method
        //
        public static UiServices Instance()
        {
            // Returns null without creating the singleton while RecorderServices has no instance,
            // so a later call can still create it.
            if (RecorderServices.Instance() == null)
                return null;

            if (m_uiServices == null)
                m_uiServices = new UiServices();

            return m_uiServices; 
        }
        #endregion

        internal bool ShowAllNodes
        {
            get {return m_bShowAllNodes;}
        }

        private static bool m_bShowAllNodes = false;
        /// <summary>
        /// Reads SHOWALLNODES once per process; only the exact string "1" turns it on, so values
        /// such as "true" or "yes" leave ShowAllNodes false.
        /// </summary>
        static UiServices() {
            m_bShowAllNodes = Environment.GetEnvironmentVariable("SHOWALLNODES") == "1";
        }

        #region event StateChangeEventHandler StateChanged
        /// <summary>
        /// Custom accessors keep subscribers in m_HandlerList, which FireStateChanged invokes
        /// directly.
        /// </summary>
        public event UiStateChangeEventHandler StateChanged
        {
            add { m_HandlerList += value; }
            remove { m_HandlerList -= value; }
        }
        private UiStateChangeEventHandler m_HandlerList;
        #endregion

        #region RecorderServices RecorderServices
        public RecorderServices RecorderServices
        {
            get {return m_recServices;}
            set {m_recServices = value;}
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Removes the handlers added in the constructor; C# delegate removal matches on target and
        /// method, so the fresh delegate instances here detach the originals.
        /// </summary>
        public void Dispose()
        {
            m_recServices.CurrentDocumentChanged -= new CurrentDocumentChangedEventHandler(recServices_CurrentDocumentChanged);
            m_recServices.NodeModified -= new NodeModifiedEventHandler(recServices_NodeModified);
            m_recServices.RecorderStateChanged -= new RecorderStateChangedEventHandler(recServices_RecorderStateChanged);
            m_recServices.Macros.MacroCollectionModified -= new MacroNameCollectionEventHandler(recServices_MacroCollectionModified);
            m_recServices.Macros.MacroMRUListModified -= new MacroMRUListEventHandler(Macros_MacroMRUListModified);

            Autodesk.AutoCAD.ApplicationServices.Application.SystemVariableChanged -= new SystemVariableChangedEventHandler(Application_SystemVariableChanged);

            Application.Idle -= new EventHandler(Application_Idle);

            UnhookRecorderPanelVisibleChangedEvent();
        }

        #endregion

        #region UIDocData mamagement methods

        public UIDocData GetDocData()
        {
            // Uses the active document, so this returns null when no document is open.
            return GetDocData(Application.DocumentManager.MdiActiveDocument);
        }

        /// <summary>
        /// Returns null for a null document; otherwise it creates and caches a UIDocData the first
        /// time a document is seen, so every later call for that document returns the same object.
        /// </summary>
        public UIDocData GetDocData(Document doc)
        {
            if (doc == null)
                return null;

            UIDocData docData = null;

            if (!m_docDataColl.TryGetValue(doc, out docData))
            {
                docData = new UIDocData(doc);
                m_docDataColl[doc] = docData;
            }

            return docData;
        }

        public INode CurrentMacro
        {
            get
            {
                // Null when nothing is shown; otherwise it is the recorder node behind the shown
                // state's macro node.
                if (m_currentDisplayState != UIDisplayState.NullState)
                    return m_currentDisplayState.UiMacroNode.INode;
                return null;
            }
        }

        internal UIDisplayState CurrentIdleDisplayState
        {
            get
            {
                return m_idleDisplayStates.Current;
            }
        }

        internal UIDisplayState GetDisplayState(Document doc)
        {
            // With no document, and so no document data, it falls back to the idle Current state.
            UIDocData docData = GetDocData(doc);

            if (docData != null)
                return docData.DisplayState;

            return CurrentIdleDisplayState;
        }

        public UIDisplayState GetCurrentDisplayState()
        {
            return GetDisplayState(Application.DocumentManager.MdiActiveDocument);
        }
        #endregion

        //-----------------------------------------------------------------------//

        public static UiNodeMap NodeMap
        {
            get { return m_nodeTypeMap; } 
        }

        #region event MacroMRUListEventHandler MacroMRUListChanged

        public event MacroMRUListEventHandler MacroMRUListChanged;
        #endregion

        #region event MacroNameCollectionEventHandler MacroNameCollectionChanged

        public event MacroNameCollectionEventHandler MacroNameCollectionChanged;
        #endregion

        #region virtual void FireStateChanged(StateChangeEvent eId)
        /// <summary>
        /// Raises the event with the current display state as both the new and the previous state,
        /// for notifications that do not switch states.
        /// </summary>
        internal virtual void FireStateChanged(StateChangeEvent eId)
        {
            UiStateChangeEventArgs ea = new UiStateChangeEventArgs(eId, m_currentDisplayState, m_currentDisplayState);
            this.FireStateChanged(ea);
        }
        
        internal virtual void FireStateChanged(UiStateChangeEventArgs e)
        {
            if (m_HandlerList != null)
            {
                m_HandlerList(this, e);
            }
        }

        #endregion

        #region void FireSelectedNodeChanged(IUiNode node)
        internal void FireSelectedNodeChanged(IUiNode node)
        {
            // Same pattern as FireStateChanged(eId), but it also carries the node that was
            // selected.
            this.FireStateChanged(new UiStateChangeEventArgs(StateChangeEvent.SelectedNodeChanged, m_currentDisplayState, m_currentDisplayState, node));
        }
        #endregion

        //----------------------------------------------------------------------------------------------------//

        #region void recServices_CurrentDocumentChanged(object services, DocumentEventArgs ea)

        internal void recServices_CurrentDocumentChanged(object services, DocumentEventArgs ea)
        {
            // Event ids other than these three are ignored.
            switch (ea.Id)
            {
                case DocumentEventArgs.EventId.Closed:
                    // A closed document's UI data is discarded, so if it is opened again
                    // GetDocData builds fresh data; the panel animation goes idle.
                    m_docDataColl.Remove(ea.docData.Doc);
                    AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);
                    break;

                case DocumentEventArgs.EventId.Actived:
                    {
                        // Activation shows the document's own display state and resumes the
                        // animation for that document's mode.
                        this.SetDisplayState(this.GetDisplayState(ea.docData.Doc));
                        UIDocData docData = this.GetDocData(ea.docData.Doc);
                        if (docData != null)
                        {
                            AcMrUiUtil.StartRecorderPanelAnimation(docData.Mode);
                        }
                        break;
                    }
                case DocumentEventArgs.EventId.Changing:
                    {
                        // Same as activation, except the animation is first set to Idle and only
                        // then to the document's mode.
                        this.SetDisplayState(this.GetDisplayState(ea.docData.Doc));
                        UIDocData docData = this.GetDocData(ea.docData.Doc);
                        if (docData != null)
                        {
                            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);
                            AcMrUiUtil.StartRecorderPanelAnimation(docData.Mode);
                        }
                        break;
                    }
            }
        } // recServices_CurrentDocumentChanged
        #endregion

        #region void recServices_NodeModified(object senderNode, NodeModifiedEventArgs ea)

        internal void recServices_NodeModified(object senderNode, NodeModifiedEventArgs ea)
        {
            // Senders that are neither a recorder node nor the macro manager are flagged in debug
            // and ignored.
            if (!DebugUtil.Verify(senderNode is INode || senderNode is IMacroManager))
                return;

            if ((senderNode is IMacroNode) && (ea.Node is IMacroNode))
            {
                IMacroNode node = ea.Node as IMacroNode;

                // Only root macro nodes, those with no parent, drive playback: Started calls
                // StartPlayback and Ended calls EndPlayback. Other ids and nested macro nodes
                // leave the display alone.
                if ((node != null) && (node.Parent == null))
                {
                    if (ea.Id == NodeModifiedEventArgs.EventId.Started)
                        this.StartPlayback(node);
                    else if (ea.Id == NodeModifiedEventArgs.EventId.Ended)
                        EndPlayback(ea.Node as IMacroNode);
                }
            }
        }
        #endregion

        #region recServices_RecorderStateChanged(Object senderRecorder, EventArgs ea)

        internal void recServices_RecorderStateChanged(Object senderRecorder, EventArgs ea)
        {
            // Takes the root node of the active document's recorder; any mode other than Recording
            // is handled as the end of recording.
            IMacroNode node = m_recServices.GetDocumentData().MacroRecorder.RootNode as IMacroNode;

            if (this.GetDocData().Mode == RecordingMode.Recording)
                this.StartRecording(node);
            else this.EndRecording(node);
        }
        #endregion

        #region void Macros_MacroMRUListModified(object macroMgr, MacroMRUListEventArgs ea)

        void Macros_MacroMRUListModified(object macroMgr, MacroMRUListEventArgs ea)
        {
            // Relays MRU-list changes to UI subscribers, keeping the macro manager as the sender.
            if (MacroMRUListChanged != null)
                MacroMRUListChanged(macroMgr, ea);
        }
        #endregion

        #region void recServices_MacroCollectionModified(object macroMgr, MacroProxyModifiedEventArgs ea)

        internal void recServices_MacroCollectionModified(object macroMgr, MacroProxyModifiedEventArgs ea)
        {
            // Subscribers are told first, before the argument checks below, so they hear of every
            // change, including a cleared collection.
            if (MacroNameCollectionChanged != null)
                MacroNameCollectionChanged(macroMgr, ea);

            if (!DebugUtil.Verify(null != ea))
                return;

            // Clearing the macro collection drops every idle display state but does not change the
            // state currently shown.
            if (ea.Id == MacroProxyModifiedEventArgs.EventId.CollectionCleared)
            {
                m_idleDisplayStates.Clear();
                return;
            }
            else if (!DebugUtil.Verify(null != ea.Proxy))
                return;

            UIDisplayState currDispState = GetCurrentDisplayState();
            MacroProxy proxy = ea.Proxy;
            string newMacroName = proxy.Name;

            if (ea.Id == MacroProxyModifiedEventArgs.EventId.Renamed ||
                ea.Id == MacroProxyModifiedEventArgs.EventId.Deleted)
            {
                // Handle renaming and deletion
                UIDisplayState tmpUIDispState = null;

                // A rename or delete removes any idle state stored under the proxy's Name.
                if (m_idleDisplayStates.TryGetValue(newMacroName, out tmpUIDispState))
                    m_idleDisplayStates.Remove(newMacroName);

                // When the state found under that name is the one shown, the second MRU entry
                // (index 1) is shown instead. That gives NullState if the list has fewer than two
                // names or that name has no idle state. Example: with MRU [A, B] and a stored
                // state for B, B's state is shown; with MRU [A], nothing is shown.
                if (tmpUIDispState == currDispState)
                {
                    // The current macro is changed, then need to be updated
                    if (m_recServices.Macros.MRUList.Count < 2)
                        this.SetDisplayState(UIDisplayState.NullState);
                    else
                    {
                        string anotherName = m_recServices.Macros.MRUList[1];
                        UIDisplayState anotherDispState = null;

                        if (!m_idleDisplayStates.TryGetValue(anotherName, out anotherDispState))
                            anotherDispState = UIDisplayState.NullState;

                        this.SetDisplayState(anotherDispState);
                    }
                }
            }
            else if (ea.Id == MacroProxyModifiedEventArgs.EventId.Saved)
            {
                // a new proxy was created from performing save as
                // see if any nodes from this proxy had another display
                // state record.
                UIDisplayState tmpUIDispState = null;
                // Get the oldest display state and remove it staright
                // away.  This oldest display state is the
                // display state associated with the original unsaved macro.

                string oldMacroName = null;
                // A save first drops any idle state already stored under the saved name.
                if (m_idleDisplayStates.TryGetValue(newMacroName, out tmpUIDispState))
                    m_idleDisplayStates.Remove(newMacroName);

                // It then looks for the idle state whose macro node wraps this same proxy and
                // remembers the key it was stored under.
                var enm = m_idleDisplayStates.GetEnumerator();
                while (enm.MoveNext())
                {
                    if (enm.Current.Value.UiMacroNode.INode == proxy)
                    {
                        oldMacroName = enm.Current.Key;
                        tmpUIDispState = enm.Current.Value;
                        break;
                    }
                }

                // The state that was found is moved under the saved name and shown.
                if (tmpUIDispState != null)
                {
                    m_idleDisplayStates.Remove(oldMacroName);
                    m_idleDisplayStates[newMacroName] = tmpUIDispState;
                    this.SetDisplayState(tmpUIDispState);
                }
            }

        }
        #endregion

        #region void Application_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)

        internal void Application_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
        {
            // Ignores notifications where the variable did not change, and does nothing when there
            // is no active document.
            if (!e.Changed)
                return;

            UIDocData docData = this.GetDocData();
            if (null == docData)
                return;

            string newAngBaseValue, newLunitsValue, newLuprecValue;
            string newAunitsValue, newAuprecValue, newAngdirValue, newUnitmodeValue;

            // Names are upper-cased, so matching ignores case, and only these unit variables are
            // handled. Each case compares the new value as text with the document's cached copy
            // and refreshes the shown state only when they differ. Example: LUPREC going from 4 to
            // 2 caches "2" and calls Update; a notification while the cache already holds the
            // current value does nothing.
            switch (e.Name.ToUpper())
            {
                case "ANGBASE":
                    newAngBaseValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ANGBASE").ToString();
                    if (newAngBaseValue != docData.UnitVars.AngBase)
                    {
                        docData.UnitVars.AngBase = newAngBaseValue;
                        m_currentDisplayState.Update();
                    }
                    break;

                case "LUNITS":
                    newLunitsValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("LUNITS").ToString();
                    if (newLunitsValue != docData.UnitVars.LUnits)
                    {
                        docData.UnitVars.LUnits = newLunitsValue;
                        m_currentDisplayState.Update();
                    }
                    break;

                case "LUPREC":
                    newLuprecValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("LUPREC").ToString();
                    if (newLuprecValue != docData.UnitVars.LuPrec)
                    {
                        docData.UnitVars.LuPrec = newLuprecValue;
                        m_currentDisplayState.Update();
                    }
                    break;

                case "AUNITS":
                    newAunitsValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("AUNITS").ToString();
                    if (newAunitsValue != docData.UnitVars.AUnits)
                    {
                        docData.UnitVars.AUnits = newAunitsValue;
                        m_currentDisplayState.Update();
                    }
                    break;

                case "AUPREC":
                    newAuprecValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("AUPREC").ToString();
                    if (newAuprecValue != docData.UnitVars.AuPrec)
                    {
                        docData.UnitVars.AuPrec = newAuprecValue;
                        m_currentDisplayState.Update();
                    }
                    break;

                case "ANGDIR":
                    newAngdirValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ANGDIR").ToString();
                    if (newAngdirValue != docData.UnitVars.AngDir)
                    {
                        docData.UnitVars.AngDir = newAngdirValue;
                        m_currentDisplayState.Update();
                    }
                    break;

                case "UNITMODE":
                    newUnitmodeValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("UNITMODE").ToString();
                    if (newUnitmodeValue != docData.UnitVars.UnitMode)
                    {
                        docData.UnitVars.UnitMode = newUnitmodeValue;
                        m_currentDisplayState.Update();
                    }
                    break;
            }
        }
        #endregion

        #region void Application_Idle(object sender, EventArgs e)

        internal void Application_Idle(object sender, EventArgs e)
        {
            // update the current display object
            // if we've got system variables that affect the nodes (ie Units)
            // or macro recorder events.
            this.SyncToCurrentDisplayState();
        }
        #endregion

        #region void panel_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)

        private void panel_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        //----------------------------------------------------------------------------------------------------//

        #region void StartRecording(IMacroNode macroNode)

        internal void StartRecording(IMacroNode macroNode)
        {
            // The recording animation starts before the mode check below.
            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Recording);

            UIDocData docData = this.GetDocData();
            // The caller invokes this only once the document mode reads Recording. Any play state
            // is cleared, and a new display state is built around a fresh UI node for the macro
            // root and then shown.
            if (!DebugUtil.Verify(docData.Mode == RecordingMode.Recording))
                return;

            // set status variables
            docData.PlayDisplayState = UIDisplayState.NullState;
            docData.RecordDisplayState = new UIDisplayState(this.CreateUiNode(macroNode) as UiMacroNode);

            SetDisplayState(docData.RecordDisplayState);
        }
        #endregion

        #region void EndRecording(IMacroNode macroNode)

        /// <summary>
        /// Stores the recorded state as the idle state for the macro's name, replacing any earlier
        /// one, and makes it the idle Current. It then clears the document's record state and
        /// raises Reset with the unchanged current state as both new and old.
        /// </summary>
        internal void EndRecording(IMacroNode macroNode)
        {
            DebugUtil.Assert(macroNode != null);

            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);

            string macroName = macroNode.Name;
            UIDocData docData = this.GetDocData();

            m_idleDisplayStates[macroName] = docData.RecordDisplayState;
            m_idleDisplayStates.Current = docData.RecordDisplayState;// Always set the current display state as the display state for the last recorded macro

            docData.RecordDisplayState = UIDisplayState.NullState;

            FireStateChanged(StateChangeEvent.Reset);
        }
        #endregion

        #region void StartPlayback(IMacroNode macroNode)

        internal void StartPlayback(IMacroNode macroNode)
        {
            //when macro expands recorderPanel expand automatically
            AcMrUiUtil.ShowRecorderPanel(RecordingMode.Playback);
            // Panel, cursor and animation switch to playback before any check, so they change even
            // when the display state does not.
            Commands.SetCursorBitmapWhilePlayingback(true);

            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Playback);

            string macroName = macroNode.Name;
            UIDocData docData = this.GetDocData();

            // Playback that starts while recording, or while this document already has a play
            // state, keeps the present display.
            if (docData.Mode == RecordingMode.Recording)
                return;

            if (docData.PlayDisplayState != UIDisplayState.NullState)
                return;

            docData.RecordDisplayState = UIDisplayState.NullState;
            
            // For a macro with a stored idle state, the play state is produced by Clone on that
            // state with a fresh UI node, and the idle entry stays in the collection; an unknown
            // macro gets a new state.
            if (m_idleDisplayStates.ContainsKey(macroName))
                docData.PlayDisplayState = m_idleDisplayStates[macroName].Clone(this.CreateUiNode(macroNode) as UiMacroNode);
            else
                docData.PlayDisplayState = new UIDisplayState(this.CreateUiNode(macroNode) as UiMacroNode);

            SetDisplayState(docData.PlayDisplayState);
        }

        #endregion

        #region void EndPlayback(IMacroNode macroNode)

        internal void EndPlayback(IMacroNode macroNode)
        {
            DebugUtil.Assert(macroNode != null);

            //actual recorderpanel shrinking, make idle
            Commands.SetCursorBitmapWhilePlayingback(false);

            // The animation goes Idle here; if playback ended during recording, the last branch
            // switches it back to Recording.
            AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);

            UIDocData docData = this.GetDocData();
            if (docData.Mode == RecordingMode.Playback)
            {
                // Only reset the IdleDisplayState for macros played during idle
                if (docData.PlayDisplayState == UIDisplayState.NullState)
                    return;

                // The new idle Current is the state stored under this macro's name if there is
                // one, otherwise the first value the collection enumerates, otherwise NullState.
                // Example: macro C ends with no stored state while A and B have states, so the
                // first enumerated of those is used. The play state is then cleared and the chosen
                // state shown.
                string macroName = macroNode.Name;
                if(m_idleDisplayStates.ContainsKey(macroName))
                    m_idleDisplayStates.Current = m_idleDisplayStates[macroName];
                else if(m_idleDisplayStates.Count > 0)
                {
                    IEnumerator<UIDisplayState> enm = (IEnumerator<UIDisplayState>) m_idleDisplayStates.Values.GetEnumerator();
                    if(enm.MoveNext() && DebugUtil.Verify(enm.Current != null))
                        m_idleDisplayStates.Current = enm.Current;
                }
                else
                    m_idleDisplayStates.Current = UIDisplayState.NullState;

                docData.PlayDisplayState = UIDisplayState.NullState;
                SetDisplayState(m_idleDisplayStates.Current);
            }
            else if (docData.Mode == RecordingMode.Recording)
                AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Recording);
        }

        #endregion

        /// <summary>
        /// Builds the UI node for a recorder node through the shared node map.
        /// </summary>
        internal IUiNode CreateUiNode(INode node) { return m_nodeTypeMap.CreateUiNode(node); }

        //
        //------------------------- display state management --------------------------//
        //

        #region void SetDisplayState

        internal void SetDisplayState(INode node)
        {
            // While recording or playing back, the document's own display state is used and node
            // is ignored. While idle or with no document open, any state stored under the macro's
            // name is disposed and replaced by one built from a fresh UI node. A node that is not
            // an IMacroNode ends the call with nothing changed.
            UIDisplayState newState = UIDisplayState.NullState;

            UIDocData docData = this.GetDocData();
            if (docData != null && docData.Mode != RecordingMode.Idle)
            {
                // in record or playback mode, just use the one held by the docData
                newState = docData.DisplayState;
            }
            else
            {
                IMacroNode macroNode = node as IMacroNode;
                if (!DebugUtil.Verify(null != macroNode))
                    return;

                string macroName = macroNode.Name;

                if (m_idleDisplayStates.ContainsKey(macroName))
                {
                    m_idleDisplayStates[macroName].Dispose();
                    m_idleDisplayStates.Remove(macroName);
                }
                m_idleDisplayStates[macroName] = new UIDisplayState(this.CreateUiNode(node) as UiMacroNode);
                newState = m_idleDisplayStates[macroName];
            }

            if (newState != UIDisplayState.NullState)
                DebugUtil.Assert(newState.UiMacroNode != null);

            SetDisplayState(newState);
        }

        internal void SetDisplayState(UIDisplayState state)
        {
            // While idle, the idle Current follows every call, even when the state is already
            // shown.
            DebugUtil.Assert(state != null);

            UIDocData data = GetDocData();
            if (data != null && data.Mode == RecordingMode.Idle)
                                m_idleDisplayStates.Current = state;

            // Passing the state that is already shown raises no event and skips Update.
            if (m_currentDisplayState == state)
                return;

            // The event args capture the previous state before m_currentDisplayState is
            // overwritten, and Update runs before subscribers are notified, so they see the
            // refreshed state.
            UiStateChangeEventArgs ea = new UiStateChangeEventArgs(StateChangeEvent.Reset, state, m_currentDisplayState);

            m_currentDisplayState = state;
            state.Update();

            FireStateChanged(ea);
        }	
        #endregion

        #region void SyncToCurrentDisplayState()

        internal void SyncToCurrentDisplayState()
        {
            // Refreshes the active document's state, or the idle Current state when there is no
            // document, only when it is marked dirty.
            UIDisplayState state = GetCurrentDisplayState();
            if (state != null && state.Dirty)
                state.Update();
        }
        #endregion

        #region void HookRecorderPanelVisibleChangedEvent()

        internal void HookRecorderPanelVisibleChangedEvent()
        {
            // Without a ribbon panel the tab events are never hooked, and
            // UnhookRecorderPanelVisibleChangedEvent then has nothing to remove.
            panel = AcMrUiUtil.GetActionRecorderPanel();
            if (panel != null)
            {
                //do some job in Tab.Activated event handler
                panel.Tab.Activated += new EventHandler(Tab_Activated);
                panel.Tab.Deactivated += new EventHandler(Tab_Deactivated);
            }
        }// HookRecorderPanelVisibleChangedEvent
        #endregion

        #region void Tab_Deactivated(object sender, EventArgs e)
        internal void Tab_Deactivated(object sender, EventArgs e)
        {
            // Leaving the tab sets the panel animation to Idle, but only when a document is
            // active.
            UIDocData docData = this.GetDocData();
            if (docData != null)
            {
                AcMrUiUtil.StartRecorderPanelAnimation(RecordingMode.Idle);
            }
        }
        #endregion

        #region void Tab_Activated(object sender, EventArgs e)

        internal void Tab_Activated(object sender, EventArgs e)
        {
            UIDocData docData = this.GetDocData();

            if (docData != null)
            {
                // Showing the tab reapplies the active document's mode to the panel and its
                // animation. While idle with the ACTBASEPOINT command running, the recorder UI is
                // locked; in every other case it is unlocked.
                AcMrUiUtil.ShowRecorderPanel(docData.Mode);
                AcMrUiUtil.StartRecorderPanelAnimation(docData.Mode);

                // update UI
                if (docData.Mode == RecordingMode.Idle
                    && Internal.Utils.IsCommandActive("ACTBASEPOINT"))
                    AcMrUiUtil.LockActionRecorderUi();
                else
                    AcMrUiUtil.UnlockActionRecorderUi();
            }
        }

        #endregion

        #region void UnhookRecorderPanelVisibleChangedEvent()
        
        internal void UnhookRecorderPanelVisibleChangedEvent()
        {
            if (panel != null)
            {
                panel.Tab.Activated -= new EventHandler(Tab_Activated);
                panel.Tab.Deactivated -= new EventHandler(Tab_Deactivated);
            }
        }
        #endregion
    }
}
