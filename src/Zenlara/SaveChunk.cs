using System;
using System.Collections.Generic;

namespace Zenlara
{
	// A dictionary that BinSerializer stores as it is, with typed readers that accept any convertible stored type.
	public class SaveChunk : Dictionary<string, object>
	{
		public T GetObject<T>(string _Key, T _Fallback)
		{
			object Value;

			if (!TryGetValue(_Key, out Value) || Value == null)
			{
				return _Fallback;
			}

			if (Value is T)
			{
				return (T)Value;
			}

			try
			{
				return (T)Convert.ChangeType(Value, typeof(T));
			}
			catch
			{
				return _Fallback;
			}
		}

		public int GetInt(string _Key, int _Fallback)
		{
			return GetObject(_Key, _Fallback);
		}

		public long GetLong(string _Key, long _Fallback)
		{
			return GetObject(_Key, _Fallback);
		}
	}
}
