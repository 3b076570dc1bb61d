using System.Collections.ObjectModel;
using System.Diagnostics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public partial class RecorderTreeView : Border
    {
        private UiServices m_uiServices = UiServices.Instance();

        private ObservableCollection<IUiNode> m_uiNodes = new ObservableCollection<IUiNode>();
        private bool m_updateBinding;
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider m_helpProvider;
        private DateTime m_lastClick = DateTime.MinValue;
        private TextBlock m_lastItem;

        public ObservableCollection<IUiNode> UiNodes {
            // SetDataBinding binds to this property by its name string, so renaming it breaks the
            // tree binding.
            get { return m_uiNodes; }
        }
        
        public
            RecorderTreeView()
        {
            InitializeComponent();
            // The flag is raised only around activating the default macro during construction.
            SafeActivateDefaultMarcoOnLoading();
            m_helpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            m_helpProvider.HelpTopic = "ActionNodeIcons";
        }

        private void SafeActivateDefaultMarcoOnLoading() {
            Autodesk.AutoCAD.MacroRecorder.RecorderServices.Instance().TaskDialogUtilities.DuringWPFLayoutUpdating = true;
            RibbonItemFactory.ComboboxItem.ActivateDefaultMarco();
            Autodesk.AutoCAD.MacroRecorder.RecorderServices.Instance().TaskDialogUtilities.DuringWPFLayoutUpdating = false;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Tracks whether the panel is in the visual tree; cleared again on unload.
            m_uiServices.IsTreePanelExpanded = true;
            SetDataBinding();
            m_uiServices.StateChanged += UiStates_StateChanged;

            // Reset is fired after subscribing, so this panel handles it too.
            m_uiServices.FireStateChanged(StateChangeEvent.Reset);
            UIDocData docData = UiServices.Instance().GetDocData();
            // The explicit switch passes NullState as the old state, so nothing gets saved and
            // only the current state is restored.
            if (m_uiNodes.Count != 0 && docData != null)
                this.SwitchMacro(this, new UiStateChangeEventArgs(StateChangeEvent.Reset, docData.DisplayState, UIDisplayState.NullState));

            //Save the treeview panel.
            //DockPanel's load event is fired every time it get added into the visual tree, 
            //so we have to recollect it each time.
            m_uiServices.TreePanel = this;

            if (docData != null 
                && RecordingMode.Idle == docData.Mode 
                && Utils.IsCommandActive("ACTBASEPOINT"))
                //We cannot disable it when playing. Since we will switch
                //to the new file opened which has default name, which the ACTBASEPOINT has not
                //finished yet.
                IsEnabled = false;
            else
                //This expression looks weird, but it makes sense that it could update correctly 
                //from disable to false and true every time the panel got showed.
                IsEnabled = true;

        }
        private void OnUnload(object sender, RoutedEventArgs e)
        {
            m_uiServices.IsTreePanelExpanded = false;
            //When playing macro, we will delete the window old one then switch the DataContext 
            //to the new one. If UIServices.TreePanel is not null, it will cause exception since 
            //AdWindow trying adding a child window twice. So rethinking this approach.
            m_uiServices.TreePanel = null;
            // Unsubscribed before the closing Reset, so this panel does not handle its own reset.
            m_uiServices.StateChanged -= UiStates_StateChanged;
            RemoveDataBinding();

            //When the page is unloaded by switching panel, we will fire this event to clear the property hole.
            //We do not want the last panel is still showing the selected item.
            m_uiServices.FireStateChanged(StateChangeEvent.Reset);
        }
        private void UiStates_StateChanged(object sender, UiStateChangeEventArgs ea)
        {
            if (ea.Id == StateChangeEvent.Reset || ea.Id == StateChangeEvent.Switch)
            {
                DebugUtil.Assert(null != ea.NewState);

                //If we are doing the reset event, we can not say it is a switch.
                //Since it is a reset event, i.e. the old and the new one should be both NullState.
                //But in this special case, we remain call it as the switching.
                if (!ea.OldState.Equals(ea.NewState))
                {
                    SwitchMacro(sender, ea);
                }

                // The tree always shows exactly one root, the new state's macro node; it is
                // replaced only when different.
                if (0 == m_uiNodes.Count || m_uiNodes[0] != ea.NewState.UiMacroNode)
                {
                    m_uiNodes.Clear();
                    m_uiNodes.Add(ea.NewState.UiMacroNode);
                }
            }
        }
        protected override void
            OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // The default context menu is suppressed; menus are built and opened in OnMouseDown.
            e.Handled = true;
        }

        public void
            OnItemSelected(object sender, RoutedEventArgs args)
        {
            // While UpdateBinding refreshes ItemsSource, selection changes are ignored so the
            // refresh does not overwrite the stored selected node.
            if (m_updateBinding)
                return;

            TreeViewItem item = args.OriginalSource as TreeViewItem;
            if (item != null) {
                UIDocData docData = UiServices.Instance().GetDocData();
                // Outside idle mode the selected item is scrolled into view.
                if (docData == null || docData.Mode != RecordingMode.Idle) {
                    item.BringIntoView();
                }

                IUiNode uiNode = item.Header as IUiNode;
                if (docData != null) {
                    docData.DisplayState.SelectedNode = uiNode;
                }
                // Fired even without document data; then only listeners learn of the selection.
                UiServices.Instance().FireSelectedNodeChanged(uiNode);
            }
        }

        public void
            OnKeyDown(object sender, KeyEventArgs args)
        {
            // Delete is only honoured while idle and on a selected node. It clicks the node's own
            // delete menu item, so deletion takes the same path as the context menu.
            if (args.Key == Key.Delete) {
                UIDocData docData = m_uiServices.GetDocData();
                if (docData == null)
                    return;
                
                //prevent deleting a node when we are not recording.
                if (docData.Mode != RecordingMode.Idle)
                    return;

                TreeViewItem item = args.OriginalSource as TreeViewItem;
                if (item != null && item.IsSelected) {
                    IUiNode uiNode = item.Header as IUiNode;
                    if (uiNode != null && uiNode.Selected) {
                        ContextMenu menu = new ContextMenu();
                        MenuItem popItem = null;

                        uiNode.PopulateContextMenu(ref menu);
                        popItem = AcMrUiUtil.FindContextMenuItem(menu, Module.Resources["itemDelete"] as MenuItem);
                        if (popItem != null) {
                            popItem.RaiseEvent(
                                new RoutedEventArgs(MenuItem.ClickEvent, popItem)
                            );
                        }
                    }
                }
            } else if (args.Key == Key.F1) {
                args.Handled = true;
                m_helpProvider.InvokeHelp();
            } else if (args.Key == Key.F2) {
                TreeViewItem item = args.OriginalSource as TreeViewItem;
                if (item == null) 
                    return;
                EditTreeViewItem(item);
            }
        }
        private void OnMouseUp(
            object sender, 
            System.Windows.Input.MouseButtonEventArgs e)

            //This mehtod invoked when real left button is pushed and released.
            //For WPF treeview, when we do "slow" double click, it will fire two mouse events, left button up
            //and mouse double click. So we filter out the second click of a "slow" double click case.

        {
            DateTime time = DateTime.Now;
            TextBlock tb = e.OriginalSource as TextBlock;

            try {
                // A click on a different label only gets recorded as the last click.
                if (tb == null || tb != m_lastItem) {
                    return;
                }

                // Edit starts only on a second click on the same label after the double-click
                // time. With a 500 ms setting, clicks 300 ms apart do nothing and clicks 800 ms
                // apart start editing.
                if ((time - m_lastClick).TotalMilliseconds <= System.Windows.Forms.SystemInformation.DoubleClickTime) {
                    return;
                }
                StartEdit(tb);
            }
            finally {
                // Runs on every path, so early returns still count as the previous click.
                m_lastItem = tb;
                m_lastClick = time;
            }
        }

        private void
            txt_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null) 
                return;
            
            switch (e.Key) {
                // Escape reloads the text from the bound source, discarding typing; Return keeps
                // it. Both end the edit, and other keys leave it open.
                case(Key.Escape):
                    {
                        BindingExpression be 
                            = 
                            BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
                        if (null != be)
                            be.UpdateTarget();
                    }
                    break;
                case(Key.Return):
                    break;
                default:
                    return;
            }

            EndEdit(tb);
        }

        private void
            txt_LostFocus(object sender, RoutedEventArgs e)
        {
            EndEdit(sender as TextBox);
        }

        private void
            txt_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            EndEdit(tb);

            BindingExpression be 
                = 
                BindingOperations.GetBindingExpression(tb, TextBox.TextProperty);
            // Text is written back only here, when keyboard focus leaves the box.
            if (null != be)
                be.UpdateSource();
        }

        public void
            OnMouseDown(object sender, MouseButtonEventArgs args)
        {
            UIDocData docData = m_uiServices.GetDocData();
            // No document data or a non-idle mode swallows every mouse press, so the tree cannot
            // be clicked during recording or playback.
            if ((null == docData) || (docData.Mode != RecordingMode.Idle)) {
                args.Handled = true;
                return;
            }

            if (args.ChangedButton == MouseButton.Right) {

                //We need this line to prevent interpret RC as LC+RC in normal mode.
                args.Handled = true;

                FrameworkElement feSource = args.OriginalSource as FrameworkElement;
                if (feSource == null)
                    return;

                IUiNode selected = feSource.DataContext as IUiNode;
                // A press outside any node falls back to the macro root node.
                if (selected == null) {
                    selected = docData.DisplayState.UiMacroNode;
                }
                if (selected == null)
                    return;

                if (docData.Mode != RecordingMode.Idle)
                    return;

                selected.Selected = true;

                ContextMenu menu = new ContextMenu();
                selected.PopulateContextMenu(ref menu);
                if (menu.HasItems) {
                    menu.Placement = PlacementMode.MousePoint;
                    menu.IsOpen = true;
                    // The menu is shown only when the node added items to it.
                    menu.DataContext = this;
                }
            }
        }

        private void
            SetDataBinding()
        {
            Binding b = new Binding();
            b.Source = this;

            //Bind by property: UiNodes. When setting bingding, we must have binding source.
            b.Path = new PropertyPath("UiNodes");
            treeView.SetBinding(ItemsControl.ItemsSourceProperty, b);
        }

        private void
            RemoveDataBinding()
        {
            if (BindingOperations.IsDataBound(treeView, TreeView.ItemsSourceProperty))
                BindingOperations.ClearBinding(treeView, TreeView.ItemsSourceProperty);
        }

        //Used when macro switch still fire property change event.
        internal void UpdateBinding() {
            m_updateBinding = true;
            BindingExpression be = BindingOperations.GetBindingExpression(this.treeView, TreeView.ItemsSourceProperty);
            if (null != be) {
                be.UpdateTarget();
            }
            m_updateBinding = false;
        }

        internal
            void SwitchMacro(object sender, UiStateChangeEventArgs args)
        {
            // Old scroll offset and selection are saved before the rebind and the new ones
            // restored after it; reordering would save the new macro's view into the old state.
            SaveStatus(args.OldState);
            UpdateBinding();
            RestoreStatus(args.NewState);
        }

        private
            void SaveStatus(UIDisplayState state)
        {
            if (!DebugUtil.Verify(state != null))
                return;

            if (state.UiMacroNode == null)
                return;

            ScrollViewer target = GetScrollViewerFromTreeView();
            if (target == null)
                return;

            // Saving needs a macro node and a scroll viewer; otherwise the state is left
            // unchanged.
            state.ScrollPosition = target.VerticalOffset;
            if (state.SelectedNode != null)
                state.SelectedNode.Selected = false;
        }

        private
            void RestoreStatus(UIDisplayState state)
        {
            if (!DebugUtil.Verify(state != null))
                return;

            if (state.UiMacroNode == null) {
                // No macro to show, so listeners get a null selection.
                UiServices.Instance().FireSelectedNodeChanged(null);
                return;
            }

            if (state.SelectedNode == null) {
                //
                // Right-level comment:
                // - For a undefined macro, we need this line to set a NuLLState as the selected item 
                // which is not null.
                //EndRight-level comment.
                state.SelectedNode = state.UiMacroNode;
            }
            state.SelectedNode.Selected = true;

            //
            // Right-level comment:
            // - Note: This line should be last called, since it is related with state.selectedNode which 
            // should be last set.
            //EndRight-level comment.

            ScrollViewer target = GetScrollViewerFromTreeView();
            if (target == null) 
                return;
            if (DebugUtil.Verify(state != null)) {
                target.ScrollToVerticalOffset(state.ScrollPosition);
            }
        }

        private
            ScrollViewer GetScrollViewerFromTreeView()
        {
            ScrollViewer target = null;
            // Finds the scroll viewer by hit testing the tree's centre and walking visual parents
            // up to this border. A 200 by 100 tree is tested at (100, 50); nothing hit there gives
            // null.
            double x = treeView.ActualWidth / 2;
            double y = treeView.ActualHeight / 2;

            DependencyObject hit = treeView.InputHitTest(new Point(x, y)) as DependencyObject; 
            for (DependencyObject parent = hit; parent != null && parent != this; parent = VisualTreeHelper.GetParent(parent)) {
                target = parent as ScrollViewer;
                if (target != null)
                    break;
            }
            return target;
        }

        protected TreeViewItem
            FindTreeViewItem(ItemsControl control, object item)
        {
            if ((control == null) || (item == null))
                return null;

            TreeViewItem itemInTree = item as TreeViewItem;
            if (itemInTree == null) {
                // Containers only exist for expanded branches, so a collapsed branch is expanded
                // briefly to generate them.
                if (control.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated) {
                    // The item container for the tree is the DataTemplate, so the branch
                    // must be expanded to generate the data template containers.
                    itemInTree = control as TreeViewItem;

                    bool expanded = false;
                    if (itemInTree != null) {
                        expanded = itemInTree.IsExpanded;
                        if (!expanded)
                            itemInTree.IsExpanded = true;
                    }
                    control.UpdateLayout();
                    if (control.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                        return null;

                    // Restore the previous state if we expanded it just now
                    if (itemInTree != null)
                        itemInTree.IsExpanded = expanded;
                }

                // Just get the container directly, since UI virtualization can keep
                // it generated (unlike the ListView which can reuse UI containers).
                itemInTree = control.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

                if (itemInTree == null) {
                    // May not be showing this item at all due to UI virtualization, so
                    // it may have been never generated.

                    // Do a recursive search in child items.
                    foreach (object child in control.Items) {
                        // Only need to search loaded children.
                        itemInTree = control.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
                        // The recursion only descends into children whose containers already
                        // exist; a null container yields null.
                        itemInTree = FindTreeViewItem(itemInTree, item);
                        if (itemInTree != null)
                            break;
                    }
                }
            }
            return itemInTree;
        }

        
        public
            void EditTreeViewItem() {
            // Only a selected item whose container can be found gets edited.
            TreeViewItem item = FindTreeViewItem(treeView, treeView.SelectedItem);
            if (item != null)
                EditTreeViewItem(item);
        }

        private
            void EditTreeViewItem(TreeViewItem treeItem) {
            // Null is rejected here; the public overload only calls this with a found item.
            if (treeItem == null)
                throw new ArgumentNullException("treeItem");

            ContentPresenter cp = this.FindVisualChild<ContentPresenter>(treeItem);
            if (cp == null)
                return;

            DataTemplate dataTemplate = cp.ContentTemplate;
            if (dataTemplate == null)
                return;

            // The label is looked up by name inside the node's data template.
            TextBlock tb = (TextBlock)dataTemplate.FindName("labelTextBlock", cp);
            if (tb == null)
                return;

            StartEdit(tb);
        }

        private T
            FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth first: each child is tested before its descendants, and the first match wins.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++) {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if ((child != null) && (child is T))
                    return (T)child;

                T childItem = FindVisualChild<T>(child);
                if (childItem != null)
                    return childItem;
            }
            return default(T);
        }

        private void StartEdit(TextBlock tb) {
            if (tb == null)
                return;

            UIDocData docData = UiServices.Instance().GetDocData();
            if (docData == null)
                return;
            // Renaming is allowed only when idle and the node's INode is editable.
            if (docData.Mode != RecordingMode.Idle)
                return;

            IUiNode node = tb.DataContext as IUiNode;
            if (node == null)
                return;

            IEditable editable = node.INode as IEditable;
            if ((editable == null) || !editable.IsEditable)
                return;

            Grid g = tb.Parent as Grid;
            if (g == null)
                return;

            TextBox textBox = g.FindName("labelTextBox") as TextBox;
            if (textBox == null)
                return;

            // The box is the label width plus 10, at least 20: a 6 wide label gives 20, a 50 wide
            // label gives 60.
            double width = tb.ActualWidth + 10; width = (width > 20) ? width : 20;
            textBox.Width = width;
            textBox.MinWidth = width;

            textBox.SelectAll();                      // Select all text in textbox
            textBox.Visibility = Visibility.Visible;  // Show textbox
            tb.Visibility = Visibility.Hidden;        // Hide label
            // Layout runs before Focus so the newly visible box can take focus.
            textBox.UpdateLayout();                   // Force re-calc
            textBox.Focus();                          // Set the focus to the textbox
        }

        private void EndEdit(TextBox txt) {
            if (txt == null)
                return;

            Grid g = txt.Parent as Grid;
            if (g == null)
                return;

            TextBlock tb = g.FindName("labelTextBlock") as TextBlock;
            if (tb == null)
                return;

            // Hidden rather than collapsed, so the box and label keep their space in the shared
            // grid.
            txt.Visibility = Visibility.Hidden; 
            tb.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Carries the event id and the display states switched from and to.
    /// </summary>
    public class UiStateChangeEventArgs : EventArgs
    {
        public StateChangeEvent Id;

        //
        // Right-level comment:
        // - The state which the UI is switched from. It could be StateNullState if current 
        // UI states has not been set yet or the macro in the new state is undefined.
        //EndRight-level comment.
        public UIDisplayState OldState;
        public UIDisplayState NewState;

        //
        // Right-level comment:
        // - Could be null, currently not used.
        //EndRight-level comment.
        public object MoreInfo;

        /// <summary>
        /// Arguments come as new state then old state, the reverse of the field order.
        /// </summary>
        public UiStateChangeEventArgs(StateChangeEvent id, UIDisplayState newS, UIDisplayState oldS)
        {
            Id = id;
            OldState = oldS;
            NewState = newS;
            MoreInfo = null;
        }
        public UiStateChangeEventArgs(StateChangeEvent id, UIDisplayState newS, UIDisplayState oldS, object moreInfo)
        {
            Id = id;
            OldState = oldS;
            NewState = newS;
            MoreInfo = moreInfo;
        }
    }
}
