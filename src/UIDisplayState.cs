/*
 * Holds what the action tree shows of a macro and keeps that view in step with the recorder
 * engine. A UIDisplayState over a tree subscribes to RecorderServices.NodeModified and sets Dirty
 * when a changed node's root is its macro. Update refreshes the tree and clears the flag. Dispose
 * unsubscribes, so a state must be disposed once it is dropped, or the engine's event keeps it
 * alive. Clone carries the scroll position and the selection onto a new tree, and UiNodeMap picks
 * the UI node type for an engine node.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    // What the action tree shows of one macro: its node tree, the selected node and the scroll position.
    public class UIDisplayState : IDisposable
    {
        /// <summary>
        /// Wraps no tree, so it never subscribes, Update only clears Dirty, and Dispose does
        /// nothing; it is the starting value of a document's states and of the idle collection's
        /// Current.
        /// </summary>
        public static readonly UIDisplayState NullState = new UIDisplayState(null);

        private UiMacroNode m_uiMacroNode;
        private IUiNode m_selectedNode = null;
        private double m_scrollPosition = 0;
        private bool m_dirty = false;

        public UIDisplayState(UiMacroNode uiMacroNode)
        {
            m_uiMacroNode = uiMacroNode;
            if (m_uiMacroNode != null)
                RecorderServices.Instance().NodeModified += recServices_NodeModified;
        }

        public UiMacroNode UiMacroNode
        {
            get { return m_uiMacroNode; }
        }

        public IUiNode SelectedNode
        {
            get { return m_selectedNode; }
            set { m_selectedNode = value; }
        }

        public double ScrollPosition
        {
            get { return m_scrollPosition; }
            set { m_scrollPosition = value; }
        }

        // The engine has changed a node of this macro since the last Update.
        public bool Dirty
        {
            get { return m_dirty; }
        }

        public void Update()
        {
            if (m_uiMacroNode != null)
                m_uiMacroNode.Update();
            m_dirty = false;
        }

        // A state over another tree of the same macro that keeps this one's view.
        public UIDisplayState Clone(UiMacroNode uiMacroNode)
        {
            UIDisplayState state = new UIDisplayState(uiMacroNode);
            state.m_scrollPosition = m_scrollPosition;
            if (m_selectedNode != null && uiMacroNode != null)
                state.m_selectedNode = uiMacroNode.Find(m_selectedNode.INode);
            return state;
        }

        public void Dispose()
        {
            if (m_uiMacroNode != null)
                RecorderServices.Instance().NodeModified -= recServices_NodeModified;
        }

        private void recServices_NodeModified(object senderNode, NodeModifiedEventArgs ea)
        {
            INode root = senderNode as INode;
            // Climbs to the top node, so a change to a node at any depth, such as a point under a
            // nested macro, marks the macro that owns it.
            while (root != null && root.Parent != null)
                root = root.Parent;
            if (root != null && root == m_uiMacroNode.INode)
                m_dirty = true;
        }
    }

    // The idle display states by macro name, and the one shown when idle.
    internal class UiDisplayStateCollection : Dictionary<string, UIDisplayState>
    {
        private UIDisplayState m_current = UIDisplayState.NullState;

        /// <summary>
        /// Names match without regard to case, so "Macro1" and "MACRO1" are one key.
        /// </summary>
        public UiDisplayStateCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public UIDisplayState Current
        {
            get { return m_current; }
            set { m_current = value; }
        }
    }

    internal class UiNodeMap
    {
        public IUiNode CreateUiNode(INode node)
        {
            IMacroNode macroNode = node as IMacroNode;
            if (macroNode != null)
                return new UiMacroNode(macroNode);
            return new UiNode(node);
        }
    }
}
