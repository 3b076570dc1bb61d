/*
 * Defines a node shown in the macro recorder's tree. It links to a parent and observable children
 * and wraps an underlying recorder INode. It exposes label, tooltip and icon data along with
 * expand, select and pause state, and raises property-change notifications so bound views can
 * refresh.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    public interface IUiNode : INotifyPropertyChanged
    {
        IUiNode Parent { get; set; }
        ObservableCollection<IUiNode> Children { get; }
        string Label { get; set; }
        string Description { get; }

        string ExtendedToolTip { get; set; }
        string ItalicExtendedToolTip { get; set; }

        object Icon { get; }
        object OverlayIcon { get; }
        bool Paused { get; }
        bool Expanded { get; set; }
        bool Selected { get; set; }

        INode INode { get; }

        /// <summary>
        /// The menu is passed by ref, so an implementation can either add items to the given menu
        /// or hand back a different instance.
        /// </summary>
        void PopulateContextMenu(ref ContextMenu contextMenu);

        bool CanInsertUserMessage { get; }
        bool CanRequestUserInput { get; }
        bool CanInsertBasePoint { get; }
    }
}
