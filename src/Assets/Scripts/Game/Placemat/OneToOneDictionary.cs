// A dictionary whose values are unique too: each key maps to one value and each value belongs to one key.
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	public class OneToOneDictionary<T1, T2>
	{
		private readonly Dictionary<T1, T2> m_byKey = new Dictionary<T1, T2>();
		private readonly Dictionary<T2, T1> m_byValue = new Dictionary<T2, T1>();

		public Dictionary<T1, T2>.KeyCollection Keys
		{
			get { return m_byKey.Keys; }
		}

		public Dictionary<T1, T2>.ValueCollection Values
		{
			get { return m_byKey.Values; }
		}

		public bool ContainsKey(T1 key)
		{
			return m_byKey.ContainsKey(key);
		}

		public bool TryGetValue(T1 key, out T2 value)
		{
			return m_byKey.TryGetValue(key, out value);
		}

		/// <summary>
		/// Adds the pair unless the key or the value is already in use.
		/// </summary>
		public bool TryAddKeyValue(T1 key, T2 value)
		{
			if (m_byKey.ContainsKey(key) || m_byValue.ContainsKey(value))
			{
				return false;
			}

			m_byKey.Add(key, value);
			m_byValue.Add(value, key);
			return true;
		}

		public bool TryRemoveKey(T1 key)
		{
			T2 value;
			if (!m_byKey.TryGetValue(key, out value))
			{
				return false;
			}

			m_byKey.Remove(key);
			m_byValue.Remove(value);
			return true;
		}
	}
}
