using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Input;
using Autodesk.AutoCAD.Internal.Forms;
using System.IO;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
	public partial class MacroManagerDialog : System.Windows.Window
	{
		[DllImport("User32", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
		[DllImport("User32", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

		private ObservableCollection<object> m_macros = new ObservableCollection<object>();
		private HelpProvider m_helpProvider;
		/// <summary>
		/// MinValue makes the first click look infinitely old, so it never counts as the second
		/// half of a double-click.
		/// </summary>
		private DateTime m_lastClick = DateTime.MinValue;
		private object m_ListBoxItemContent = null;
		private TextBlock m_lastItem = null;	// Used when doing in-place edit
		private const int GWL_STYLE = -16;
		private const int WS_MINIMIZEBOX = 0x00020000;
		private const int WS_MAXIMIZEBOX = 0x00010000;
		private static readonly double TextBoxWidth = 120;
		private static bool bInUpdateLayout = false;

		public MacroManagerDialog()
		{
			InitializeComponent();
			InitializeContextMenu();
			BuildMacroList();
			m_helpProvider = new HelpProvider();
			m_helpProvider.HelpTopic = "MacroManagerDialog";
		}

		// Show the dialog as a modal child of the AutoCAD main window
		public void ShowModalDialog()
		{
			IntPtr hWnd = Application.MainWindow.Handle;
			Application.ShowModalWindow(hWnd, this, false);
		}

		public static void ManageActionMacros()
		{
			MacroManagerDialog dlg = new MacroManagerDialog();
			dlg.ShowModalDialog();
		}

		public ObservableCollection<object> Macros
		{
			get { return m_macros; }
		}
		private int SelectedCount
		{
			get { return m_list.SelectedItems.Count; }
		}
		private IList<IMacroNode> SelectedMacros
		{
			get
			{
				List<IMacroNode> macros = new List<IMacroNode>();
				foreach (object listItem in m_list.SelectedItems)
					macros.Add(GetMacro(listItem.ToString()));
				return macros;
			}
		}

		private IMacroNode GetMacro(string name)
		{
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(name)))
				return null;
			IMacroNode macro = RecorderServices.Instance().Macros.GetMacro(name, true);
			DebugUtil.Assert(macro != null);
			return macro;
		}

		private void UpdateControls()
		{
			// Copy, Rename and Modify need exactly one selected macro, and Delete needs at least
			// one.
			m_copy.IsEnabled = (SelectedCount == 1);
			m_rename.IsEnabled = (SelectedCount == 1);
			m_modify.IsEnabled = (SelectedCount == 1);
			m_delete.IsEnabled = (SelectedCount > 0);
			if (SelectedCount != 1)
				m_description.Text = "";
			else
				m_description.Text = SelectedMacros[0].MacroDescription;
			if (m_macros.Count > 0)
			{
				m_list.Visibility = Visibility.Visible;
				m_instruction.Visibility = Visibility.Collapsed;
			}
			else
			{
				m_list.Visibility = Visibility.Collapsed;
				m_instruction.Visibility = Visibility.Visible;
			}
		}

		private void TrimItemsAndSetTooltip()
		{
			if (bInUpdateLayout)
				return;

			for (int i = 0; i < m_list.Items.Count; i++)
			{
				// Items whose containers are not generated give null and are skipped. Scroll and
				// size changes rerun this pass for them.
				ListBoxItem item = m_list.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
				if (item == null)
					continue;
				TextBlock tb = FindVisualChild<TextBlock>(item);
				if (tb == null)
					continue;
				// Trimming is switched off first so that ActualWidth after the layout pass is the
				// width of the full text, not of the trimmed text.
				tb.TextTrimming = TextTrimming.None;
				// UpdateLayout can raise SizeChanged or ScrollChanged, which call back into this
				// method; the static flag makes that nested call return at once instead of
				// recursing.
				bInUpdateLayout = true;
				tb.UpdateLayout();
				bInUpdateLayout = false;
				// Text within 2 pixels of the container width counts as clipped. It then gets an
				// ellipsis and shows the full name as a tooltip.
				if (tb.ActualWidth >= (item.ActualWidth - 2))
				{
					tb.TextTrimming = TextTrimming.WordEllipsis;
					tb.ToolTip = tb.Text;
				}
				else
				{
					tb.ToolTip = null;
				}
			}
		}

		private void InitializeContextMenu()
		{
			// This is an alternative to set the context menu in xaml
			// In xaml, we cannot just say x:Key="ManageActionMacrosMenu", where needAddToManageActionMacrosMenu is the value of ShowWhen
			// This is be because in xaml, we cannot do menuItem.Visibility={Binding Source={StaticResource gridObject}, Path=SelectedItem.NeedAddToManageActionMacrosMenu}
			// Visibility requires a {DependencyProperty} object, but menuItem is resource and it does not accept binding syntax in .xaml
			// Also setting the item visibility in the event handler of the ContextMenuOpened event does not work. In fact, VisibilityChanged event of the menu has been fired to make the
			// menu visible before the ContextMenuOpened event is fired.
			// The only work around would be to maintain our own resources with only the needed menu items, as in here.
			ContextMenu cm = new ContextMenu();
			cm.Items.Clear();
			cm.Items.Add(CreateMenuItem("itemCopy"));
			cm.Items.Add(CreateMenuItem("itemRename"));
			cm.Items.Add(CreateMenuItem("itemModify"));
			cm.Items.Add(CreateMenuItem("itemDelete"));
			cm.AddHandler(MenuItem.ClickEvent, new RoutedEventHandler(OnMenuItemClicked));
			cm.AddHandler(ContextMenu.OpenedEvent, new RoutedEventHandler( OnContextMenuOpened ));
			m_list.ContextMenu = cm;
		}

		internal static MenuItem CreateMenuItem(string resourceKey)
		{
			// A new MenuItem is built from the resource's Header, Tag and IsCheckable because a
			// WPF element can have only one logical parent. The resource item's Tag must be one of
			// Copy, Rename, Modify or Delete, because the click and open handlers switch on it.
			MenuItem cp = (MenuItem)Module.Resources[resourceKey];
			if (!DebugUtil.Verify(cp != null))
				return null;
			MenuItem mi = new MenuItem();
			mi.Header = cp.Header;
			mi.Tag = cp.Tag;
			mi.IsCheckable = cp.IsCheckable;
			return mi;
		}

		private void OnMenuItemClicked(Object sender, RoutedEventArgs args)
		{
			MenuItem mi = args.OriginalSource as MenuItem;
			if (mi == null)
				return;
			switch (mi.Tag.ToString())
			{
				// Menu clicks raise Click on the matching button, so the same handlers run.
				// RaiseEvent ignores IsEnabled, so the Opened handler has to disable the menu
				// items.
				case "Copy": m_copy.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this)); break;
				case "Delete": m_delete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this)); break;
				case "Rename": m_rename.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this)); break;
				case "Modify": m_modify.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this)); break;
				default: DebugUtil.Assert(false, "Invalid menu item"); break;
			}
		}

		private void OnContextMenuOpened(Object sender, RoutedEventArgs args)
		{
			ContextMenu cm = sender as ContextMenu;
			if (cm == null)
				return;
			for (int i = 0; i < cm.Items.Count; i++)
			{
				MenuItem mi = cm.Items[i] as MenuItem;
				if (mi == null)
					continue;
				// Each menu item copies the enabled state of its button, so UpdateControls is the
				// only place where availability is decided.
				switch (mi.Tag.ToString())
				{
					case "Copy": mi.IsEnabled = (m_copy.IsEnabled); break;
					case "Delete": mi.IsEnabled = (m_delete.IsEnabled); break;
					case "Rename": mi.IsEnabled = (m_rename.IsEnabled); break;
					case "Modify": mi.IsEnabled = (m_modify.IsEnabled); break;
					default: DebugUtil.Assert(false, "Invalid menu item"); break;
				}
			}
		}

		private void OnLoaded(Object sender, EventArgs args)
		{
			// subscribe for macro add/remove/rename events to keep the Manage dialog up-to-date
			UiServices.Instance().MacroNameCollectionChanged += new MacroNameCollectionEventHandler(OnMacroCollectionChanged);
			// remove minimize and maximize buttons from Manage dialog caption bar
			WindowInteropHelper iw = new WindowInteropHelper(this);
			IntPtr hWnd = iw.Handle;
			// The style bits are changed once the window is loaded and its handle exists. Clearing
			// the two bits removes the minimize and maximize buttons.
			int style = GetWindowLong(hWnd, GWL_STYLE);
			style = style & ~(WS_MINIMIZEBOX);
			style = style & ~(WS_MAXIMIZEBOX);
			SetWindowLong(hWnd, GWL_STYLE, style);
			UpdateControls();
		}

		private void OnUnloaded(Object sender, EventArgs args)
		{
			// Unsubscribing with a new delegate works because delegates with the same target and
			// method compare equal.
			UiServices.Instance().MacroNameCollectionChanged -= new MacroNameCollectionEventHandler(OnMacroCollectionChanged);
		}

		private void OnKeyDown(Object sender, KeyEventArgs args)
		{
			// NOTES: flags like ControlKeyPressed or ShiftKeyPressed do not work
			switch (args.Key)
			{
				case Key.Escape: { args.Handled = true; Close(); break; }
				// Delete and F2 act only when the matching button is enabled, but they mark the
				// key handled either way.
				case Key.Delete: { args.Handled = true; if (m_delete.IsEnabled) m_delete.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this)); break; }
				case Key.F1: { args.Handled = true; m_helpProvider.InvokeHelp(); break; }
				case Key.F2: { args.Handled = true; if (m_rename.IsEnabled) m_rename.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, this)); break; }
			}
		}

		// Notes
		// The Macro Manager's listbox supports in-place editing. You can only modify macro names when the listbox has only one item, not multiple.
		// To start editing, one would perform two mouse clicks with a specified interval in between. It happens that if the two clicks are too close
		// together, it will be double-click, which opens the modify dialog. The default double click time is 500 milliseconds, and the 
		// SystemParameters.DoubleClickTime value returned is incorrect, namely 4294967295 (Uint32.MaxValue). The correct value for double
		// click time could be found using System.Windows.Forms.SystemInformation.DoubleClickTime, so we use that.
		private void OnMouseUp(Object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;
			DateTime currentTime = System.DateTime.Now;
			TextBlock item = e.OriginalSource as TextBlock;
			try
			{
				if (SelectedCount != 1 || item == null || item != m_lastItem)
					return;
				if ((currentTime - m_lastClick).TotalMilliseconds <= System.Windows.Forms.SystemInformation.DoubleClickTime)
					return;
				StartEdit();
			}
			finally
			{
				m_lastItem = item;
				m_lastClick = currentTime;
			}
		}

		private void OnScrollChanged(Object sender, ScrollChangedEventArgs args)
		{
			TrimItemsAndSetTooltip();
		}
		private void OnSizeChanged(Object sender, SizeChangedEventArgs args)
		{
			TrimItemsAndSetTooltip();
		}
		private void OnSelectionChanged(Object sender, EventArgs e)
		{
			UpdateControls();
		}

		private void OnMacroCollectionChanged(object senderNode, MacroProxyModifiedEventArgs ea)
		{
			if (!DebugUtil.Verify(null != ea))
				return;
			switch (ea.Id)
			{
				case MacroProxyModifiedEventArgs.EventId.ActionRecordingSaved:
					BuildMacroList();
					break;
				case MacroProxyModifiedEventArgs.EventId.ActionRecordingPostRemove:
					RemoveMacroFromList(ea.Proxy.Name);
					break;
				case MacroProxyModifiedEventArgs.EventId.ActionRecordingPostRename:
					RenameMacroInList(ea.OriginalMacroName, ea.Proxy.Name);
					break;
				case MacroProxyModifiedEventArgs.EventId.ActionRecordingPostSave:
					AddMacroToList(ea.Proxy.Name);
					break;
				case MacroProxyModifiedEventArgs.EventId.ActionRecordingCancelSave:
					DebugUtil.Assert(false, "CancelSave event should never happen here");
					break;
			}
			UpdateControls();
		}

		private void BuildMacroList()
		{
			// A full rebuild takes the order of MacroNames as it is. The incremental add and
			// rename paths keep a case-insensitive sorted order.
			m_macros.Clear();
			foreach (string name in UiServices.Instance().RecorderServices.Macros.MacroNames)
				m_macros.Add(name);
		}

		private void AddMacroToList(string name)
		{
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(name)))
				return;
			// Contains uses case-sensitive string equality, so only an exact duplicate is rejected
			// here.
			if (!DebugUtil.Verify(!m_macros.Contains(name)))
				return;
			bool bInserted = false;

			// The name goes before the first entry that sorts after it, ignoring case, which keeps
			// an already sorted list sorted. If no entry sorts after it, or the list is empty, it
			// is appended.
			for (int i = 0; i < m_macros.Count; i++)
			{
				if (string.Compare(name, m_macros[i].ToString(), true) < 0 )
				{
					m_macros.Insert(i, name);
					bInserted = true;
					break;
				}
			}
			if (!bInserted)
				m_macros.Add(name);
			int currentIndex = m_macros.IndexOf(name);
			m_list.SelectedIndex = currentIndex;	// This will fire the SelectionChanged event as well
			m_list.ScrollIntoView(m_list.SelectedItem);
		}

		private void RemoveMacroFromList(string name)
		{
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(name)))
				return;
			if (!DebugUtil.Verify(m_macros.Contains(name)))
				return;
			int currentIndex = m_macros.IndexOf(name);
			m_macros.RemoveAt(currentIndex);
			// Select the 'next' step:
			// - if next is selectable, go to next step
			// - otherwise, select 'previous' step (which is selectable as we are checking there is messages left in the list)
			if (m_macros.Count > 0)
			{
				// The row that followed the removed one now has the same index. When the last row
				// was removed, the previous row is selected instead. For example, removing index 2
				// of 3 selects index 1.
				if (currentIndex < m_macros.Count)
					m_list.SelectedIndex = currentIndex;
				else
					m_list.SelectedIndex = currentIndex - 1;	// This will fire the SelectionChanged event as well
				m_list.ScrollIntoView(m_list.SelectedItem);
			}
		}

		private void RenameMacroInList(string oldName, string newName)
		{
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(oldName)))
				return;
			if (!DebugUtil.Verify(!string.IsNullOrEmpty(newName)))
				return;
			// A change of case only leaves the list entry with its old casing.
			if (string.Compare(oldName, newName, true) == 0)
				return;	// Sorry, no (smart) support for case change yet
			if (!DebugUtil.Verify(m_macros.Contains(oldName)))
				return;
			if (!DebugUtil.Verify(!m_macros.Contains(newName)))
				return;

			// The item is not re-inserted into name-sorted order list.  
			// Assuming no one is sitting around renaming items OTHER than the one they selected, 
			// it seems to be the better behavior for the current item to stay where they put it.
			int oldIndex = m_macros.IndexOf(oldName);
			// Worked example for list [a,c,e,g], renaming c (index 1) to f. The scan stops at g
			// (3), which is reduced to 2, Move(1,2) gives [a,e,c,g], and the write gives
			// [a,e,f,g]. Renaming e (2) to b instead: the scan stops at c (1), Move(2,1) gives
			// [a,e,c,g], and the write gives [a,b,c,g].
			int newIndex = 0;

			// Find where the item would have gone in if it were pushed into the list
			for (; newIndex < (m_macros.Count); newIndex++)
			{
				if (string.Compare(newName, m_macros[newIndex].ToString(), true) < 0)
				{
					break;
				}
			}

			// If the new location is before the current one, correct for the increase in index
			// when we insert the new item and the index of all the items only after it increases
			// example:  the newIndex is 2, if we pull in [4], the new order will be [0], [1], [4], [2], [3]
			// so newIndex 2 is really what we need.  If newIndex had been 0, that'd be [4], [0], [1], [2], [3]
			if (newIndex > oldIndex)
			{
				--newIndex;
			}

			if (oldIndex != newIndex)
			{
				m_macros.Move(oldIndex, newIndex);
			}

			m_macros[newIndex] = newName;
			m_list.SelectedIndex = newIndex;
			m_list.ScrollIntoView(m_list.SelectedItem);
		}

		private void OnHelp(Object sender, EventArgs e)
		{
			m_helpProvider.InvokeHelp();
		}

		private void OnClose(Object sender, EventArgs e)
		{
			Close();
		}

		private void OnOptions(Object sender, EventArgs e)
		{
			Utils.InvokeOptionsDialog("0", false, 7344u, true);
		}

		private void OnCopy(Object sender, EventArgs e)
		{
			DebugUtil.Assert(SelectedCount == 1);
			IMacroNode node = SelectedMacros[0];
			if (!DebugUtil.Verify(node != null))
				return;
			m_list.ScrollIntoView(m_list.SelectedItem);

			IRecorderServices services = RecorderServices.Instance();
			// The copy exists as a macro before the dialog opens. On cancel it is removed again,
			// so no copy persists.
			IMacroNode cloneNode = services.Macros.CloneMacro(node);
			ActionMacroDialog dlg = new ActionMacroDialog(cloneNode);
			ActionMacroDialogResult result = dlg.ShowModalDialog(this);
			if (ActionMacroDialogResult.CancelMacro == result)
				services.Macros.RemoveMacro(cloneNode.Name, true);
			UiServices.Instance().FireStateChanged(StateChangeEvent.Reset);	// So the Inputs/Results/Action Summary views could be updated
		}

		private void OnRename(Object sender, EventArgs e)
		{
			StartEdit();
		}

		private void KeyDownWhenEdit(Object sender, KeyEventArgs args)
		{
			switch (args.Key)
			{
				case Key.Return: { args.Handled = true; EndEdit(true); break; }
				case Key.Escape: { args.Handled = true; EndEdit(false); break; }
			}			
		}

		private void LostFocusWhenEdit(Object sender, EventArgs args)
		{
			EndEdit(true);
		}

		private void OnModify(Object sender, EventArgs e)
		{
			DebugUtil.Assert(SelectedCount == 1);
			IMacroNode node = SelectedMacros[0];
			if (!DebugUtil.Verify(node != null))
				return;
			m_list.ScrollIntoView(m_list.SelectedItem);
			ActionMacroDialog dlg = new ActionMacroDialog(node, true);
			ActionMacroDialogResult result = dlg.ShowModalDialog(this);
			if (ActionMacroDialogResult.CancelMacro == result)
				return;
			// The selection is set by name because the dialog may have changed it.
			m_list.SelectedItem = node.Name;		// IMPORTANT: we need to reselect the macro renamed, otherwise the rename in UI will show failure.
			m_list.ScrollIntoView(m_list.SelectedItem);
			UpdateControls();
			UiServices.Instance().FireStateChanged(StateChangeEvent.Reset);	// So the Inputs/Results/Action Summary views could be updated
		}

		private void OnDelete(Object sender, EventArgs e)
		{
			DebugUtil.Assert(SelectedCount > 0);
			if (SelectedCount == 1)
			{
				m_list.ScrollIntoView(m_list.SelectedItem);
				// If the user cancels confirmation, nothing is deleted. Single and multiple
				// selections use different confirmation dialogs.
				if (TaskDialogUtil.ConfirmDeletionOfActionMacroChoice.CancelConfirmation
						== RecorderServices.Instance().TaskDialogUtilities.ConfirmDeletionOfActionMacro(true, SelectedMacros[0].Name, this))
					return;
			}
			else if (SelectedCount > 1)
			{
				if (TaskDialogUtil.ConfirmDeletionOfActionMacroChoice.CancelConfirmation
						== RecorderServices.Instance().TaskDialogUtilities.ConfirmMultipleDeletion(true, this))
					return;
			}
			IRecorderServices services = RecorderServices.Instance();
			// SelectedMacros builds a new list, so the loop walks a snapshot. Each RemoveMacro
			// raises PostRemove, which removes the row and changes the selection, but that does
			// not disturb this iteration.
			foreach (IMacroNode node in SelectedMacros)
			{
				if (DebugUtil.Verify(node != null))
				{
					MacroProxy proxy = services.Macros.GetProxy(node);
					DebugUtil.Assert(proxy != null);
					// A macro that is playing back is reported and kept. The loop goes on with the
					// remaining selected macros.
					if (proxy.Status == MacroProxy.StatusFlag.STATUS_INPLAYBACK)
					{
						services.TaskDialogUtilities.Error(true, this, string.Format(LocalResources.ACTMACRO_INPLAYBACK, node.Name));
					}
					else
					{
						services.Macros.RemoveMacro(node.Name, true);
					}
				}
			}
			UiServices.Instance().FireStateChanged(StateChangeEvent.Reset);	// So the Inputs/Results/Action Summary views could be updated
		}
		private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				// The search is depth-first and returns the first match in visual-tree order.
				if (child != null && child is T)
				{
					return (T)child;
				}
				else
				{
					T childOfChild = FindVisualChild<T>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}

		private void StartEdit()
		{
			// In place edit of a listboxitem
			if (m_ListBoxItemContent != null)
				return;		// AlreadyEditing
			if (!DebugUtil.Verify(1 == SelectedCount))
				return;
			ListBoxItem item = m_list.ItemContainerGenerator.ContainerFromIndex(m_list.SelectedIndex) as ListBoxItem;
			if (!DebugUtil.Verify(item != null))
				return;
			ContentPresenter cp = FindVisualChild<ContentPresenter>(item);
			if (!DebugUtil.Verify(cp != null))
				return;
			TextBlock tb = FindVisualChild<TextBlock>(item);
			if (!DebugUtil.Verify(tb != null))
				return;
			// A non-null value marks an edit in progress. StartEdit refuses to start a second
			// edit, and EndEdit does nothing when no edit is active.
			m_ListBoxItemContent = tb;	// Save the content

			// modify the ListBoxItem's content by replacing the TextBlock with a TextBox
			TextBox editBox = new TextBox();
			editBox.KeyDown += new KeyEventHandler(KeyDownWhenEdit);
			editBox.LostFocus += new RoutedEventHandler(LostFocusWhenEdit);
			editBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(LostFocusWhenEdit);
			cp.Content = editBox;
			// The edit box has a fixed width of TextBoxWidth, whatever the length of the name.
			editBox.Width = editBox.MinWidth = TextBoxWidth;
			editBox.Text = SelectedMacros[0].Name;
			editBox.SelectAll();

			// Force Layout, to avoid delayed it till when it gets the focus, so we gets initial text selection correctly
			editBox.UpdateLayout();
			editBox.Focus();
		}
		private void EndEdit(bool bOk)
		{
			// End in place edit of a listboxitem
			if (m_ListBoxItemContent == null)
				return;
			if (!DebugUtil.Verify(1 == SelectedCount))
				return;
			ListBoxItem item = m_list.ItemContainerGenerator.ContainerFromIndex(m_list.SelectedIndex) as ListBoxItem;
			if (!DebugUtil.Verify(item != null))
				return;
			ContentPresenter cp = FindVisualChild<ContentPresenter>(item);
			if (!DebugUtil.Verify(cp != null))
				return;
			TextBox editBox = FindVisualChild<TextBox>(item);
			if (!DebugUtil.Verify(editBox != null))
				return;
			TextBlock tb = m_ListBoxItemContent as TextBlock;
			// The field is cleared before RenameMacro can show a dialog. LostFocus and
			// LostKeyboardFocus both fire, and focus also moves to any error dialog. Each of those
			// nested calls finds the field null and returns, so the rename runs only once.
			m_ListBoxItemContent = null;

			IMacroNode node = SelectedMacros[0];
			if (bOk)
				bOk = RenameMacro(node, editBox.Text);
			tb.Text = node.Name;							// refresh displayed text to actual, regardless of success or failure
			editBox.KeyDown -= new KeyEventHandler(KeyDownWhenEdit);
			editBox.LostFocus -= new RoutedEventHandler(LostFocusWhenEdit);
			editBox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(LostFocusWhenEdit);

			cp.Content = tb;

			// when the item contains long name, the automatic scrolling doesn't kick in, fix it eagerly.
			if (bOk)
			{
				m_list.SelectedItem = node.Name;
				m_list.ScrollIntoView(m_list.SelectedItem);
			}
		}
		private bool RenameMacro(IMacroNode macro, string newName)
		{
			if (!DebugUtil.Verify(null != macro))
				return false;
			// An empty name, or one equal to the current name ignoring case, is rejected without
			// any message.
			if (string.IsNullOrEmpty(newName))
				return false;
			if (string.Compare(macro.Name, newName, true) == 0)
				return false;
			IRecorderServices services = RecorderServices.Instance();
			MacroProxy proxy = services.Macros.GetProxy(macro);
			if (!DebugUtil.Verify(proxy != null))
				return false;
			MacroNameStatus status = proxy.ValidateMacroName(newName);
			switch (status)
			{
				case MacroNameStatus.macroEmpty:
					DebugUtil.Assert(false, "Macro Name can not be empty!");
					return false;
				case MacroNameStatus.commandExists:
					services.TaskDialogUtilities.ConflictWithCommandName(true, this);
					return false;
				case MacroNameStatus.invalidChar:
				case MacroNameStatus.invalidName:
					services.TaskDialogUtilities.InvalidName(true, this, status);
					return false;
				case MacroNameStatus.fileExists:
					{
						MacroProxy p = services.Macros.GetProxy(newName);
						DebugUtil.Assert(p != null && p != proxy);
						FileInfo fileInfo = new FileInfo(p.PathName);
						services.TaskDialogUtilities.FileNameAlreadyExists(true, this, fileInfo.Name, fileInfo.FullName);
						return false;
					}
				case MacroNameStatus.osReserved:
					services.TaskDialogUtilities.Error(true, this,
												string.Format(MacroRecorder.LocalResources.ERROR_FILE_OSRESERVED, newName + MacroManager.MacroFileExt));
					return false;
				case MacroNameStatus.writeProtect:
					services.TaskDialogUtilities.Error(true, this,
												string.Format(MacroRecorder.LocalResources.ERROR_FILE_READONLY, newName + MacroManager.MacroFileExt));
					return false;
				case MacroNameStatus.inPlayback:
					services.TaskDialogUtilities.Error(true, this, string.Format(LocalResources.ACTMACRO_INPLAYBACK, newName));
					return false;
				case MacroNameStatus.inRecording:
					services.TaskDialogUtilities.Error(true, this, string.Format(LocalResources.ACTMACRO_INRECORDING, newName));
					return false;
				default:
					DebugUtil.Assert(false, "Unexpected MacroNameStatus");
					return false;
				// This case being placed after default has no effect, because C# switch cases do
				// not fall through.
				case MacroNameStatus.valid:			// Actual rename
					DebugUtil.Assert(status == MacroNameStatus.valid);
					string oldName = proxy.Name;
					// The proxy takes the new name before the save. If the save fails, the old
					// name is restored and false is returned, and EndEdit then shows the unchanged
					// name.
					proxy.Name = newName;										// <<<NOTE: the proxy is properly renamed, but...
					if (!DebugUtil.Verify(services.Macros.SaveMacro(macro,		//			under the error scenarios, no one will call save, so the proxy will stay for this specific macro node with wrong name.
											SaveMacroFlag.RENAME)))				//			There has to be a save here since rename changes on-disk representation
					{
						proxy.Name = oldName;
						return false;
					}
					UiServices.Instance().SetDisplayState(macro);				// TELL OPM the node is done. (Otherwise will reenter comp mode)
					UiServices.Instance().FireStateChanged(						// Update everything (Inputs/Results/Action Summary/Macro List views)
											StateChangeEvent.Reset);
					return true;
			}
		}
	}
}
