/*
 * Keeps a tree of nodes where each node has one parent link and an ordered list of children.
 * AddChild and RemoveChild update both sides of every link together, and SetParent works only
 * through them, so moving a node to a new parent detaches it from the old one first. Bad input,
 * such as null, a duplicate child or a cycle, is printed to the console and not rethrown, and the
 * tree is left unchanged. Traverse prints a subtree as indented text built from each node's
 * ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.iot.spaces
{
    public class Tree
    {


        #region var
        private Tree m_parent;

        private List<Tree> m_children;

        #endregion

        #region Construct
        public Tree()
        {
            m_parent = null;
            m_children = new List<Tree>();
        }

        #endregion

        #region acc

        public Tree parent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Returns the live internal list, so adding to it directly does not set the child's parent
        /// link; AddChild does both.
        /// </summary>
        public IList<Tree> children
        {
            get { return m_children; }
        }
        #endregion

        #region meth

        /// <summary>
        /// Follows parent links upward until one is null; a node with no parent returns itself.
        /// </summary>
        public Tree GetRoot()
        {
            Tree node = this;

            while (node.parent != null) node = node.parent;
            return node;
        }

        /// <summary>
        /// A non-null parent goes through AddChild, which also detaches this node from any earlier
        /// parent; null only detaches, and does nothing for a root.
        /// </summary>
        public void SetParent(Tree parent)
        {
            try
            {
                if (parent != null)
                {
                    parent.AddChild(this);
                    return;
                }

                if (m_parent != null)
                    m_parent.RemoveChild(this);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Gives null instead of throwing when the index is negative or not below the child count.
        /// </summary>
        public Tree GetChildByIndex(int index)
        {
            Tree tree = null;

            try
            {
                if (index > -1 && index < m_children.Count)
                {
                    tree = m_children[index];
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return tree;
        }


        public void AddChild(Tree child)
        {
            try
            {
                if (child != null)
                {

                    // Walks from this node up to the root; meeting the child on the way means
                    // linking it would make a cycle, so the call is refused and only logged.
                    for (Tree node = this; node != null; node = node.m_parent)
                    {
                        if (node == child) throw new Exception("child is this node or one of its ancestors");
                    }

                    if (!m_children.Contains(child))
                    {

                        // Detaching from the old parent first keeps every node in at most one
                        // child list.
                        if (child.m_parent != null)
                        {
                            child.m_parent.RemoveChild(child);
                        }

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
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public void RemoveChild(Tree child)
        {
            try
            {
                if (child != null)
                {

                    // Removing a node that is not a child here does nothing, and its parent link
                    // is left as it was.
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
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        public void RemoveAllChildren()
        {
            try
            {
                // Parent links are cleared before the list is emptied so no former child still
                // points here.
                for (int i = 0; i < m_children.Count; i++)
                {
                    m_children[i].m_parent = null;
                }

                m_children.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }



        #endregion

        #region virt
        public override string ToString()
        {
            // Gives the full runtime type name, so subclasses show their own type in Traverse
            // output.
            return $"{GetType()}";
        }
        #endregion

        #region static meth

        public static void Traverse(Tree node, int depth = 0)
        {
            try
            {
                string strTree = "";
                traverse(node, depth, ref strTree);
                Console.WriteLine(strTree);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private static void traverse(Tree node, int depth, ref string strTree)
        {
            try
            {

                // One dash per depth level, then "> " for a node with children or "- " for a leaf;
                // a root with one leaf child prints "> jalrovex.iot.spaces.Tree" then "--
                // jalrovex.iot.spaces.Tree".
                for (int i = 0; i < depth; i++) strTree += "-";

                if (node.m_children.Count > 0)
                    strTree += "> ";
                else
                    strTree += "- ";

                strTree += node.ToString() + "\n";

                // depth is a value parameter, so this raises the indent for this node's children
                // only and siblings keep theirs.
                depth += 1;

                for (int i = 0; i < node.m_children.Count; i++)
                {

                    traverse(node.m_children[i], depth, ref strTree);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        #endregion
    }
}
