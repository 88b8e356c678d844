using System.Collections.Generic;

namespace Zenlara
{
	public class DuplicateKeyComparer<TKey> : IComparer<TKey> where TKey : System.IComparable
	{
		public int Compare(TKey x, TKey y)
		{
			int result = x.CompareTo(y);
			
			if(result == 0)
				return 1;   // Handle equality as being greater. Note: this will break Remove(key) or IndexOfKey(key) since the comparer never returns 0 to these!
			else
				return result;
		}
	}
}
