// Stands in for Graph Maker's WMG_List<T> (a store asset's observable list): a plain list of the values it is given.
using System.Collections;
using System.Collections.Generic;

public class WMG_List<T> : IEnumerable<T>
{
    readonly List<T> list = new List<T>();

    public int Count => list.Count;

    public T this[int index] => list[index];

    public void SetList(IEnumerable<T> values)
    {
        list.Clear();
        list.AddRange(values);
    }

    public void Clear() => list.Clear();

    public IEnumerator<T> GetEnumerator() => list.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
}
