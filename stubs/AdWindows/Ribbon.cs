// Stand-in for Autodesk's AdWindows ribbon model (Autodesk.Windows): the tabs, panels and items that
// AutoCAD's ribbon shows. It keeps their state and raises their events; it draws nothing.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonPanelAnimationMode
    {
        None = 0,
        Play = 1,
        Record = 2,
    }

    public class RibbonItem : INotifyPropertyChanged
    {
        private string m_text;
        private bool m_showText;
        private object m_toolTip;
        private bool m_isEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get { return m_text; } set { Set(ref m_text, value); } }
        public bool ShowText { get { return m_showText; } set { Set(ref m_showText, value); } }
        public object ToolTip { get { return m_toolTip; } set { Set(ref m_toolTip, value); } }
        public bool IsEnabled { get { return m_isEnabled; } set { Set(ref m_isEnabled, value); } }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            NotifyPropertyChanged(name);
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // The ribbon calls it once the item has joined a panel.
        protected virtual void OnInitialized(object sender, EventArgs e)
        {
        }

        internal void Initialize(object sender)
        {
            OnInitialized(sender, EventArgs.Empty);
        }
    }

    public class RibbonButton : RibbonItem
    {
        private ImageSource m_image;
        private ImageSource m_largeImage;
        private Orientation m_orientation = Orientation.Horizontal;
        private ICommand m_commandHandler;

        public ImageSource Image { get { return m_image; } set { Set(ref m_image, value); } }
        public ImageSource LargeImage { get { return m_largeImage; } set { Set(ref m_largeImage, value); } }
        public Orientation Orientation { get { return m_orientation; } set { Set(ref m_orientation, value); } }
        public ICommand CommandHandler { get { return m_commandHandler; } set { Set(ref m_commandHandler, value); } }
    }

    public class RibbonToggleButton : RibbonButton
    {
        private bool m_isChecked;

        public bool IsChecked { get { return m_isChecked; } set { Set(ref m_isChecked, value); } }
    }

    public class RibbonItemCollection : Collection<RibbonItem>
    {
        private readonly object m_owner;

        internal RibbonItemCollection(object owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, RibbonItem item)
        {
            base.InsertItem(index, item);
            item.Initialize(m_owner);
        }
    }

    public class RibbonPanelSource
    {
        public RibbonPanelSource()
        {
            Items = new RibbonItemCollection(this);
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public RibbonItemCollection Items { get; private set; }
    }

    public class RibbonPanel
    {
        public RibbonPanel()
        {
            IsEnabled = true;
            IsCollapsed = true;
        }

        public RibbonPanelSource Source { get; set; }
        public RibbonTab Tab { get; internal set; }
        public bool IsEnabled { get; set; }
        public bool IsPinned { get; set; }
        public bool IsCollapsed { get; set; }
        public RibbonPanelAnimationMode AnimationMode { get; set; }
    }

    public class RibbonPanelCollection : Collection<RibbonPanel>
    {
        private readonly RibbonTab m_tab;

        internal RibbonPanelCollection(RibbonTab tab)
        {
            m_tab = tab;
        }

        protected override void InsertItem(int index, RibbonPanel panel)
        {
            base.InsertItem(index, panel);
            panel.Tab = m_tab;
        }
    }

    public class RibbonTab
    {
        public RibbonTab()
        {
            Panels = new RibbonPanelCollection(this);
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public RibbonPanelCollection Panels { get; private set; }
        /// <summary>
        /// In this stub the setter is internal, so a tab becomes active only through
        /// RibbonControl.ActiveTab, which also raises Activated and Deactivated; in AdWindows
        /// IsActive can be set directly to make a tab the active one.
        /// </summary>
        public bool IsActive { get; internal set; }

        public event EventHandler Activated;
        public event EventHandler Deactivated;

        internal void SetActive(bool active)
        {
            IsActive = active;
            EventHandler handler = active ? Activated : Deactivated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class RibbonControl
    {
        private RibbonTab m_activeTab;

        public RibbonControl()
        {
            Tabs = new Collection<RibbonTab>();
        }

        public Collection<RibbonTab> Tabs { get; private set; }

        public RibbonTab ActiveTab
        {
            get { return m_activeTab; }
            set
            {
                if (m_activeTab == value)
                    return;
                RibbonTab old = m_activeTab;
                m_activeTab = value;
                if (old != null)
                    old.SetActive(false);
                if (value != null)
                    value.SetActive(true);
            }
        }

        public RibbonPanel FindPanel(string id, bool searchActiveTabOnly)
        {
            foreach (RibbonTab tab in Tabs)
            {
                if (searchActiveTabOnly && tab != m_activeTab)
                    continue;
                foreach (RibbonPanel panel in tab.Panels)
                {
                    if (panel.Source != null && panel.Source.Id == id)
                        return panel;
                }
            }
            return null;
        }
    }
}

namespace Autodesk.Internal.Windows
{
    // Stand-in for AdWindows' tooltip: a plain WPF tooltip.
    public class ToolTip : System.Windows.Controls.ToolTip
    {
    }
}
