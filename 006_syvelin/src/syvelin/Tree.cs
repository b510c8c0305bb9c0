/*
 * Maintains a general tree in which each node keeps a parent link and an ordered child list.
 * AddChild, RemoveChild, RemoveAllChildren and SetParent keep both sides in step. SetParent
 * forwards to AddChild, or to the old parent's RemoveChild, and AddChild detaches a child from any
 * previous parent, so through these methods a node sits under one parent at a time. Null children,
 * duplicates and cycles are printed to the console rather than thrown, and the tree is left
 * unchanged. Traverse renders a subtree as indented text.
 */
using System;
using System.Collections.Generic;

namespace syvelin
{
    public class Tree
    {
        //—Members-——//
        private Tree m_parent;
        private List<Tree> m_children;
        //—-Lifetime-——//
        public Tree()
        {
            m_parent = null;
            m_children = new List<Tree>();
        }
        //—-Access-——//
        public Tree parent
        {
            get { return m_parent; }
        }
        /// <summary>
        /// Returns the live list, not a copy. Adding or removing through it bypasses the m_parent
        /// updates, so structural changes should go through AddChild and RemoveChild.
        /// </summary>
        public IList<Tree> children
        {
            get { return m_children; }
        }
        //—-Methods-——//
        public Tree GetRoot()
        {
            // Walks parent links upward; the cycle check in AddChild keeps this walk finite.
            Tree O = this;
            while (O.parent != null) O = O.parent;
            return O;
        }
        public void SetParent(Tree parent)
        {
            try
            {
                // A non-null parent hands all the work to AddChild, which also detaches this node
                // from its old parent. Setting the same parent again is reported as 'child already
                // a child' and changes nothing.
                if (parent != null) parent.AddChild(this);
                else
                {
                    if (m_parent != null) m_parent.RemoveChild(this);
                }
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        public Tree GetChildByIndex(int index)
        {
            Tree child = null;
            try
            {
                // Out-of-range indexes, negative ones included, give null instead of an exception.
                if (index > -1 && index < m_children.Count) child = m_children[index];
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
            return child;
        }
        public void AddChild(Tree child)
        {
            try
            {
                if (child != null)
                {
                    // Walks from this node up to the root. If the child turns up on the way,
                    // adding it would create a cycle (for example, putting a node's grandparent
                    // under it), so the add is refused.
                    for (Tree O = this; O != null; O = O.m_parent)
                        if (O == child) throw new Exception("child is this node or one of its ancestors");
                    if (!m_children.Contains(child))
                    {
                        // Detaching from the previous parent first keeps the child in exactly one
                        // child list.
                        if (child.m_parent != null) child.m_parent.RemoveChild(child);
                        child.m_parent = this;
                        m_children.Add(child);
                    }
                    else
                    {
                        throw new Exception("child already a child");
                    }
                }
                else
                {
                    throw new Exception("child == null");
                }
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        public void RemoveChild(Tree child)
        {
            try
            {
                if (child != null)
                {
                    // A node that is not a child is ignored, and its parent link is left
                    // untouched.
                    if (m_children.Contains(child))
                    {
                        m_children.Remove(child);
                        child.m_parent = null;
                    }
                }
                else
                {
                    throw new Exception("child == null");
                }
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        public void RemoveAllChildren()
        {
            try
            {
                // Child parent links are cleared before the list is emptied, so no former child
                // still points back at this node.
                for (int i = 0; i < m_children.Count; i++) m_children[i].m_parent = null;
                m_children.Clear();
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        public override string ToString()
        {
            // Uses the runtime type name, so subclasses show their own type in Traverse output
            // without overriding this.
            return string.Format("{0}", GetType());
        }
        public static void Traverse(Tree node, int depth = 0)
        {
            try
            {
                string strTree = "";
                traverse(node, depth, ref strTree);
                Console.WriteLine(strTree);
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
        private static void traverse(Tree node, int depth, ref string strTree)
        {
            try
            {
                // Each depth level adds one dash, then '> ' marks a node with children and '- '
                // marks a leaf. For a root with one leaf child the text is '> syvelin.Tree'
                // followed by '-- syvelin.Tree'.
                for (int i = 0; i < depth; i++)
                {
                    strTree += "-";
                }

                if (node.m_children.Count > 0)
                {
                    strTree += "> ";
                }
                else
                {
                    strTree += "- ";
                }
                strTree += node.ToString() + "\n";
                depth++;
                for (int i = 0; i < node.m_children.Count; i++) traverse(node.m_children[i], depth, ref strTree);
            }
            catch (Exception E) { Console.WriteLine(E); } finally { }
        }
    }
}
