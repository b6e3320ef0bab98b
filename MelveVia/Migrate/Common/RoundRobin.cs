using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Hands out the items of a fixed list in turn, starting again at the first after the last.
    /// Not thread-safe: PowerShellExecutorFactory calls it under its own lock.
    /// </summary>
    public class RoundRobin<T>
    {
        private readonly List<T> _items;
        private int _next;

        public RoundRobin(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public T GetNextItem()
        {
            var item = _items[_next];
            _next = (_next + 1) % _items.Count;
            return item;
        }

        public IEnumerable<T> GetAllItems()
        {
            return _items.AsReadOnly();
        }
    }
}
