// Stand-in for AcMr's node model (Autodesk.AutoCAD.MacroRecorder): the actions of a recorded macro.
// A command of AutoCAD's own is a CommandNode, the words it took are ValueNodes (a point "x,y[,z]"
// a PointNode), a user message a UserMessageNode, a base point a PointNode of its own kind.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public interface INode
    {
        INode Parent { get; }
        IList<INode> Children { get; }
    }

    public interface IMacroNode : INode
    {
        string Name { get; }
        string MacroDescription { get; set; }
        bool RestoreViewAtInput { get; set; }
        bool RestoreViewAfterPlayback { get; set; }
        bool CheckInconsistency { get; set; }
    }

    // A node under which a base point may go.
    public interface IMacroBaseNode : INode
    {
    }

    public interface IGetPointNode : INode
    {
        bool CanBeRelative { get; }
        bool Relative { get; set; }
    }

    public interface IEditable
    {
        bool IsEditable { get; }
    }

    public abstract class Node : INode
    {
        protected Node()
        {
            Children = new NodeCollection(this);
        }

        public INode Parent { get; internal set; }
        public IList<INode> Children { get; private set; }

        protected void NotifyModified()
        {
            RecorderServices.RaiseNodeModified(this, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.Modified, this));
        }

        internal static INode Root(INode node)
        {
            while (node.Parent != null)
                node = node.Parent;
            return node;
        }

        internal static string Escape(string text)
        {
            return Uri.EscapeDataString(text ?? "");
        }

        // One line of a macro file: kind, flags, text.
        internal abstract string Save();

        internal static Node Load(string kind, string flags, string text)
        {
            text = Uri.UnescapeDataString(text);
            switch (kind)
            {
                case "C": return new CommandNode(text);
                case "M": return new UserMessageNode { Message = text };
                case "V": return new ValueNode(text) { Paused = flags[0] == '1' };
                default:
                    PointNode point = PointNode.TryParse(text, kind == "B");
                    point.Paused = flags[0] == '1';
                    point.Relative = flags[1] == '1';
                    return point;
            }
        }
    }

    public class NodeCollection : Collection<INode>
    {
        private readonly Node m_owner;

        internal NodeCollection(Node owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, INode item)
        {
            ((Node)item).Parent = m_owner;
            base.InsertItem(index, item);
            RecorderServices.RaiseNodeModified(m_owner, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.Added, item));
        }

        protected override void RemoveItem(int index)
        {
            Node item = (Node)this[index];
            base.RemoveItem(index);
            item.Parent = null;
            RecorderServices.RaiseNodeModified(m_owner, new NodeModifiedEventArgs(NodeModifiedEventArgs.EventId.Removed, item));
        }
    }

    public class CommandNode : Node, IMacroBaseNode
    {
        public CommandNode(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        internal override string Save()
        {
            return "C\t-\t" + Escape(Name);
        }
    }

    // A word that a command took; played as recorded, or asked for when Paused.
    public class ValueNode : Node
    {
        private bool m_paused;

        public ValueNode(string value)
        {
            Value = value;
        }

        public string Value { get; protected set; }

        public bool Paused
        {
            get { return m_paused; }
            set { m_paused = value; NotifyModified(); }
        }

        public override string ToString()
        {
            return Value;
        }

        internal override string Save()
        {
            return "V\t" + (Paused ? "1" : "0") + "\t" + Escape(Value);
        }
    }

    public class PointNode : ValueNode, IGetPointNode
    {
        private bool m_relative;

        private PointNode(double[] coordinates, bool isBasePoint)
            : base(string.Join(",", coordinates.Select(c => c.ToString(CultureInfo.InvariantCulture))))
        {
            Coordinates = coordinates;
            IsBasePoint = isBasePoint;
        }

        // "x,y[,z]", else null.
        public static PointNode TryParse(string text, bool isBasePoint)
        {
            string[] parts = (text ?? "").Split(',');
            double[] coordinates = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
                return null;
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out coordinates[i]))
                    return null;
            }
            return new PointNode(coordinates, isBasePoint);
        }

        public double[] Coordinates { get; private set; }

        // A base point is not sent to the command: the relative points after it follow it.
        public bool IsBasePoint { get; private set; }

        // A point can follow the one before it in the macro, if there is one.
        public bool CanBeRelative
        {
            get { return !IsBasePoint && PreviousPoint() != null; }
        }

        public bool Relative
        {
            get { return m_relative; }
            set { m_relative = value; NotifyModified(); }
        }

        internal PointNode PreviousPoint()
        {
            PointNode previous = null;
            foreach (INode node in RecorderServices.Flatten(Root(this)))
            {
                if (node == this)
                    return previous;
                previous = (node as PointNode) ?? previous;
            }
            return null;
        }

        internal override string Save()
        {
            return (IsBasePoint ? "B\t" : "P\t") + (Paused ? "1" : "0") + (Relative ? "1" : "0") + "\t" + Escape(Value);
        }
    }

    public class UserMessageNode : Node, IEditable
    {
        private string m_message;

        public string Message
        {
            get { return m_message; }
            set { m_message = value; NotifyModified(); }
        }

        public bool IsEditable
        {
            get { return true; }
        }

        public override string ToString()
        {
            return Message;
        }

        internal override string Save()
        {
            return "M\t-\t" + Escape(Message);
        }
    }
}
