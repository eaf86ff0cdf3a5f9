/*
 * Keeps values both in a hash table and in a linked list in insertion order, so Values can be
 * walked in order while lookups go through the table. Each table entry holds the value and its
 * list node, so removal finds the node without searching the list.
 */
using System.Collections.Generic;

namespace Collections.Hybrid.Generic
{
    public class LinkedListDictionary<TK, TV>
    {
        public int Count
        {
            get { return list.Count; }
        }

        public bool ContainsKey(TK k)
        {
            return dictionary.ContainsKey(k);
        }

        public bool Remove(TK k)
        {
            if (!ContainsKey(k)) return false;
            LLEntry e = dictionary[k];
            list.Remove(e.vNode);
            return dictionary.Remove(k);
        }

        /// <summary>
        /// Adding an existing key removes it first, so it moves to the end of Values: adding a,
        /// then b, then a again gives the order b, a.
        /// </summary>
        public void Add(TK k, TV v)
        {
            Remove(k);
            dictionary[k] = new LLEntry(v, list.AddLast(v));
        }

        public TV GetValue(TK k)
        {
            return ContainsKey(k) ? dictionary[k].v : default(TV);
        }

        public TV this[TK k]
        {
            get { return GetValue(k); }
            set { Add(k, value); }
        }

        public LinkedList<TV> Values
        {
            get { return list; }
        }

        public void Clear()
        {
            dictionary.Clear();
            list.Clear();
        }

        private readonly Dictionary<TK, LLEntry> dictionary = new Dictionary<TK, LLEntry>();
        private readonly LinkedList<TV> list = new LinkedList<TV>();

        private struct LLEntry
        {
            public readonly TV v;
            public readonly LinkedListNode<TV> vNode;

            public LLEntry(TV v, LinkedListNode<TV> vNode)
            {
                this.v = v;
                this.vNode = vNode;
            }
        }
    }
}
