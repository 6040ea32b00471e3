using System.Collections.Generic;

namespace Discord
{
    /// <summary>
    /// An item that lives in a pool and is updated while in use.
    /// </summary>
    public interface IPoolable
    {
        int Index { get; set; }
        bool Used { get; set; }
        bool Update(float elapsed);
    }

    /// <summary>
    /// A pre-filled pool: GetNextAvailable moves a free item into Actives, MakeUnusedAt moves it
    /// back. When every item is in use the oldest active one is recycled, so the result is never
    /// null once the pool holds an item.
    /// </summary>
    public class PoolList<T>
    {
        public LinkedList<T> Actives = new LinkedList<T>();
        readonly LinkedList<T> _free = new LinkedList<T>();

        public void AddToPool(T item)
        {
            _free.AddLast(item);
        }

        public T GetNextAvailable()
        {
            LinkedListNode<T> node;
            if (_free.Count > 0)
            {
                node = _free.First;
                _free.RemoveFirst();
            }
            else if (Actives.Count > 0)
            {
                node = Actives.First;
                Actives.RemoveFirst();
            }
            else
                return default(T);
            Actives.AddLast(node);
            return node.Value;
        }

        public void MakeUnusedAt(LinkedListNode<T> node)
        {
            Actives.Remove(node);
            _free.AddLast(node);
        }
    }
}
