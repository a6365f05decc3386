/*
 * Nests dictionaries of the same type as values, forming a tree keyed by T.
 */
using System.Collections.Generic;

namespace Telrelor.Common
{
	public class RecursiveDictionary<T> : Dictionary<T, RecursiveDictionary<T>>
	{}
}
