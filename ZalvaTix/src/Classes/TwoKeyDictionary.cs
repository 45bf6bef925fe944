using System;
using System.Collections.Generic;
using System.Linq;
namespace ZalvaTix.Classes
{
	/// <summary>
	/// Combines two dictionaries (hash tables) into a single data structure to have fast access
	/// to values by either of two keys.
	/// </summary>
	public class TwoKeyDictionary<TKey1, TKey2, TValue>
	{
		/// <summary>
		/// Key1 maps to key2, and key2 maps to the value. Both dictionaries must change together
		/// under this lock.
		/// </summary>
		private object thisLock = new object();

		private Dictionary<TKey1, TKey2> dict1 = new Dictionary<TKey1, TKey2>();
		private Dictionary<TKey2, TValue> dict2 = new Dictionary<TKey2, TValue>();

		public IEnumerable<TValue> Values => dict2.Values;

		public void Add(TKey1 key1, TKey2 key2, TValue value)
		{
			lock (thisLock)
			{
				// A duplicate key2 throws before dict1 is updated, so the two dictionaries stay in
				// step.
				if (dict2.ContainsKey(key2))
				{
					throw new ArgumentException("An item with the same key has already been added.", nameof(key2));
				}
				dict1.Add(key1, key2);
				dict2.Add(key2, value);
			}
		}

		public bool ContainsAnyKey(TKey1 key1, TKey2 key2)
		{
			lock (thisLock)
			{
				return dict1.ContainsKey(key1) || dict2.ContainsKey(key2);
			}
		}

		public bool TryGetValueByKey1(TKey1 key1, out TValue value)
		{
			value = default(TValue);

			bool result = false;
			// A null key returns false instead of letting Dictionary throw ArgumentNullException.
			if (key1 != null)
			{
				lock (thisLock)
				{
					TKey2 key2;
					if (dict1.TryGetValue(key1, out key2))
					{
						if (dict2.TryGetValue(key2, out value))
						{
							result = true;
						}
					}
				}
			}
			return result;
		}

		public bool TryGetValueByKey2(TKey2 key2, out TValue value)
		{
            if (key2 == null)
            {
				value = default;
				return false;
            }
			lock (thisLock)
			{
				return dict2.TryGetValue(key2, out value);
			}
		}

		public bool RemoveByKey1(TKey1 key1)
		{
			lock (thisLock)
			{
				TKey2 key2;
				if (dict1.TryGetValue(key1, out key2))
				{
					// Succeeds only when both maps held their entry.
					return dict1.Remove(key1) && dict2.Remove(key2);
				}
				return false;
			}
		}

		public bool RemoveByKey2(TKey2 key2)
		{
			lock (thisLock)
			{
				// Linear scan over dict1; false when no entry maps to key2.
				if (!dict1.Any(k => k.Value.Equals(key2)))
				{
					return false;
				}
				var key1 = dict1.First(k => k.Value.Equals(key2)).Key;
				return dict1.Remove(key1) && dict2.Remove(key2);
			}
		}

		public void Clear()
		{
			lock (thisLock)
			{
				dict1.Clear();
				dict2.Clear();
			}
		}
	}
}
