// Stand-in for the Java class library's java.util, as the code calls it; the work is done by
// .NET's collections.
using System.Collections.Generic;

namespace java.util
{
	public interface Iterator
	{
		bool hasNext();
		object next();
	}

	public interface List
	{
		bool add(object element);
		object get(int index);
		int size();
		bool isEmpty();
		Iterator iterator();
	}

	public class ArrayList : List
	{
		private readonly List<object> elements;

		public ArrayList() { elements = new List<object>(); }
		public ArrayList(int initialCapacity) { elements = new List<object>(initialCapacity); }

		public bool add(object element)
		{
			elements.Add(element);
			return true;
		}

		public object get(int index) { return elements[index]; }
		public int size() { return elements.Count; }
		public bool isEmpty() { return elements.Count == 0; }
		public Iterator iterator() { return new EnumeratorIterator(elements.GetEnumerator()); }
	}

	/// <summary>A Java iterator over a .NET enumerator.</summary>
	internal sealed class EnumeratorIterator : Iterator
	{
		private readonly IEnumerator<object> enumerator;
		private bool ahead;

		public EnumeratorIterator(IEnumerator<object> enumerator) { this.enumerator = enumerator; }

		public bool hasNext()
		{
			ahead = ahead || enumerator.MoveNext();
			return ahead;
		}

		public object next()
		{
			if (!hasNext())
			{
				// Java's Iterator throws NoSuchElementException here; this stub throws
				// InvalidOperationException.
				throw new System.InvalidOperationException("no more elements");
			}
			ahead = false;
			return enumerator.Current;
		}
	}

	public interface Map
	{
	}

	public class HashMap : Map
	{
	}

	/// <summary>A set of the constants of one enum.</summary>
	public class EnumSet
	{
		private readonly HashSet<object> elements = new HashSet<object>();

		/// <summary>
		/// Ignores the element type and offers no add, so contains is false for every element;
		/// java.util.EnumSet supports add.
		/// </summary>
		public static EnumSet noneOf(java.lang.Class elementType) { return new EnumSet(); }
		public bool contains(object element) { return elements.Contains(element); }
	}
}
