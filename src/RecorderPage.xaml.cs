/*
 * Animates the page background to match the current recording mode and routes each toolbar button
 * click to a command object stored in the page resources. The page subscribes to the shared
 * state-change event when loaded and unsubscribes when unloaded. On every state change it reads
 * the active document's mode, points the two colour animations at the matching brush's gradient
 * stops, and restarts the storyboard.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.MacroRecorder;
using System.Windows.Media.Animation;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public partial class RecorderPage : DockPanel
    {
        /// <summary>
        /// Shared singleton instance; the handler is attached in OnLoaded and detached in OnUnload
        /// so the singleton does not keep reacting through an unloaded page.
        /// </summary>
        private UiServices m_uiServices = UiServices.Instance();
        
        public RecorderPage()
        {
            InitializeComponent();
        }

        private void OnUnload(object sender, RoutedEventArgs e)
        {
            m_uiServices.StateChanged -= m_uiServices_StateChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            m_uiServices.StateChanged += m_uiServices_StateChanged;
        }

        private void m_uiServices_StateChanged(object sender, UiStateChangeEventArgs ea)
        {
            if (!DebugUtil.Verify(null != ea, "Argument ea can not be null!"))
                return;

            // Without document data the page falls back to the idle colours.
            RecordingMode mode = RecordingMode.Idle;

            UIDocData docData = m_uiServices.GetDocData();
            if (docData != null) {
                mode = docData.Mode;
            }
            
            Storyboard story = (Storyboard)(Resources["gradientStoryboard"]);
            if (null == story)
                return;

            // Stopping first lets the new target colours take effect from the current colours when
            // Begin runs again.
            story.Stop(this);

            // Each case copies stop 0 and stop 1 of that mode's brush into animation children 0
            // and 1, so the storyboard needs at least two ColorAnimation children. Any other mode
            // keeps the targets from the previous change.
            switch (mode)
            {
                case (RecordingMode.Idle):
                    ((ColorAnimation)story.Children[0]).To
                        = 
                        ((LinearGradientBrush)(Resources["idleBrush"])).GradientStops[0].Color;
                    ((ColorAnimation)story.Children[1]).To
                        = ((LinearGradientBrush)(Resources["idleBrush"])).GradientStops[1].Color;
                    break;
                case(RecordingMode.Playback):
                    ((ColorAnimation)story.Children[0]).To
                        = ((LinearGradientBrush)(Resources["playBackBrush"])).GradientStops[0].Color;
                    ((ColorAnimation)story.Children[1]).To
                        = ((LinearGradientBrush)(Resources["playBackBrush"])).GradientStops[1].Color;
                    break;
                case(RecordingMode.Recording):
                    ((ColorAnimation)story.Children[0]).To
                        = ((LinearGradientBrush)(Resources["recordBrush"])).GradientStops[0].Color;
                    ((ColorAnimation)story.Children[1]).To
                        = ((LinearGradientBrush)(Resources["recordBrush"])).GradientStops[1].Color;
                    break;
            }

            // Beginning as controllable is what allows the later Stop(this) call to halt this run.
            story.Begin(this, true);
        }
        /// <summary>
        /// All button handlers follow this pattern: fetch the item stored under the matching
        /// resource key and execute it, passing the item itself as the parameter.
        /// </summary>
        private void CreateButtonClicked(object sender, RoutedEventArgs e)
        {
            RecorderButtonItem item = Resources["RecorderButtonItem"] as RecorderButtonItem;
            item.Execute(item);
        }

        private void PlaybackButtonClicked(object sender, RoutedEventArgs e)
        {
            PlaybackButtonItem item = Resources["PlaybackButtonItem"] as PlaybackButtonItem;
            item.Execute(item);
        }

        private void UserInputButtonClicked(object sender, RoutedEventArgs e)
        {
            UserInputButtonItem item = Resources["UserInputButtonItem"] as UserInputButtonItem;
            item.Execute(item);
        }

        private void UserMessageButtonClicked(object sender, RoutedEventArgs e)
        {
            UserMessageButtonItem item = Resources["UserMessageButtonItem"] as UserMessageButtonItem;
            item.Execute(item);
        }

        private void PreferenceButtonClicked(object sender, RoutedEventArgs e)
        {
            PreferenceButtonItem item = Resources["PreferenceButtonItem"] as PreferenceButtonItem;
            item.Execute(item);
        }
        
        private void BasePointButtonClicked(object sender, RoutedEventArgs e)
        {
            BasePointButtonItem item = Resources["BasePointButtonItem"] as BasePointButtonItem;
            item.Execute(item);
        }
        
        private void ManageMacrosButtonClicked(object sender, RoutedEventArgs e) {
            ManageMacrosButtonItem item = Resources["ManageMacrosButtonItem"] as ManageMacrosButtonItem;
            item.Execute(item);
        }
        
        /// <summary>
        /// A real ToolTip object is left to open normally. Other tooltip content is suppressed once
        /// it has a logical parent, and marking the event handled cancels the opening.
        /// </summary>
        private void ButtonToolTipOpening(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe == null)
                return;

            ToolTip tip = ToolTipService.GetToolTip(fe) as ToolTip;
            if (tip != null)
                return;

            DependencyObject o = ToolTipService.GetToolTip(fe) as DependencyObject;
            if (o == null)
                return;

            DependencyObject parent = LogicalTreeHelper.GetParent(o);
            if (parent != null) {
                //We do not want to show the tooltip since there has been one visible.
                e.Handled = true;
            }
        }
     }
}
