/*
 * Keeps at most maxPoolSize key/value pairs in recency order. A dictionary maps each key to its
 * node in a linked list whose front holds the most recently added, read or set pair. Adding beyond
 * the limit evicts pairs from the back, and the PopularityLost event reports each evicted pair
 * after the lock is released. Lookups and changes lock on the linked list, and the pairs can be
 * written to a file and restored from it in the same order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace PelviLor
{
  [Serializable()]
  public class PopularityList<TKey, TValue>
  {
    protected Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> dic;
    protected LinkedList<KeyValuePair<TKey, TValue>> linkedList;
    protected int maxPoolSize;

    public int Count
    {
      get { return dic.Count; }
    }

    public PopularityList() { }

    public PopularityList(int maxPoolSize)
    {
      // A limit of zero or less is refused, since Add would otherwise evict every pair it adds.
      if (maxPoolSize <= 0)
        throw new ArgumentException("PopularityList objects must have a count limit greater than zero");

      dic = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
      linkedList = new LinkedList<KeyValuePair<TKey, TValue>>();
      this.maxPoolSize = maxPoolSize;
    }

    public bool ContainsKey(TKey key)
    {
      lock (linkedList)
      {
        return dic.ContainsKey(key);
      }
    }

    public void Remove(TKey key)
    {
      LinkedListNode<KeyValuePair<TKey, TValue>> node;

      lock (linkedList)
      {
        node = dic[key];
        linkedList.Remove(node);
        dic.Remove(key);
      }
    }

    public TValue this[TKey key]
    {
      get
      {
        LinkedListNode<KeyValuePair<TKey, TValue>> node;

        lock (linkedList)
        {
          // Reading counts as use: the node moves to the front, so it is the last to be evicted.
          node = dic[key];

          linkedList.Remove(node);
          linkedList.AddFirst(node);

          return node.Value.Value;
        }
      }
      set
      {
        LinkedListNode<KeyValuePair<TKey, TValue>> node;

        lock (linkedList)
        {
          node = dic[key];
          // Setting replaces the pair in the same node and moves it to the front; like the getter,
          // it throws for an absent key rather than adding one.
          node.Value = new KeyValuePair<TKey, TValue>(key, value);
          linkedList.Remove(node);
          linkedList.AddFirst(node);
        }
      }
    }

    public void Add(TKey key, TValue value)
    {
      KeyValuePair<TKey, TValue> newPair = new KeyValuePair<TKey, TValue>(key, value);
      LinkedListNode<KeyValuePair<TKey, TValue>> node = new LinkedListNode<KeyValuePair<TKey, TValue>>(newPair);
      LinkedListNode<KeyValuePair<TKey, TValue>> last;
      List<KeyValuePair<TKey, TValue>> unpopularPairList = new List<KeyValuePair<TKey, TValue>>();

      lock (linkedList)
      {
        // An existing key is replaced, not duplicated; Remove re-enters the lock this thread
        // already holds.
        if (dic.ContainsKey(key))
          Remove(key);

        linkedList.AddFirst(node);
        dic.Add(key, node);

        // Example with maxPoolSize 2: adding A, B, C leaves C, B, A, then A is removed from the
        // back and reported through PopularityLost.
        while (Count > maxPoolSize)
        {
          last = linkedList.Last;
          linkedList.Remove(last);
          dic.Remove(last.Value.Key);
          unpopularPairList.Add(last.Value);
        }
      }

      // Handlers run outside the lock, so other threads are not held up while they run.
      foreach (KeyValuePair<TKey, TValue> pair in unpopularPairList)
        OnPopularityLost(pair.Key, pair.Value);
    }

    public delegate void PopularityLostEventHandler(object sender, TKey key, TValue value);

    public event PopularityLostEventHandler PopularityLost;

    protected void OnPopularityLost(TKey key, TValue value)
    {
      if (PopularityLost != null)
        PopularityLost(this, key, value);
    }

    public IEnumerable<TValue> GetValueEnumerator()
    {
      // The lock is held for the whole enumeration, until the caller finishes or disposes the
      // enumerator, so changes from other threads wait meanwhile.
      lock (this.linkedList)
      {
        foreach (KeyValuePair<TKey, TValue> pair in this.linkedList)
          yield return pair.Value;
      }
    }

    public void Clear()
    {
      lock (this.linkedList)
      {
        this.linkedList.Clear();
        this.dic.Clear();
      }
    }

    public virtual void SaveToDisk(string file)
    {
      FileStream s = new FileStream(file, FileMode.Create);

      List<KeyValuePair<TKey, TValue>> listToSave = new List<KeyValuePair<TKey, TValue>>();

      // Pairs are saved front first, from most to least recently used.
      foreach (KeyValuePair<TKey, TValue> pair in linkedList)
        listToSave.Add(pair);

      BinaryFormatter formater = new BinaryFormatter();
      formater.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
      formater.TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.XsdString;

      try
      {
        formater.Serialize(s, listToSave);
      }
      catch (System.Runtime.Serialization.SerializationException e)
      {
        Console.WriteLine("Failed to serialize. Reason: " + e.Message);
        throw;
      }
      finally
      {
        s.Close();
      }
    }

    public virtual void LoadFromDisk(string file)
    {
      List<KeyValuePair<TKey, TValue>> pairList;

      using (Stream s = File.Open(file, FileMode.Open))
      {
        BinaryFormatter bf = new BinaryFormatter();
        // Only the types of a saved pair list are built; a file holding any other type is refused.
        bf.Binder = new ExpectedTypesBinder(typeof(List<KeyValuePair<TKey, TValue>>));

        pairList = (List<KeyValuePair<TKey, TValue>>)bf.Deserialize(s);
      }

      // Adding in reverse puts pairList[0] at the front again, restoring the saved order; if the
      // file holds more pairs than the limit, the least recently used ones are evicted and
      // reported.
      for (int i = pairList.Count - 1; i >= 0; --i)
      {
        Add(pairList[i].Key, pairList[i].Value);
      }
    }
  }
}
