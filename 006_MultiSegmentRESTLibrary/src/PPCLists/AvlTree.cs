/*
 * Nodes are only ever added. Add runs the recursive Insert, which places the key, recomputes
 * heights on the way back up and rotates any node whose subtree heights differ by more than one.
 * The enumerator copies the nodes in key order when it is created or Reset. Later Adds are
 * therefore not seen until Reset, while GetIsRoot compares against the tree's current root.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace PPCLists
{
    /// <summary>
    /// A height-balanced (AVL) binary search tree. Its node enumerator walks the nodes in key order and
    /// exposes each node's structure (root flag, children's values, balance), which the lock's AVL user
    /// file is written from.
    /// </summary>
    public class AvlTree<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private class AvlNode
        {
            public TKey Key;
            public TValue Value;
            public AvlNode Left;
            public AvlNode Right;
            /// <summary>
            /// A leaf has height 1 and a null child counts as 0 through Height, so a node's height
            /// is one more than its taller child's.
            /// </summary>
            public int Height = 1;
        }

        private AvlNode m_Root;
        /// <summary>
        /// Incremented only after Insert returns, so a duplicate key, which throws, leaves the
        /// count unchanged.
        /// </summary>
        private int m_Count;

        public int Count { get { return m_Count; } }

        public void Add(TKey key, TValue value)
        {
            // Insert returns the subtree's new top node, which changes when the old root is
            // rotated.
            m_Root = Insert(m_Root, key, value);
            m_Count++;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return new AvlNodeEnumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private static int Height(AvlNode n) { return n == null ? 0 : n.Height; }

        /// <summary>
        /// Correct only when both children's heights are already current, so callers update
        /// children before parents.
        /// </summary>
        private static void Update(AvlNode n) { n.Height = Math.Max(Height(n.Left), Height(n.Right)) + 1; }

        /// <summary>
        /// The left child l becomes the top and its right subtree moves under n. n is updated first
        /// because l's new height depends on n's.
        /// </summary>
        private static AvlNode RotateRight(AvlNode n)
        {
            AvlNode l = n.Left;
            n.Left = l.Right;
            l.Right = n;
            Update(n);
            Update(l);
            return l;
        }

        private static AvlNode RotateLeft(AvlNode n)
        {
            AvlNode r = n.Right;
            n.Right = r.Left;
            r.Left = n;
            Update(n);
            Update(r);
            return r;
        }

        /// <summary>
        /// Balance is right height minus left height. Inserting 1, 2, 3 gives balance 2 at node 1,
        /// and one RotateLeft makes 2 the root. Inserting 3, 1, 2 gives -2 at node 3, and because
        /// 1's right child is the taller one, RotateLeft on 1 and then RotateRight on 3 make 2 the
        /// root.
        /// </summary>
        private static AvlNode Insert(AvlNode n, TKey key, TValue value)
        {
            if (n == null) return new AvlNode { Key = key, Value = value };

            int cmp = KeyComparer.Instance.Compare(key, n.Key);
            // The throw happens before any parent reassigns its child, so the tree is left as it
            // was.
            if (cmp == 0) throw new ArgumentException("An element with the same key already exists in the AVL tree: " + key);
            if (cmp < 0) n.Left = Insert(n.Left, key, value);
            else n.Right = Insert(n.Right, key, value);

            Update(n);
            int balance = Height(n.Right) - Height(n.Left);
            if (balance < -1)
            {
                if (Height(n.Left.Right) > Height(n.Left.Left)) n.Left = RotateLeft(n.Left);
                return RotateRight(n);
            }
            if (balance > 1)
            {
                if (Height(n.Right.Left) > Height(n.Right.Right)) n.Right = RotateRight(n.Right);
                return RotateLeft(n);
            }
            return n;
        }

        /// <summary>Walks the tree's nodes in key order.</summary>
        public class AvlNodeEnumerator : IEnumerator<KeyValuePair<TKey, TValue>>
        {
            private readonly AvlTree<TKey, TValue> m_Tree;
            private readonly List<AvlNode> m_Nodes = new List<AvlNode>();
            /// <summary>
            /// -1 places the enumerator before the first node. MoveNext moves it onto node 0.
            /// </summary>
            private int m_Position = -1;

            internal AvlNodeEnumerator(AvlTree<TKey, TValue> tree)
            {
                m_Tree = tree;
                Reset();
            }

            private AvlNode Node
            {
                get
                {
                    // Also throws before the first MoveNext and after MoveNext has returned false.
                    if (m_Position < 0 || m_Position >= m_Nodes.Count) throw new InvalidOperationException("The enumerator is not on a node");
                    return m_Nodes[m_Position];
                }
            }

            public KeyValuePair<TKey, TValue> Current { get { return new KeyValuePair<TKey, TValue>(Node.Key, Node.Value); } }

            object IEnumerator.Current { get { return Current; } }

            /// <summary>The value stored with the current node.</summary>
            public object GetUserID() { return Node.Value; }

            /// <summary>
            /// Compares by reference with the root the tree has now, not the one captured when the
            /// list was built.
            /// </summary>
            public bool GetIsRoot() { return Node == m_Tree.m_Root; }

            /// <summary>
            /// CurrentLeft and CurrentRight throw when the child is null, so check these flags
            /// first.
            /// </summary>
            public bool CurrentLeftIsNull { get { return Node.Left == null; } }

            public bool CurrentRightIsNull { get { return Node.Right == null; } }

            /// <summary>The value stored with the current node's left child.</summary>
            public TValue CurrentLeft { get { return Node.Left.Value; } }

            /// <summary>The value stored with the current node's right child.</summary>
            public TValue CurrentRight { get { return Node.Right.Value; } }

            /// <summary>Balance as the lock stores it: -1 left subtree higher, 0 balanced, 1 right subtree higher.</summary>
            public int LockSideCurrentBalance { get { return Height(Node.Right) - Height(Node.Left); } }

            public bool MoveNext()
            {
                // The position stops at Count, so MoveNext keeps returning false after the end.
                if (m_Position < m_Nodes.Count) m_Position++;
                return m_Position < m_Nodes.Count;
            }

            /// <summary>
            /// An in-order walk with an explicit stack: push the left spine, pop, record, go right.
            /// For root 2 with children 1 and 3: push 2 and 1, record 1, record 2, push 3, record
            /// 3, giving 1, 2, 3.
            /// </summary>
            public void Reset()
            {
                m_Nodes.Clear();
                Stack<AvlNode> stack = new Stack<AvlNode>();
                AvlNode n = m_Tree.m_Root;
                while (n != null || stack.Count > 0)
                {
                    while (n != null) { stack.Push(n); n = n.Left; }
                    n = stack.Pop();
                    m_Nodes.Add(n);
                    n = n.Right;
                }
                m_Position = -1;
            }

            /// <summary>
            /// The enumerator holds only a list, so there is nothing to release.
            /// </summary>
            public void Dispose() { }
        }
    }
}
