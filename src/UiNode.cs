/*
 * Wraps each node of the recorder engine in a WPF-facing node for the action tree, with
 * UiMacroNode as the root over a macro. A UiNode reads its label, pause flag and menu abilities
 * from the engine node, and raises PropertyChanged for Label, Paused, Expanded and Selected so
 * bindings re-read them. Update rebuilds the child list from the engine node's children, reusing
 * existing UI nodes and creating new ones through UiServices.NodeMap. Context-menu items act on
 * the engine node, call Commands, send a command to the command line or start an in-place edit in
 * the tree panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    // A node of the action tree over a node of the recorder engine.
    public class UiNode : IUiNode
    {
        /// <summary>
        /// Set by the parent's Update when it creates this node; stays null on a node no Update has
        /// created.
        /// </summary>
        private IUiNode m_parent = null;
        /// <summary>
        /// Mirrors the engine node's children, in the same order, after each Update.
        /// </summary>
        private ObservableCollection<IUiNode> m_children = new ObservableCollection<IUiNode>();
        private INode m_node;
        /// <summary>
        /// New nodes start expanded.
        /// </summary>
        private bool m_expanded = true;
        private bool m_selected = false;

        public UiNode(INode node)
        {
            m_node = node;
            // Fills the children from the engine node as soon as the node is built.
            Update();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IUiNode Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public ObservableCollection<IUiNode> Children
        {
            get { return m_children; }
        }

        // A point shows with LUPREC decimals; a user message takes the text of an in-place edit.
        public virtual string Label
        {
            get
            {
                PointNode point = m_node as PointNode;
                if (point == null)
                    return m_node.ToString();

                UIDocData docData = UiServices.Instance().GetDocData();
                // LUPREC comes from the document's unit variables, or 4 decimals without document
                // data; for example, LUPREC 2 and point (1, 2.5) give "1.00,2.50". The invariant
                // culture keeps the decimal point distinct from the comma that joins the
                // coordinates.
                string format = "F" + (docData != null ? docData.UnitVars.LuPrec : "4");
                return string.Join(",", point.Coordinates.Select(c => c.ToString(format, CultureInfo.InvariantCulture)));
            }
            set
            {
                UserMessageNode message = m_node as UserMessageNode;
                // A null or empty edit, or any node that is not a user message, leaves the engine
                // node unchanged. The notification still fires, so the view re-reads the getter
                // and drops the rejected text.
                if (message != null && !string.IsNullOrEmpty(value))
                    message.Message = value;
                NotifyPropertyChanged("Label");
            }
        }

        public string Description
        {
            get { return Label; }
        }

        public string ExtendedToolTip { get; set; }
        public string ItalicExtendedToolTip { get; set; }

        public object Icon
        {
            get { return null; }
        }

        public object OverlayIcon
        {
            get { return null; }
        }

        public bool Paused
        {
            get
            {
                ValueNode value = m_node as ValueNode;
                // Only value nodes can be paused for user input at playback.
                return value != null && value.Paused;
            }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set { m_expanded = value; NotifyPropertyChanged("Expanded"); }
        }

        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; NotifyPropertyChanged("Selected"); }
        }

        public INode INode
        {
            get { return m_node; }
        }

        public bool CanInsertUserMessage
        {
            // A message is added beside the node, so the node needs an engine parent.
            get { return m_node.Parent != null; }
        }

        public bool CanRequestUserInput
        {
            get { return m_node is ValueNode; }
        }

        public bool CanInsertBasePoint
        {
            get { return m_node is IMacroBaseNode; }
        }

        public virtual void PopulateContextMenu(ref ContextMenu contextMenu)
        {
            // The check mark shows the current pause state, and a click toggles it.
            if (CanRequestUserInput)
                AddMenuItem(contextMenu, "itemRequestInput", OnRequestInput).IsChecked = Paused;
            if (CanInsertUserMessage)
                AddMenuItem(contextMenu, "itemInsertMessage", (sender, e) => Commands.InsertUserMessage(this));
            if (CanInsertBasePoint)
                AddMenuItem(contextMenu, "itemInsertBasePoint", OnInsertBasePoint);
            IEditable editable = m_node as IEditable;
            if (editable != null && editable.IsEditable)
                AddMenuItem(contextMenu, "itemRename", OnRename);
            // Delete is offered on every node; the other items depend on what the node can do.
            AddMenuItem(contextMenu, "itemDelete", OnDelete);
        }

        // Brings the children in line with the engine node's, keeping the UI nodes of those that stay.
        internal void Update()
        {
            // The new list is built apart from the collection, so the collection is cleared and
            // refilled only when membership or order changed. For example, engine children
            // reordered from [A,B] to [B,A] refill the collection with the same two UI objects,
            // which keep their Expanded and Selected state.
            List<IUiNode> children = new List<IUiNode>();
            foreach (INode child in m_node.Children)
            {
                // Existing UI nodes are matched by engine-node reference and updated recursively.
                UiNode uiChild = m_children.FirstOrDefault(c => c.INode == child) as UiNode;
                if (uiChild == null)
                {
                    // The explicit cast throws InvalidCastException if the map returns anything
                    // other than a UiNode.
                    uiChild = (UiNode)UiServices.NodeMap.CreateUiNode(child);
                    uiChild.Parent = this;
                }
                else
                    uiChild.Update();
                children.Add(uiChild);
            }
            if (!children.SequenceEqual(m_children))
            {
                m_children.Clear();
                foreach (IUiNode child in children)
                    m_children.Add(child);
            }
            // Raised on every Update, since the engine node's values may have changed even when
            // the children did not.
            NotifyPropertyChanged("Label");
            NotifyPropertyChanged("Paused");
        }

        /// <summary>
        /// Searches depth-first, this node before its children, by reference, and returns null when
        /// the node is not in this subtree.
        /// </summary>
        internal IUiNode Find(INode node)
        {
            if (m_node == node)
                return this;
            foreach (UiNode child in m_children)
            {
                IUiNode found = child.Find(node);
                if (found != null)
                    return found;
            }
            return null;
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected static MenuItem AddMenuItem(ContextMenu contextMenu, string resourceKey, RoutedEventHandler onClick)
        {
            // The item is returned so callers can set IsChecked or IsEnabled.
            MenuItem item = MacroManagerDialog.CreateMenuItem(resourceKey);
            item.Click += onClick;
            contextMenu.Items.Add(item);
            return item;
        }

        protected virtual void OnDelete(object sender, RoutedEventArgs e)
        {
            // Removes the engine node from its parent; UiMacroNode overrides this to remove a
            // macro through the store.
            m_node.Parent.Children.Remove(m_node);
        }

        private void OnRequestInput(object sender, RoutedEventArgs e)
        {
            // The item is only added when CanRequestUserInput holds, so the node is a ValueNode.
            ValueNode value = (ValueNode)m_node;
            value.Paused = !value.Paused;
        }

        private void OnInsertBasePoint(object sender, RoutedEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
                RibbonItemCmdHelper.RibbonItemSendStringToExecute(doc, "_ACTBASEPOINT\n", true, false, true);
        }

        private void OnRename(object sender, RoutedEventArgs e)
        {
            // Does nothing when no tree panel is registered.
            if (UiServices.Instance().TreePanel != null)
                UiServices.Instance().TreePanel.EditTreeViewItem();
        }
    }

    // The root of the action tree: the macro.
    public class UiMacroNode : UiNode
    {
        public UiMacroNode(IMacroNode macroNode)
            : base(macroNode)
        {
        }

        // An in-place edit renames the macro when the name is free and valid.
        public override string Label
        {
            get { return ((IMacroNode)INode).Name; }
            set
            {
                MacroManager macros = RecorderServices.Instance().Macros;
                MacroProxy proxy = macros.GetProxy((IMacroNode)INode);
                // Only a valid status renames. Any other status, such as an empty name or one
                // another macro already has, leaves the name as it was.
                if (proxy.ValidateMacroName(value) == MacroNameStatus.valid)
                {
                    string oldName = proxy.Name;
                    proxy.Name = value;
                    // If the store refuses the save, the old name is restored so the proxy and the
                    // store keep the same name.
                    if (!macros.SaveMacro(proxy, SaveMacroFlag.RENAME))
                        proxy.Name = oldName;
                }
                NotifyPropertyChanged("Label");
            }
        }

        public override void PopulateContextMenu(ref ContextMenu contextMenu)
        {
            base.PopulateContextMenu(ref contextMenu);

            // The state is read once, when the menu is built. A click makes all points relative,
            // or clears them if all already are; the item is checked when all are relative and
            // disabled when none can be.
            AcMrUiUtil.RelativeState state = AcMrUiUtil.GetPointsRelativeState(INode);
            MenuItem item = AddMenuItem(contextMenu, "itemRelativePoints", (sender, e) =>
                AcMrUiUtil.SetPointsRelativeState(INode, state != AcMrUiUtil.RelativeState.AllPointsRelative));
            item.IsChecked = (state == AcMrUiUtil.RelativeState.AllPointsRelative);
            item.IsEnabled = (state != AcMrUiUtil.RelativeState.NonePointsCanRelative);
        }

        protected override void OnDelete(object sender, RoutedEventArgs e)
        {
            IRecorderServices services = RecorderServices.Instance();
            string name = ((IMacroNode)INode).Name;
            // The macro is removed, with its file, unless the dialog returns CancelConfirmation.
            if (TaskDialogUtil.ConfirmDeletionOfActionMacroChoice.CancelConfirmation
                    != services.TaskDialogUtilities.ConfirmDeletionOfActionMacro(true, name, null))
                services.Macros.RemoveMacro(name, true);
        }
    }
}
