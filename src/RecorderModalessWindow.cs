/*
 * Holds one lazily created instance that owns at most one WPF window hosting a RecorderPage, shown
 * modeless over the AutoCAD main window. When the window closes, through CloseWindow or by the
 * user, the reference is dropped, so the next Show builds a fresh window. Visible and ToggleWindow
 * both route to Show and CloseWindow.
 */
using System;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    // This class writes a Modaless wrapper window around the WPF page "RecorderPage".
    public class RecorderModalessWindow
    {
        public RecorderModalessWindow() { }

        #region Properties

        public bool Visible
        {
            get
            {
                // A null window means it was never shown or has been closed; a window that exists
                // but is not Visible also counts as hidden.
                if (m_window == null || m_window.Visibility != Visibility.Visible)
                    return false;
                else
                    return true;
            }
            set
            {
                if (value)
                    Show();
                else
                    CloseWindow();
            }
        }

        #endregion

        #region Public Methods

        internal void ToggleWindow()
        {
            if (m_window == null)
                Show();
            else
            {if (m_window.Visibility == Visibility.Visible)
                CloseWindow();
            else
                Show();
            }
        }

        /// <summary>
        /// This handler runs when the user closes the window from its frame; it clears the
        /// reference so Show does not try to reuse a closed WPF Window, which cannot be shown
        /// again.
        /// </summary>
        void OnClosed(object sender, EventArgs e)
        {
            m_window = null;
        }

        public void Show()
        {
            if (m_window == null)
            {
                m_window = new Window();
                m_window.ShowInTaskbar = false;
                m_window.Content = new RecorderPage();
                m_window.Closed += OnClosed;
                m_window.Visibility = Visibility.Visible;
                // The starting width equals the minimum width, so the user can only make the
                // window wider than 260.
                m_window.MinHeight = 290;
                m_window.MinWidth = 260;
                m_window.Height = 430;
                m_window.Width = 260;
            }

            IntPtr hWndOwner = Application.MainWindow.Handle;
            // This call runs on every Show, including when the window already exists, so a hidden
            // window is shown again over the main frame.
            Application.ShowModelessWindow(hWndOwner, m_window, true);
            // Set focus to acad frame(autocad main window)
            Autodesk.AutoCAD.MacroRecorderUi.AcMrUiUtil.SetFocusToAcadMainFrame();
        }

        public void CloseWindow()
        {
            if (m_window != null)
            {
                // Close also raises Closed, which clears the reference through OnClosed.
                m_window.Close();
                m_window = null;
            }
        }

        public static RecorderModalessWindow Instance()
        {
            // The instance is created on the first call and shared by every later caller.
            if (m_this == null)
            {
                m_this = new RecorderModalessWindow();
            }
            return m_this;
        }

        #endregion

        #region Private Fields

        Window m_window;
        static RecorderModalessWindow m_this;

        #endregion
    }
}
