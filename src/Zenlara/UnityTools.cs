using System;

namespace Zenlara
{
	public static class UnityTools
	{
		// The member of T named _Value, else _Fallback.
		public static T StringToEnum<T>(string _Value, T _Fallback, bool _IgnoreCase) where T : struct, Enum
		{
			T Result;

			if (Enum.TryParse(_Value, _IgnoreCase, out Result) && Enum.IsDefined(typeof(T), Result))
			{
				return Result;
			}

			return _Fallback;
		}
	}
}
