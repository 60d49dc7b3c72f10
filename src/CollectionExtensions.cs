/*
 * General-purpose helpers for lists, dictionaries, arrays and sequences. They cover conditional
 * add and remove, set-style differences between two collections, in-place filtering that gathers
 * matches before mutating, ordering-based min/max selection, string joining and random picks. Each
 * helper stands alone; none of them keeps state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal static class CollectionExtensions
{
	public static void AddIfMissing<T>(this IList<T> list, T item)
	{
		if (!list.Contains(item))
		{
			list.Add(item);
		}
	}
			
	public static void SetEntry<T, K>(this IDictionary<T, K> dictionary,
										 T key,
										 K value)
	{
		dictionary[key] = value;
	}
			
	/// <summary>
	/// Always returns a new array and copies min(old length, newSize) elements. For example, a
	/// length-5 array resized to 3 keeps the first 3 elements, and resized to 8 gets 3 trailing
	/// default values.
	/// </summary>
	public static T[] Resize<T>(this T[] array, uint newSize)
	{
		var newArray = new T[newSize];
		var sizeOfAnArray = (long)Math.Min(array.Length, newSize);
		for (var i = 0; i < sizeOfAnArray; i++)
		{
			newArray[i] = array[i];
		}

		return newArray;
	}
				
	public static void ClearIfAny<TKey, TValue>(this SortedList<TKey, TValue> list)
	{
		if (list.Count > 0)
		{
			list.Clear();
		}
	}
			
	public static List<T> MergeMissing<T>(this ICollection<T> collection,
								   ICollection<T> others)
	{
		// Except has set semantics, so the added items are distinct, while duplicates already in
		// the first collection stay. For example, {1,2} merged with {2,3,3} gives {1,2,3}.
		var result = new List<T>(collection);
		result.AddRange(others.Except(collection));

		return result;
	}
			
	public static IEnumerable<T> WhereNotEqual<T>(this IEnumerable<T> items, T item)
	{
		return items.Where(i  => !i.Equals(item));
	}

	/// <summary>
	/// The action runs eagerly over the whole source, and the same source reference is returned. A
	/// deferred query is therefore evaluated again when the caller enumerates the result.
	/// </summary>
	public static IEnumerable<T> ActOnPrevious<T>(this IEnumerable<T> source, Action<T> action)
	{
		foreach (var item in source)
		{
			action(item);
		}

		return source;
	}

	public static void SplitExclusive<T>(ICollection<T> source,
								  T[] values,
								  out T[] addedItems,
								  out T[] removedItems)
	{
		// Both outputs come from Except, so each holds distinct items. An item present in both
		// inputs appears in neither output.
		addedItems = values.Except(source).ToArray();
		removedItems = source.Except(values).ToArray();
	}
			
	public static void SplitWithComparer<T>(T[] source,
								  T[] values,
								  out T[] addedItems,
								  out T[] removedItems,
								  out T[] unchangedItems,
								  IEqualityComparer<T> comparer)
	{
		addedItems = values.Except(source, comparer).ToArray();
		removedItems = source.Except(values, comparer).ToArray();
		// Unchanged items are taken from the values side, so the instances returned are the new
		// ones as the comparer matched them.
		unchangedItems = values.Intersect(source, comparer).ToArray();
	}
			
	/// <summary>
	/// Each entry starts with a newline, so a non-empty result begins with a line break. Identical
	/// inputs give an empty string.
	/// </summary>
	public static string DescribeDifferences<T>(T[] source, T[] values)
	{
		var diff = new StringBuilder();
		foreach (var added in values.Except(source))
		{
			diff.Append(Environment.NewLine);
			diff.Append("Added item: ").Append(added);
		}

		foreach (var removed in source.Except(values))
		{
			diff.Append(Environment.NewLine);
			diff.Append("Removed item: ").Append(removed);
		}

		return diff.ToString();
	}
			
	public static string JoinToString<T>(this IEnumerable<T> source, string separator)
	{
		// Null elements become empty strings instead of failing in ToString.
		return string.Join(separator, source.Select(s => s == null ? "" : s.ToString())
										 .ToArray());
	}
			
	public static string JoinLines(this string[] array, string delimiter)
	{
		return string.Join(delimiter, array);
	}
		
	
	/// <summary>
	///     Returns the object with the highest key.
	/// </summary>
	public static T MaxBy<T, TValue>(this IEnumerable<T> source, Func<T, TValue> keySelector)
		where TValue : IComparable<TValue>
	{
		// Sorts the whole sequence to find one element. First throws on an empty source, and
		// because the ordering is stable, the earliest of several tied maxima wins.
		return source.OrderByDescending(keySelector).First();
	}

	/// <summary>
	///     Returns the object with the highest key. If there are no
	///     objects in the source, returns the default value.
	/// </summary>
	public static T MaxByOrDefault<T, TValue>(this IEnumerable<T> source,
														Func<T, TValue> keySelector)
		where TValue : IComparable<TValue>
	{
		return source.OrderByDescending(keySelector).FirstOrDefault();
	}

	/// <summary>
	///     Returns the object with the lowest key.
	/// </summary>
	public static T MinBy<T, TValue>(this IEnumerable<T> source, Func<T, TValue> keySelector)
		where TValue : IComparable<TValue>
	{
		// Same ordering approach as MaxBy. Among tied minima, the earliest in the source is
		// returned.
		return source.OrderBy(keySelector).First();
	}

	/// <summary>
	///     Returns the object with the lowest key. If there aren't
	///     any objects in the sequence, returns the default value.
	/// </summary>
	public static T MinByOrDefault<T, TValue>(this IEnumerable<T> source, Func<T, TValue> keySelector)
		where TValue : IComparable<TValue>
	{
		return source.OrderBy(keySelector).FirstOrDefault();
	}
				
	/// <summary>
	/// Items failing the predicate are gathered first, because the list cannot change while it is
	/// enumerated. The same list instance is returned, modified in place.
	/// </summary>
	public static IList<T> KeepMatching<T>(IList<T> list, Func<T, bool> predicate)
	{
		IList<T> toBeRemoved = null;
		foreach (var item in list)
		{
			if (!predicate(item))
			{
				if (toBeRemoved == null)
				{
					toBeRemoved = new List<T> { item };
				}
				else
				{
					toBeRemoved.Add(item);
				}
			}
		}

		if (toBeRemoved == null)
		{
			return list;
		}

		foreach (var item in toBeRemoved)
		{
			// Remove drops the first equal occurrence, so a duplicate that fails the predicate is
			// collected once per occurrence and every copy is removed.
			list.Remove(item);
		}

		return list;
	}
	
	/// <summary>
	/// Like KeepMatching, entries are kept when the predicate is true; keys are gathered first
	/// because a dictionary cannot change during enumeration.
	/// </summary>
	public static IDictionary<TKey, TValue> KeepMatchingEntries<TKey, TValue>
		(IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
	{
		IList<TKey> toBeRemoved = null;
		foreach (var item in dictionary)
		{
			if (!predicate(item))
			{
				if (toBeRemoved == null)
				{
					toBeRemoved = new List<TKey> { item.Key };
				}
				else
				{
					toBeRemoved.Add(item.Key);
				}
			}
		}

		if (toBeRemoved == null)
		{
			return dictionary;
		}

		foreach (var item in toBeRemoved)
		{
			dictionary.Remove(item);
		}

		return dictionary;
	}
				
	public static void RemoveAndProcess<T>(this IList<T> list,
										Func<T, bool> predicate,
										Action<T> actionOnFiltered)
	{
		IList<int> indices = null;
		var count = list.Count;
		// Scanning from the end stores indices in descending order, so each RemoveAt leaves the
		// indices still waiting unshifted. For example, with [a,b,c] where a and c match, the
		// indices are [2,0], and c is removed before a.
		for (var i = count - 1; i >= 0; i--)
		{
			if (predicate(list[i]))
			{
				if (indices != null)
				{
					indices.Add(i);
				}
				else
				{
					indices = new List<int>(count / 2) { i };
				}
			}
		}

		if (indices == null)
		{
			return;
		}

		foreach (var index in indices)
		{
			// The callback sees each item before it leaves the list.
			actionOnFiltered(list[index]);
			list.RemoveAt(index);
		}
	}
			
	public static void RemoveIfValueEquals<T, K>(this IDictionary<T, K> dictionary, T key, K value)
	{
		if (dictionary.ContainsKey(key))
		{
			// Comparison uses the stored value's Equals, and the entry stays when the values
			// differ.
			if (dictionary[key].Equals(value))
			{
				dictionary.Remove(key);
			}
		}
	}
			
	public static void RemoveKey<T, K>(this IDictionary<T, K> dictionary, T key)
	{
		if (dictionary.ContainsKey(key))
		{
			dictionary.Remove(key);
		}
	}

	public static void RemoveItem<T>(this IList<T> list, T item)
	{
		if (list.Contains(item))
		{
			list.Remove(item);
		}
	}
			
	/// <summary>
	/// An empty list yields default(T) instead of calling the random helper.
	/// </summary>
	public static T RandomElement<T>(this IList<T> items)
	{
		var count = items.Count();
		if (count == 0)
		{
			return default(T);
		}

		return items[RandomHelper.NextInt(count)];
	}

	public static T RandomEnumerableElement<T>(this IEnumerable<T> items)
	{
		var count = items.Count();
		// Count enumerates the sequence once and ElementAt walks it again. A single element is
		// returned directly without a random draw.
		return count == 0 ? default(T) : count == 1 ? items.First() : items.ElementAt(RandomHelper.NextInt(count));
	}
}
