/*
 * Keeps a set in insertion order. The dictionary maps each item to its node in the linked list, so
 * adds, removals and lookups need no list scan while the list holds the order. Adding an item that
 * is already present returns false and keeps its first position. GetLinkedList returns the live
 * list, so changes made through it are not seen by the dictionary.
 */
using System.Collections;
using System.Collections.Generic;

public class OrderedSet<T>
{
    private readonly IDictionary<T, LinkedListNode<T>> m_Dictionary;
    private readonly LinkedList<T> m_LinkedList;

    public OrderedSet()
    {
        m_Dictionary = new Dictionary<T, LinkedListNode<T>>();
        m_LinkedList = new LinkedList<T>();
    }

    public int Count => m_Dictionary.Count;

    public bool Add(T item)
    {
        if (m_Dictionary.ContainsKey(item)) return false;
        LinkedListNode<T> node = m_LinkedList.AddLast(item);
        m_Dictionary.Add(item, node);
        return true;
    }

    public void Clear()
    {
        m_LinkedList.Clear();
        m_Dictionary.Clear();
    }

    public bool Remove(T item)
    {
        if (!m_Dictionary.TryGetValue(item, out LinkedListNode<T> node)) return false;
        // Both structures are updated together, so Count, which comes from the dictionary, matches
        // the list.
        m_Dictionary.Remove(item);
        m_LinkedList.Remove(node);
        return true;
    }

    public LinkedList<T> GetLinkedList()
    {
        return m_LinkedList;
    }

    public bool Contains(T item)
    {
        return m_Dictionary.ContainsKey(item);
    }
}
