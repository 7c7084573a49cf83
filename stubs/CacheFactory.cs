// Replacement for Zenrolor.Basic.CacheFactory, the runtime's in-memory cache by key.
using System.Collections.Generic;

namespace Zenrolor.Basic
{
    public class CacheFactory
    {
        public static readonly CacheFactory Instance = new CacheFactory();
        private Dictionary<string, object> items = new Dictionary<string, object>();

        public bool ContainsKey(string key)
        {
            return items.ContainsKey(key);
        }

        public T Get<T>(string key)
        {
            object value;
            return items.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }

        public void Cache<T>(string key, T value)
        {
            items[key] = value;
        }

        public void ClearByKey(string key)
        {
            items.Remove(key);
        }
    }
}
