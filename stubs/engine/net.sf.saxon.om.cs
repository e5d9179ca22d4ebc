// Stand-in for the host engine's package net.sf.saxon.om: the object model, its sequences,
// items, nodes and names.
using System.Collections.Generic;
using net.sf.saxon.tree.iter;
using net.sf.saxon.value;

namespace net.sf.saxon.om
{
	public static class AxisInfo
	{
		public const int ATTRIBUTE = 2;
		public const int CHILD = 3;
		public const int DESCENDANT_OR_SELF = 5;
		/// <summary>
		/// Names only the first six axes, so a higher axis number fails on lookup here; Saxon's
		/// table covers the remaining axes too.
		/// </summary>
		public static readonly string[] axisName = { "ancestor", "ancestor-or-self", "attribute", "child", "descendant", "descendant-or-self" };
	}

	public interface Sequence
	{
		SequenceIterator iterate();

		/// <summary>The items, read once and held.</summary>
		GroundedValue materialize() { return SequenceExtent.makeSequenceExtent(iterate()); }
	}

	/// <summary>A sequence whose items are all held in memory.</summary>
	public interface GroundedValue : Sequence
	{
		int getLength();
		Item itemAt(int n);
		GroundedValue Sequence.materialize() { return this; }
		GroundedValue reduce() { return this; }
		/// <summary>
		/// These throw in this stub, whereas Saxon's grounded values compute a subsequence, string
		/// value and effective boolean value from their items.
		/// </summary>
		GroundedValue subsequence(int start, int length) => throw Host.evaluates("subsequence");
		string getStringValue() => throw Host.evaluates("getStringValue");
		bool effectiveBooleanValue() => throw Host.evaluates("effectiveBooleanValue");
	}

	public interface Item : GroundedValue
	{
		int GroundedValue.getLength() { return 1; }
		Item GroundedValue.itemAt(int n) { return n == 0 ? this : null; }
		SequenceIterator Sequence.iterate() { return SingletonIterator.makeIterator(this); }
		java.lang.CharSequence getStringValueCS() => throw Host.evaluates("getStringValueCS");
	}

	public interface SequenceIterator
	{
		/// <summary>The next item, or null at the end.</summary>
		Item next();

		GroundedValue materialize() { return SequenceExtent.makeSequenceExtent(this); }
		java.util.EnumSet getProperties() { return java.util.EnumSet.noneOf(typeof(Property)); }

		public enum Property { GROUNDED }
	}

	/// <summary>An iterator that knows its current item and position.</summary>
	public interface FocusIterator : SequenceIterator
	{
		Item current();
		int position();
	}

	public class FocusTrackingIterator : FocusIterator
	{
		private readonly SequenceIterator baseIterator;
		private Item currentItem;
		private int currentPosition;

		public FocusTrackingIterator(SequenceIterator baseIterator) { this.baseIterator = baseIterator; }

		public virtual Item next()
		{
			currentItem = baseIterator.next();
			currentPosition = currentItem == null ? -1 : currentPosition + 1;
			return currentItem;
		}

		public virtual Item current() { return currentItem; }
		public virtual int position() { return currentPosition; }
	}

	public interface NodeInfo : Item
	{
		int getNodeKind();
		string getDisplayName();
		string getLocalPart();
		string getBaseURI();
		type.SchemaType getSchemaType();
		NamespaceMap getAllNamespaces();
		bool GroundedValue.effectiveBooleanValue() { return true; }
	}

	public class SequenceTool
	{
		public static Item itemAt(Sequence sequence, int index) { return sequence.materialize().itemAt(index); }
	}

	/// <summary>Several sequences, one after another.</summary>
	public class Chain
	{
		/// <summary>
		/// Saxon's Chain is itself a sequence of its children's items; this one implements no
		/// sequence interface and gives no access to them.
		/// </summary>
		private readonly java.util.List children;

		public Chain(java.util.List children) { this.children = children; }
	}

	/// <summary>A sequence of zero or one item.</summary>
	public class ZeroOrOne
	{
		/// <summary>
		/// Saxon's ZeroOrOne is a grounded value; this one implements no sequence interface and
		/// never exposes its item.
		/// </summary>
		private readonly Item item;

		public ZeroOrOne(Item item) { this.item = item; }
	}

	public class StructuredQName
	{
		private readonly string prefix;
		private readonly string uri;
		private readonly string localName;

		public StructuredQName(string prefix, string uri, string localName)
		{
			this.prefix = prefix;
			this.uri = uri;
			this.localName = localName;
		}

		public virtual string getPrefix() { return prefix; }
		public virtual string getURI() { return uri; }
		public virtual string getDisplayName() { return prefix.Length == 0 ? localName : prefix + ":" + localName; }
	}

	public interface NodeName
	{
		StructuredQName getStructuredQName();
		NamespaceBinding getNamespaceBinding();
		string getDisplayName();
	}

	/// <summary>An element or attribute name.</summary>
	public class FingerprintedQName : NodeName
	{
		private readonly StructuredQName name;

		public FingerprintedQName(string prefix, string uri, string localName) { name = new StructuredQName(prefix, uri, localName); }

		public virtual StructuredQName getStructuredQName() { return name; }
		public virtual NamespaceBinding getNamespaceBinding() { return new NamespaceBinding(name.getPrefix(), name.getURI()); }
		public virtual string getDisplayName() { return name.getDisplayName(); }
	}

	public class NameOfNode
	{
		public static NodeName makeName(NodeInfo node) => throw Host.evaluates("NameOfNode.makeName");
	}

	public interface NamespaceBindingSet
	{
	}

	public class NamespaceBinding : NamespaceBindingSet
	{
		private readonly string prefix;
		private readonly string uri;

		public NamespaceBinding(string prefix, string uri)
		{
			this.prefix = prefix;
			this.uri = uri;
		}

		public virtual string getPrefix() { return prefix; }
		public virtual string getURI() { return uri; }

		/// <summary>True for xmlns="": the default namespace undeclared.</summary>
		public virtual bool isDefaultUndeclaration() { return prefix.Length == 0 && uri.Length == 0; }
	}

	/// <summary>The namespace bindings in scope, in order.</summary>
	public class NamespaceMap : NamespaceBindingSet
	{
		private readonly List<object> bindings;

		public NamespaceMap(params NamespaceBinding[] bindings) { this.bindings = new List<object>(bindings); }

		public virtual java.util.Iterator iterator() { return new java.util.EnumeratorIterator(bindings.GetEnumerator()); }
	}

	public interface NamespaceResolver
	{
	}

	public interface SpaceStrippingRule
	{
	}

	public sealed class NoElementsSpaceStrippingRule : SpaceStrippingRule
	{
		private static readonly NoElementsSpaceStrippingRule instance = new NoElementsSpaceStrippingRule();
		public static NoElementsSpaceStrippingRule getInstance() { return instance; }
	}
}
