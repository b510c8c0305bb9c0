/*
 * Keeps a tree of scene nodes in which a node's Parent and its entry in that parent's Children
 * list are changed together. AddChild is where links are made: SetParent delegates to it or to
 * RemoveChild, while RemoveChild and RemoveAllChildren undo links. Each mutating method catches
 * its own exceptions, so a null child, a duplicate or a would-be cycle leaves the tree as it was
 * and nothing reaches the caller. Traverse prints the tree as indented text.
 */
using System; using jalrovex.Cloud.API.Client;
using System.Collections.Generic;
using System.Linq;

namespace jalrovex.SDK.EVE.SmartHome
{
    public class EVESceneTree
    {
        public IList<EVESceneTree> Children { get; internal set; } = new List<EVESceneTree>();
        
        public EVESceneTree Parent { get; internal set; }


        /// <summary>
        /// Follows Parent links upward until one is null, so a node without a parent is its own
        /// root; the walk relies on AddChild refusing links that would form a cycle.
        /// </summary>
        public EVESceneTree GetRoot()
        {
            EVESceneTree root = this;

            while (root.Parent != null)
            {
                root = root.Parent;
            }

            return root;
        }

        /// <summary>
        /// A non-null parent adopts this node through AddChild, which also detaches it from any
        /// earlier parent; null only detaches it. Passing the parent it already has changes
        /// nothing, because AddChild rejects duplicates.
        /// </summary>
        public void SetParent(EVESceneTree parent)
        {
            try
            {
                if (parent != null)
                {
                    parent.AddChild(this);
                }
                else
                {
                    if (Parent != null)
                    {
                        Parent.RemoveChild(this);
                    }
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Returns null instead of throwing for an index outside 0 to Count - 1, e.g. -1 or Count.
        /// </summary>
        public EVESceneTree GetChildByIndex(int index)
        {
            EVESceneTree child = null;

            try
            {
                if (index > -1 && index < Children.Count)
                {
                    child = Children[index];
                }
            }
            catch (Exception)
            {

            }


            return child;

        }

        public void AddChild(EVESceneTree child)
        {
            // The exceptions thrown below are caught at the end of this method, so each rejected
            // case returns silently and callers cannot tell it from success.
            try
            {
                if (child != null)
                {
                    // Walks from this node up to the root; meeting the child on that path means
                    // the link would form a cycle. Example: with A over B over C, C.AddChild(A)
                    // meets A and nothing changes.
                    for (EVESceneTree node = this; node != null; node = node.Parent)
                    {
                        if (node == child)
                        {
                            throw new Exception("child is this node or one of its ancestors");
                        }
                    }

                    if (!Children.Contains(child))
                    {
                        // Detaching from the old parent first keeps the node in only one Children
                        // list.
                        if (child.Parent != null)
                        {
                            child.Parent.RemoveChild(child);
                        }

                        child.Parent = this;

                        Children.Add(child);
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
            catch
            {

            }
        }

        /// <summary>
        /// Unlinks the child only if it is in this list, so a node belonging to another parent
        /// keeps its Parent; null is ignored.
        /// </summary>
        public void RemoveChild(EVESceneTree child)
        {
            try
            {
                if (child != null)
                {
                    if (Children.Contains(child))
                    {
                        Children.Remove(child);
                        child.Parent = null;
                    }
                }
                else
                {
                    throw new Exception("child == null");
                }
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Clears each child's Parent before emptying the list, so no removed node still points
        /// back here.
        /// </summary>
        public void RemoveAllChildren()
        {
            try
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    Children[i].Parent = null;
                }

                Children.Clear();
            }
            catch (Exception)
            {

            }

        }

        public override string ToString()
        {
            return string.Format("{0}", this.GetType());
        }

        public static void Traverse(EVESceneTree node, int depth = 0)
        {
            try
            {
                string strTree = "";

                traverse(node, depth, ref strTree);

                Console.WriteLine(strTree);
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Each line gets one dash per depth level, then "&gt; " for a node with children or "- "
        /// for a leaf, then the node's type name. Example: a root with one leaf child gives "&gt;
        /// T" then "-- T". The ref string collects the lines from every recursive call.
        /// </summary>
        private static void traverse(EVESceneTree node, int depth, ref string strTree)
        {
            try
            {

                for (int i = 0; i < depth; i++)
                {
                    strTree += "-";
                }
                if (node.Children.Count > 0)
                {
                    strTree += "> ";
                }
                else
                {
                    strTree += "- ";
                }

                strTree += node.ToString() + "\n";

                depth = depth + 1;

                for (int i = 0; i < node.Children.Count; i++)
                {
                    traverse(node.Children[i], depth, ref strTree);
                }

            }
            catch (Exception)
            {


            }

        }


    }
}
