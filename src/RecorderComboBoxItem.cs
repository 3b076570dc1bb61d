namespace Autodesk.AutoCAD.MacroRecorderUi
{
    using Autodesk.AutoCAD.Internal;
    using Autodesk.AutoCAD.MacroRecorder;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.Windows;
    using System;

    /// <summary>
    /// List layout: MRU names, a Separator if any MRU names exist, sorted macro names, a Separator
    /// if any macros exist, and then the manage-dialog entry last. Index arithmetic throughout this
    /// class relies on that layout.
    /// </summary>
    public class RecorderComboBoxItem : RibbonItem
    {
        protected static readonly string ManagerDialog = LocalResources.MANAGE_ACTION_MACROS;
        protected RecordingMode m_mode;
        /// <summary>
        /// Holds both strings and Separator objects, hence object.
        /// </summary>
        ObservableCollection<object> m_macrolist = new ObservableCollection<object>();
        public RecorderComboBoxItem()
        {
            // Without AcMr loaded there are no event subscriptions, and the list holds at most the
            // registry MRU name.
            if (RibbonItemFactory.IsAcMrLoaded)
                SetupEventListener(); 
            ToolTip = LocalResources.TOOL_COMBOBOX_CONTENT;

            //For loading AcMr.dll dynamically
            //When combobox item created first time, add the most recent action into macro list, 
            //so user can play MRU and not be interrupted by prompt to load AcMr.dll
            string currentActionName = AcMrUiUtil.FindLatestActionInMRU();
            // Before the full build this list has no separators or manage entry, so
            // ManageDialogIndex returns -1.
            if (currentActionName != null)
            {
                if (!m_macrolist.Contains(currentActionName))
                    m_macrolist.Add(currentActionName);

                SelectedMacro = currentActionName;
            }
            RibbonItemFactory.m_comboboxItem = this;
        }

        /// <summary>
        /// Rebuilding clears the list, which can reset the bound selection, so the selection is
        /// saved and restored around it. Calling this twice subscribes every handler twice.
        /// </summary>
        public void SetupEventListener()
        {
            string selectedMacro = SelectedMacro;
            BuildMacroNameComboList();
            SelectedMacro = selectedMacro;

            UiServices.Instance().StateChanged += 
                new UiStateChangeEventHandler(m_uiServices_StateChanged);
            UiServices.Instance().MacroMRUListChanged += 
                new MacroMRUListEventHandler(macroMgr_MacroMRUListModified);
            UiServices.Instance().MacroNameCollectionChanged += 
                new MacroNameCollectionEventHandler(macroMgr_MacroCollectionModified);
        }

        //bind to the selected item in the combobox
        public string SelectedMacro
        { 
            get
            {
                return mSelectedMacro;
            }
            set
            {
                // The change is raised only on a real change, which avoids feedback loops with the
                // combo box binding.
                if (mSelectedMacro != value)
                {
                    mSelectedMacro = value;
                    NotifyPropertyChanged("SelectedMacro");
                }
            }
        }

        string mSelectedMacro;

        //bind to the select collection
        public ObservableCollection<object> MacroList
        {
            get { return m_macrolist; }
        }

        // return -1 means dialog item not found
        protected int ManageDialogIndex
        {
            get
            {
                if (m_macrolist.Count <= 0)
                    return -1;

                string strDlg = m_macrolist[m_macrolist.Count - 1].ToString();
                if (string.Compare(strDlg, ManagerDialog, false) == 0)
                    return (m_macrolist.Count - 1);

                return -1;
            }
        }

        public static bool IsManageDialogItem(object item)
        {
            if (item == null)
                return false;

            // Uses ToString, so a Separator never matches.
            return (string.Compare(item.ToString(), ManagerDialog, false) == 0);
        }

        protected void m_uiServices_StateChanged(object sender, UiStateChangeEventArgs ea)
        {
            if (!DebugUtil.Verify(null != ea, "Argument ea can not be null!"))
                return; // invalid argument

            // get current recording mode
            RecordingMode currentMode = RecordingMode.Idle;
            UIDocData docData = UiServices.Instance().GetDocData();
            if (docData != null)
                currentMode = docData.Mode;

            // Only Switch or Reset outside recording changes the selection. A label that is not in
            // the list leaves the selection unchanged.
            if (ea.Id == StateChangeEvent.Switch || ea.Id == StateChangeEvent.Reset)
            {
                if (currentMode != RecordingMode.Recording)
                {
                    UiMacroNode currentMacroNode = ea.NewState.UiMacroNode;
                    
                    //test if there is a macro corresponding to the one shown in main toolbar
                    if (currentMacroNode == null)
                    {
                        SelectedMacro = null;
                    }
                    else
                    {
                        ObservableCollection<object> macros = MacroList;
                        if (macros.Contains(currentMacroNode.Label))
                            SelectedMacro = currentMacroNode.Label;
                    }
                }
            }
        }

        // build the macro name list at initialization and after table modified
        private void BuildMacroNameComboList()
        {
            // Example: MRU [A, B] and macros [A, B, C] give A, B, Sep, A, B, C, Sep, Manage. MRU
            // names also appear again in the macro section.
            m_macrolist.Clear();

            foreach (string strMacroName in UiServices.Instance().RecorderServices.Macros.MRUList)
                m_macrolist.Add(strMacroName);

            if (UiServices.Instance().RecorderServices.Macros.MRUList.Count > 0)
                m_macrolist.Add(new Separator());

            foreach (string strMacroName in UiServices.Instance().RecorderServices.Macros.MacroNames)
                m_macrolist.Add(strMacroName);

            if (UiServices.Instance().RecorderServices.Macros.MacroNames.Count > 0)
                m_macrolist.Add(new Separator());

            m_macrolist.Add(ManagerDialog);
        }

        // add the macro name in the range between MRU and Manager Dialog Item
        private void AddMacroNameToCombo(string strMacroName)
        {
            if (!DebugUtil.Verify(!string.IsNullOrEmpty(strMacroName)))
                return; // invalid argument

            // insert the macro name in the right order
            int manageDialogIndex = ManageDialogIndex;
            // The first macro-name index: with 2 MRU names the scan starts at index 3, after their
            // separator.
            int mruCount = UiServices.Instance().RecorderServices.Macros.MRUList.Count;
            if (mruCount > 0)
                mruCount += 1; // Separator that separates macrolist from MRU

            DebugUtil.Assert((mruCount <= manageDialogIndex) && (manageDialogIndex < m_macrolist.Count));

            // insert the strMacroName between MRU and Manager Dialog
            int i;
            for (i = mruCount; i < manageDialogIndex; i++)
            {
                // A Separator marks the end of the macro section, so the new name becomes its last
                // entry.
                if (m_macrolist[i] is Separator)
                {
                    m_macrolist.Insert(i, strMacroName);
                    break;
                }
                string item = m_macrolist[i] as string;
                DebugUtil.Verify(!string.IsNullOrEmpty(item));
                int res = string.Compare(strMacroName, item, true);

                if (res < 0)
                {
                    m_macrolist.Insert(i, strMacroName);
                    break;
                }
                else if (res == 0) // ignore new MRUitem that is already in the list
                {
                    return;
                }
            }
            // When the loop reaches the manage entry without inserting, the section is empty or
            // has no separator, so the name goes directly before the manage entry.
            if (i >= manageDialogIndex)
                m_macrolist.Insert(manageDialogIndex, strMacroName);
        }

        private void macroMgr_MacroCollectionModified(object senderNode, 
            MacroProxyModifiedEventArgs ea)
        {
            if (!DebugUtil.Verify(null != ea))
                return;

            if (ea.Id == MacroProxyModifiedEventArgs.EventId.CollectionChanged)
            {
                // A bulk change rebuilds the whole list instead of patching it.
                BuildMacroNameComboList(); //is a big change so just build the macro name list again
                return;
            }

            if (!DebugUtil.Verify(null != ea.Proxy))
                return;

            switch (ea.Id)
            {
                case MacroProxyModifiedEventArgs.EventId.Erase:
                    RemoveMacroNameFromCombo(ea.Proxy.Name, false);
                    // Once the last macro is gone, its separator sits just before the manage entry
                    // at Count - 2 and is removed.
                    if ((UiServices.Instance().RecorderServices.Macros.MacroNames.Count == 0) &&
                        DebugUtil.Verify(m_macrolist[m_macrolist.Count - 2] is Separator))
                    {
                        m_macrolist.RemoveAt(m_macrolist.Count - 2);
                    }
                    break;
                case MacroProxyModifiedEventArgs.EventId.Rename:
                    // The new name is added only if the old name was actually found and removed.
                    if (RemoveMacroNameFromCombo(ea.OriginalMacroName, false))
                        AddMacroNameToCombo(ea.Proxy.Name);
                    break;
                case MacroProxyModifiedEventArgs.EventId.Add:
                    AddMacroNameToCombo(ea.Proxy.Name);
                    // A first macro was inserted directly before the manage entry, so a separator
                    // is inserted between them.
                    if (UiServices.Instance().RecorderServices.Macros.MacroNames.Count == 1) // starting from empty
                        m_macrolist.Insert(m_macrolist.Count - 1, new Separator());
                    break;
                case MacroProxyModifiedEventArgs.EventId.Modify:
                    if (SelectedMacro != null)
                    {
                        IMacroNode macro = UiServices.Instance().RecorderServices.Macros.GetMacro(SelectedMacro, true);
                        UiServices.Instance().SetDisplayState(macro);
                    }
                    else
                    {
                        UiServices.Instance().SetDisplayState(UIDisplayState.NullState);
                    }
                    break;
            }
        }

        private void macroMgr_MacroMRUListModified(object sender, 
            MacroMRUListEventArgs ea)
        {
            if (!DebugUtil.Verify(null != ea))
                return;      

            switch (ea.Id)
            {
                case MacroMRUListEventArgs.EventId.Add:
                    // create and insert a macro node for the proxy
                    int mruIndex = UiServices.Instance().RecorderServices.Macros.MRUList.IndexOf(ea.MacroName);
                    if (!DebugUtil.Verify(mruIndex != -1))
                        return; // mac not found 
                    m_macrolist.Insert(mruIndex, ea.MacroName);
                    // The first MRU entry also needs its separator.
                    if (UiServices.Instance().RecorderServices.Macros.MRUList.Count == 1) // starting from empty
                        m_macrolist.Insert(mruIndex + 1, new Separator());
                    if (mruIndex == 0)
                    {
                        // make sure the first one when add a macro
                        ActivateDefaultMarco();
                    }
                    break;
                case MacroMRUListEventArgs.EventId.Erase:
                    // At this point MRUList has already dropped the name, so when it becomes empty
                    // the MRU separator is left at index 0.
                    RemoveMacroNameFromCombo(ea.MacroName, true);
                    if ((UiServices.Instance().RecorderServices.Macros.MRUList.Count == 0)
                        && DebugUtil.Verify(m_macrolist[0] is Separator))
                    {
                        m_macrolist.RemoveAt(0);
                    }
                    break;
                case MacroMRUListEventArgs.EventId.Select:
                    // check when MRU is certainly added
                    if (!DebugUtil.Verify(m_macrolist.Contains(ea.MacroName), "Item not found!"))
                        return;

                    mruIndex = UiServices.Instance().RecorderServices.Macros.MRUList.IndexOf(ea.MacroName);
                    // If the name is not at its MRU position, it is moved to the front so the
                    // combo matches the MRU order.
                    if ((m_macrolist[mruIndex] as string) != ea.MacroName)
                    {
                        int itemIndex = m_macrolist.IndexOf(ea.MacroName);
                        // Don't move the clicked item if it's outside the Action MACROS section. 
                        // (This can happen when the user clicks "Close" button to close the dialog).
                        DebugUtil.Assert(itemIndex < 4); 
                        m_macrolist.Move(itemIndex, 0);
                        mruIndex = 0;
                    }
                    DebugUtil.Assert(mruIndex == 0);
                    SelectedMacro = (m_macrolist[mruIndex] as string);
                    break;
            }
        }

        /// <summary>
        /// Selects the first item. Selection is cleared when the manage entry is at index 0 or 1,
        /// or is missing (-1). "as string" yields null when the first item is a Separator.
        /// </summary>
        internal void ActivateDefaultMarco()
        {
            if (m_macrolist.Count > 0)
            {
                // test if the first item is the manage dialog
                if (ManageDialogIndex <= 1)
                    SelectedMacro = null; // deactivate UserMarcoNode
                else
                    SelectedMacro = (m_macrolist[0] as string);
            }
        }

        // return true if the Macro name is removed successfully. 
        // Return false if the specified macro name was not found (default)
        private bool RemoveMacroNameFromCombo(string strMacroName, bool bFromMRU)
        {
            if (!DebugUtil.Verify(!string.IsNullOrEmpty(strMacroName)))
                return false; // invalid argument

            // MRU removal searches indices [0, MRUList.Count + 1), because the MRU list has
            // already shrunk by the entry being erased. Macro removal starts at MRUList.Count, so
            // MRU copies of the same name are left alone.
            int startIndex = 0;
            int endIndex = m_macrolist.Count;

            if (bFromMRU)
                endIndex = Math.Min(UiServices.Instance().RecorderServices.Macros.MRUList.Count + 1, endIndex);
            else
                startIndex = UiServices.Instance().RecorderServices.Macros.MRUList.Count;

            for (int i = startIndex; i < endIndex; i++)
            {
                // The match ignores case, and only the first match is removed.
                if (m_macrolist[i] is string
                    && (String.Compare((string)m_macrolist[i], strMacroName, true) == 0))
                {
                    m_macrolist.RemoveAt(i);
                    // Removal never clears SelectedMacro itself. A default is chosen only if
                    // nothing is selected.
                    if (SelectedMacro == null)
                        ActivateDefaultMarco(); // activate the first item (MRUitem)

                    return true;
                }
            }
            return false;
        }
    } //end of class RecorderComboBoxItem
}
