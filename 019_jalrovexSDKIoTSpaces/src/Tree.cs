/*
 * Keeps a mutable hierarchy in which each node holds a link to its parent and a list of its
 * children, and the two are changed together. AddChild is where nodes get attached: it rejects
 * null, the node itself and its ancestors so that no cycle can form, detaches the child from any
 * previous parent, and then links it. SetParent forwards to AddChild or RemoveChild. Errors are
 * printed to the console and swallowed instead of reaching the caller. Traverse renders a subtree
 * as indented text.
 */
using System;
using System.Collections.Generic;

namespace jalrovex.SDK.IoT.Spaces
{
    public class Tree
    {
        /// <summary>
        /// Null for a root; only AddChild, RemoveChild and RemoveAllChildren assign it, which keeps
        /// it consistent with the parent's children list.
        /// </summary>
        private Tree parent_Tree;
        private List<Tree> children_Trees;

        public Tree()
        {
            parent_Tree = null;
            children_Trees = new List<Tree>();
        }

        public Tree parent
        {
            get { return parent_Tree; }
        }

        public IList<Tree> children
        {
            get { return children_Trees; }
        }

        /// <summary>
        /// Follows parent links upward; the cycle check in AddChild guarantees that this loop ends.
        /// </summary>
        public Tree GetRoot()
        {
            Tree node = this;
            while (node.parent != null)
            {
                node = node.parent;
            }
            return node;
        }

        /// <summary>
        /// A non-null argument moves this node under that parent. A null argument detaches it from
        /// its current parent, and does nothing for a root.
        /// </summary>
        public void SetParent(Tree parent)
        {
            try
            {
                if (parent != null)
                {
                    parent.AddChild(this);
                }
                else if (parent_Tree != null)
                {
                    parent_Tree.RemoveChild(this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public Tree GetChildByIndex(int index)
        {
            Tree child = null;

            try
            {
                // Negative or too-large indexes return null instead of throwing.
                if (index > -1 && index < children_Trees.Count)
                {
                    child = children_Trees[index];
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }        

            return child;
        }

        public void AddChild(Tree child)
        {
            try
            {
                if (child != null)
                {
                    // Walks from this node to the root. If the child appears on that path, linking
                    // it would create a cycle, as when a node's grandparent is added as its child.
                    for (Tree node = this; node != null; node = node.parent_Tree)
                    {
                        if (node == child)
                        {
                            throw new Exception("child is this node or one of its ancestors");
                        }
                    }

                    if (!children_Trees.Contains(child))
                    {
                        // set a new parent
                        if (child.parent_Tree != null)
                        {
                            // Detaching first means a node never appears in two children lists at
                            // once.
                            child.parent_Tree.RemoveChild(child);
                        }

                        child.parent_Tree = this;
                        children_Trees.Add(child);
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
                // Null, cycle and duplicate failures end here: the tree is left unchanged and the
                // caller gets no signal.
                Console.WriteLine(e);
            }
        }

        public void RemoveChild(Tree child)
        {
            try
            {
                if (child != null)
                {
                    // A node that is not a direct child is ignored, and its parent link is left as
                    // it was.
                    if (children_Trees.Contains(child))
                    {
                        children_Trees.Remove(child);
                        child.parent_Tree = null;
                    }
                }
                else
                {
                    throw new Exception("child == null");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public void RemoveAllChildren()
        {
            try
            {
                // Parent links are cleared before the list is emptied, so each former child
                // becomes a root.
                for (int i = 0; i < children_Trees.Count; i++)
                {
                    children_Trees[i].parent_Tree = null;
                }

                children_Trees.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public override string ToString()
        {
            // Prints the runtime type name, so subclasses show their own type.
            return string.Format("{0}", GetType());
        }

        public static void Traverse(Tree node, int depth = 0)
        {
            try
            {
                string strTree = "";                
                // The text is built through the ref string and printed once; depth sets the
                // starting indentation.
                traverse(node, depth, ref strTree);
                Console.WriteLine(strTree);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static void traverse(Tree node, int depth, ref string strTree)
        {
            try
            {
                for (int i = 0; i < depth; i++)
                {
                    strTree += "-";
                }
                // Nodes with children get '> ' and leaves get '- '. A root with one leaf child
                // prints '> jalrovex.SDK.IoT.Spaces.Tree' followed by '--
                // jalrovex.SDK.IoT.Spaces.Tree'.
                if (node.children_Trees.Count > 0)
                {
                    strTree += "> ";
                }
                else
                {
                    strTree += "- ";
                }
                strTree += node.ToString() + "\n";
                // Incremented after the node's own line, so its children are indented one dash
                // deeper.
                depth += 1;
                for (int i = 0; i < node.children_Trees.Count; i++)
                {
                    traverse(node.children_Trees[i], depth, ref strTree);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }


    }
}
