/*
 * Static helpers for the action recorder UI, all reached through the singletons RecorderServices
 * and UiServices, the ACTUI system variable and the registry. They add user message nodes to the
 * recorded macro tree and compute or apply the relative-point state of a node subtree. They read
 * ACTUI bit flags to decide name prompting and ribbon panel expansion, and find, lock, unlock and
 * animate the recorder ribbon panel together with the tree panel. The rest reads the latest action
 * from the MRU registry key and wraps Win32 cursor and focus calls.
 */
namespace Autodesk.AutoCAD.MacroRecorderUi
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.MacroRecorder;
    using Autodesk.Windows;
    using Microsoft.Win32;
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Drawing;
    using Autodesk.AutoCAD.Internal;
    using Autodesk.Internal.Windows;
    using Autodesk.AutoCAD.Ribbon;
    using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

    internal class AcMrUiUtil
    {
       //For set mouse cursor
        [DllImport("user32.dll")]
        internal static extern int GetCursorPos(ref System.Drawing.Point lpPoint);

        [DllImport("user32.dll")]
        internal static extern int SetCursorPos(int x, int y);
        
        // The tooltip under this key in the module's resources
        internal static object GetToolTip(string key)
        {
            return Module.Resources[key];
        }

        internal static void AddMessageNode(string message, IUiNode uiNode)
        {
            // The message goes into the recorder tree of the current document data.
            IRecorderServices recorderservices = RecorderServices.Instance();
            IDocumentData documentData = recorderservices.GetDocumentData();
            IRecorder recorder = documentData.MacroRecorder;

            // Without a recorder or a root node nothing is added.
            if (!DebugUtil.Verify(((null != recorder) && (null != recorder.RootNode))))
                return;

            // Create a message node
            UserMessageNode msgNode = new UserMessageNode();
            msgNode.Message = message;

            // Find the parent to which to append the node
            INode parentNode = null;
            // A null uiNode appends at the end of the active recording. A uiNode with an INode
            // makes the message a sibling of that node. A uiNode without an INode leaves
            // parentNode null, so the message goes to the root.
            if (null == uiNode)
                parentNode = recorder.ActiveNode; // Append at the end of active recording
            else if (null != uiNode.INode)
                parentNode = uiNode.INode.Parent;

            // Append the message 
            if (null != parentNode)
                parentNode.Children.Add(msgNode);
            else
                recorder.RootNode.Children.Add(msgNode); // Fallback: Append to root node
        }

        #region Manage Relative State

        /// <summary>
        /// NonePointsCanRelative means no point node in the subtree can be relative; when states
        /// are combined it acts as neutral.
        /// </summary>
        internal enum RelativeState
        {
            AllPointsRelative = 0,
            SomePointsRelative = 1,
            NonePointsRelative = 2,
            NonePointsCanRelative = 3
        }

        // Determine the relative state for the macro node
        internal static RelativeState GetPointsRelativeState(INode node)
        {
            if (null == node)
                return RelativeState.NonePointsCanRelative;

            // Start neutral. A point node that can be relative contributes AllPointsRelative or
            // NonePointsRelative from its own flag.
            RelativeState parentState = RelativeState.NonePointsCanRelative;
            IGetPointNode pointNode = node as IGetPointNode;
            if (pointNode != null && pointNode.CanBeRelative)
            {
                parentState = pointNode.Relative ? RelativeState.AllPointsRelative : RelativeState.NonePointsRelative;
            }
            // A neutral state adopts the child's state, neutral children are ignored, and a child
            // that differs from a non-neutral state gives SomePointsRelative. Example: relative
            // parent (All) with a non-relative child (None) gives Some; children All and neutral
            // give All.
            for (int i = 0; i < node.Children.Count; i++)
            {
                RelativeState nodeState = GetPointsRelativeState(node.Children[i]);
                // Some cannot change back, so the walk stops early.
                if (nodeState == RelativeState.SomePointsRelative)
                    return RelativeState.SomePointsRelative;

                if (parentState == RelativeState.NonePointsCanRelative)
                {
                    parentState = nodeState;
                }
                else if ((parentState != nodeState) &&
                    (nodeState != RelativeState.NonePointsCanRelative))
                {
                    return RelativeState.SomePointsRelative;
                }
            }
            return parentState;
        }

        internal static void SetPointsRelativeState(INode node, bool bRelative)
        {
            if (null == node)
                return;

            IGetPointNode pointNode = node as IGetPointNode;
            if (pointNode != null && pointNode.Relative != bRelative)
            {
                // A point that cannot be relative is forced to false even when bRelative is true;
                // GetPointsRelativeState ignores such points anyway.
                pointNode.Relative = bRelative ? pointNode.CanBeRelative : false;
            }
            for (int i = 0; i < node.Children.Count; i++)
            {
                SetPointsRelativeState(node.Children[i], bRelative);
            }
        }
        #endregion // Manage Relative State

        #region Manager Dlg Pref 
        /// <summary>
        /// Bit values of the ACTUI system variable: 1, 2 and 4.
        /// </summary>
        internal enum Preference
        {
            ExpandOnPlayback = (1 << 0),
            ExpandOnRecording = (1 << 1),
            PromptForName = (1 << 2)
        };

        // To see if should prompt for name
        internal static bool IsPromptForName()
        {
            object objActui = AcadApplication.GetSystemVariable("ACTUI");
            // Example: ACTUI 6 masked with 4 gives 4, so the user is prompted; ACTUI 3 gives 0.
            Preference nValueActui = (Preference)(Convert.ToInt16(objActui));
            return Convert.ToBoolean(nValueActui & Preference.PromptForName);
        }
        #endregion

        #region Context Menu Operations
        // Locate a menu item in the context menu
        internal static MenuItem FindContextMenuItem(ContextMenu ctxMenu, MenuItem menuItemToFind)
        {
            // Tags are compared with the object == operator, that is, by reference. The first
            // matching MenuItem is returned, otherwise null.
            foreach (object item in ctxMenu.Items)
            {
                if ((item is MenuItem) && ((item as MenuItem).Tag == menuItemToFind.Tag))
                {
                    return item as MenuItem;
                }
            }
            return null;
        }
        #endregion

        #region Ribbon Panel
        // get action macro recorder ribbon panel
        internal static RibbonPanel GetActionRecorderPanel()
        {
            // Each level may be absent, so null is returned instead of throwing; every caller
            // checks for null.
            if (RibbonServices.RibbonPaletteSet == null)
                return null;

            RibbonControl rbCtrl = RibbonServices.RibbonPaletteSet.RibbonControl;
            if (rbCtrl == null)
                return null;

            return rbCtrl.FindPanel("ID_PanelActionRecorder", false);
        }

        //Lock and unlock ribbon panel
        internal static void LockActionRecorderUi()
        {
            // Locking disables both the ribbon panel and the tree panel, and
            // UnlockActionRecorderUi re-enables the same pair; either may be absent.
            RibbonPanel rbPanel = GetActionRecorderPanel();

            if (rbPanel != null)
                rbPanel.IsEnabled = false;

            if (UiServices.Instance().TreePanel != null)
                UiServices.Instance().TreePanel.IsEnabled = false;
        }

        internal static void UnlockActionRecorderUi()
        {
            RibbonPanel rbPanel = GetActionRecorderPanel();

            if (rbPanel != null)
                rbPanel.IsEnabled = true;

            if (UiServices.Instance().TreePanel != null)
                UiServices.Instance().TreePanel.IsEnabled = true;
        }

        // Start ribbon panel animation, call when playback or recording actions
        internal static void StartRecorderPanelAnimation(RecordingMode mode)
        {
            RibbonPanel rbPanel = GetActionRecorderPanel();
            if (rbPanel == null)
                return;

            // Idle clears the animation whatever tab is shown. Playback and Recording set it only
            // while the panel's tab is active, so on an inactive tab the previous mode stays.
            switch (mode)
            {
                case RecordingMode.Idle:
                    rbPanel.AnimationMode = RibbonPanelAnimationMode.None;
                    break;
                
                case RecordingMode.Playback:
                    if (rbPanel.Tab.IsActive)
                        rbPanel.AnimationMode = RibbonPanelAnimationMode.Play;
                    break;

                case RecordingMode.Recording:
                    if (rbPanel.Tab.IsActive)
                        rbPanel.AnimationMode = RibbonPanelAnimationMode.Record;

                    break;

            }
        }

        // Show ribbon panel when playback or recording action if user preference is set
        internal static void ShowRecorderPanel(RecordingMode mode)
        {
            // ACTUI is converted through its string form, so a non-numeric value would throw in
            // int.Parse.
            object objActui = AcadApplication.GetSystemVariable("ACTUI");
            string strActui = objActui.ToString();
            int iActui = int.Parse(strActui);

            // bit mask: none
            if ((iActui % 4) == 0)
                return;

            //bit mask: expand when playback action
            if (((mode == RecordingMode.Playback) && Convert.ToBoolean((Preference)iActui & Preference.ExpandOnPlayback))
                //bit mask expand when recording
                || ((mode == RecordingMode.Recording) && Convert.ToBoolean((Preference)iActui & Preference.ExpandOnRecording))) 
            {
                RibbonPanel rbPanel = GetActionRecorderPanel();
                if (rbPanel == null)
                    return;

                // Pinning and uncollapsing happen only on the active tab.
                if (rbPanel.Tab.IsActive)
                {
                    rbPanel.IsPinned = true;
                    rbPanel.IsCollapsed = false;
                }
            }
        }
        #endregion 

        // find recent MRU(most recent used) action name from registry table
        internal static string FindLatestActionInMRU()
        {
            // The MRU key sits under the product root key in HKEY_CURRENT_USER and is opened
            // read-only.
            string strMRU = HostApplicationServices.Current.RegistryProductRootKey +
                  "\\Applications\\AcMr\\MRU";

            string strValue = null;

            using (RegistryKey MRUkey = Registry.CurrentUser.OpenSubKey(strMRU, false))
            {
                if (MRUkey == null)
                    return null;

                String[] valueNames = MRUkey.GetValueNames();

                // Every non-empty string value overwrites strValue, so the result is the last one
                // in GetValueNames order. Null comes back when the key is missing or holds no such
                // value.
                foreach (String vn in valueNames)
                {
                    if (MRUkey.GetValueKind(vn) == RegistryValueKind.String)
                    {
                        string strActionPath = MRUkey.GetValue(vn) as string;
                        if (DebugUtil.Verify(!string.IsNullOrEmpty(strActionPath)))
                            strValue = strActionPath; 
                    }
                }
            }
            return strValue;
        }

        internal static void RefreshCursor()
        {
            System.Drawing.Point p = new System.Drawing.Point();
            // The cursor is set back to the position just read, and only when GetCursorPos returns
            // 1.
            if (GetCursorPos(ref p) == 1)
            {
                SetCursorPos(p.X, p.Y);
            }
        }

        [DllImport("User32.dll")]
        static extern IntPtr SetFocus(IntPtr hWnd);

        public static IntPtr SetFocusToAcadMainFrame()
        {
            // Per Win32 SetFocus, the result is the handle of the window that had focus before, or
            // zero.
            return SetFocus(AcadApplication.MainWindow.Handle);
        }
    } // end of class AcMrUiUtil
}
