// Stand-in for the host engine's package net.sf.saxon.tree.iter: iterators over held items.
using System.Collections.Generic;
using net.sf.saxon.om;
using net.sf.saxon.value;

namespace net.sf.saxon.tree.iter
{
	/// <summary>An iterator whose items are all held, so that it can hand them over as a value.</summary>
	public interface GroundedIterator : SequenceIterator
	{
		new GroundedValue materialize();
	}

	public class ListIterator : GroundedIterator
	{
		private readonly List<Item> items;
		private int position;

		public ListIterator(List<Item> items) { this.items = items; }

		public virtual Item next() { return position < items.Count ? items[position++] : null; }
		public virtual GroundedValue materialize() { return SequenceExtent.makeSequenceExtent(new ListIterator(items)); }
	}

	public class EmptyIterator
	{
		private static readonly ListIterator instance = new ListIterator(new List<Item>());
		public static SequenceIterator emptyIterator() { return instance; }
	}

	public class SingletonIterator
	{
		public static SequenceIterator makeIterator(Item item)
		{
			return item == null ? EmptyIterator.emptyIterator() : new ListIterator(new List<Item> { item });
		}
	}
}
