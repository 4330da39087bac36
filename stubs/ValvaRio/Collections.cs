// Stand-in for the maker's ValvaRio library, written for this program: simple ordered collections.
using System.Collections;
using System.Collections.Generic;

namespace ValvaRio.Collections {
  /// <summary>An ordered list that keeps duplicates.</summary>
  public class Collection<T> : IEnumerable<T> {
    public int Count { get { return items.Count; } }
    public T this[int index] { get { return items[index]; } }
    public void Add(T item) { items.Add(item); }
    public void AddRange(T[] range) { items.AddRange(range); }
    public bool Remove(T item) { return items.Remove(item); }
    public void Clear() { items.Clear(); }
    public bool Contains(T item) { return items.Contains(item); }
    public T[] ToArray() { return items.ToArray(); }
    public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    protected void Insert(int index, T item) { items.Insert(index, item); }
    protected void RemoveAt(int index) { items.RemoveAt(index); }
    private readonly List<T> items = new List<T>();
  }

  public struct KeyValuePair {
    public string Key { get; set; }
    public string Value { get; set; }
    public KeyValuePair(string key, string value) { Key = key; Value = value; }
    public static KeyValuePair Empty { get { return new KeyValuePair("", ""); } }
  }

  public sealed class KeyValueCollection : Collection<KeyValuePair> { }
}
