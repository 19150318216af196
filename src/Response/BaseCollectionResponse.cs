/*
 * Base for responses whose body is a list: the response object is itself an IList<TItem>, and each
 * member forwards to a private List<TItem> that the constructor creates empty. Because it
 * implements IList, Json.NET treats it as a JSON array and fills it item by item, and callers read
 * it with LINQ such as FirstOrDefault.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace VelraTro.Security.Hardware.Cldm.Response
{
    public abstract class BaseCollectionResponse<TItem> : BaseResponse, IList<TItem>
    {
        private readonly List<TItem> _innerList;

        public BaseCollectionResponse()
        {
            _innerList = new List<TItem>();
        }

        public TItem this[int index] { get => _innerList[index]; set => _innerList[index] = value; }

        public int Count => _innerList.Count;

        public bool IsReadOnly => false;

        public void Add(TItem item) => _innerList.Add(item);

        public void Clear() => _innerList.Clear();

        public bool Contains(TItem item) => _innerList.Contains(item);

        public void CopyTo(TItem[] array, int arrayIndex) => _innerList.CopyTo(array, arrayIndex);

        public IEnumerator<TItem> GetEnumerator() => _innerList.GetEnumerator();

        public int IndexOf(TItem item) => _innerList.IndexOf(item);

        public void Insert(int index, TItem item) => _innerList.Insert(index, item);

        public bool Remove(TItem item) => _innerList.Remove(item);

        public void RemoveAt(int index) => _innerList.RemoveAt(index);

        IEnumerator IEnumerable.GetEnumerator() => _innerList.GetEnumerator();
    }
}
