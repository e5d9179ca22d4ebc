// Stand-in for the host engine's package net.sf.saxon.value: atomic values, sequences and
// closures, and the cardinality tests.
using System.Collections.Generic;
using System.Globalization;
using net.sf.saxon.expr;
using net.sf.saxon.om;
using net.sf.saxon.trans;
using net.sf.saxon.tree.iter;
using net.sf.saxon.type;

namespace net.sf.saxon.value
{
	public static class Cardinality
	{
		public static bool allowsZero(int cardinality) { return (cardinality & StaticProperty.ALLOWS_ZERO) != 0; }
		public static bool allowsMany(int cardinality) { return (cardinality & StaticProperty.ALLOWS_MANY) != 0; }
	}

	public abstract class AtomicValue : Item
	{
		public abstract ItemType getItemType();
		public abstract string getStringValue();
		public virtual bool isNaN() { return false; }

		public virtual bool effectiveBooleanValue()
		{
			// Thrown with no error code, whereas Saxon sets FORG0006 on this error and marks it as
			// a type error.
			throw new XPathException("Effective boolean value is not defined for an atomic value of type " + getItemType());
		}

		public override string ToString() { return getStringValue(); }
	}

	public sealed class BooleanValue : AtomicValue
	{
		public static readonly BooleanValue TRUE = new BooleanValue(true);
		public static readonly BooleanValue FALSE = new BooleanValue(false);

		private readonly bool value;

		private BooleanValue(bool value) { this.value = value; }

		public bool getBooleanValue() { return value; }
		public override bool effectiveBooleanValue() { return value; }
		public override ItemType getItemType() { return BuiltInAtomicType.BOOLEAN; }
		public override string getStringValue() { return value ? "true" : "false"; }
	}

	public abstract class NumericValue : AtomicValue
	{
		/// <summary>Negative, zero or positive as this value is below, equal to or above the integer.</summary>
		public abstract int compareTo(long other);
		public abstract bool isWholeNumber();
		/// <summary>The value as a one-based position, or -1 if it is none.</summary>
		public abstract int asSubscript();
	}

	public sealed class Int64Value : NumericValue
	{
		private readonly long value;

		private Int64Value(long value) { this.value = value; }

		public static Int64Value makeIntegerValue(long value) { return new Int64Value(value); }
		public override int compareTo(long other) { return value.CompareTo(other); }
		public override bool isWholeNumber() { return true; }
		public override int asSubscript() { return value > 0 && value <= int.MaxValue ? (int)value : -1; }
		public override bool effectiveBooleanValue() { return value != 0; }
		public override ItemType getItemType() { return BuiltInAtomicType.INTEGER; }
		public override string getStringValue() { return value.ToString(CultureInfo.InvariantCulture); }
	}

	public sealed class StringValue : AtomicValue
	{
		private readonly string value;

		public StringValue(string value) { this.value = value; }

		public static StringValue makeStringValue(java.lang.CharSequence value) { return new StringValue(value.ToString()); }
		public bool isZeroLength() { return value.Length == 0; }
		public override bool effectiveBooleanValue() { return !isZeroLength(); }
		public override ItemType getItemType() { return BuiltInAtomicType.STRING; }
		public override string getStringValue() { return value; }
	}

	public sealed class EmptySequence : GroundedValue
	{
		private static readonly EmptySequence instance = new EmptySequence();

		public static EmptySequence getInstance() { return instance; }
		public int getLength() { return 0; }
		public Item itemAt(int n) { return null; }
		public SequenceIterator iterate() { return EmptyIterator.emptyIterator(); }
		public bool effectiveBooleanValue() { return false; }
		public override string ToString() { return "()"; }
	}

	/// <summary>A sequence held in a list.</summary>
	public sealed class SequenceExtent : GroundedValue
	{
		private readonly List<Item> items;

		private SequenceExtent(List<Item> items) { this.items = items; }

		public static GroundedValue makeSequenceExtent(SequenceIterator iterator)
		{
			List<Item> items = new List<Item>();
			for (Item item = iterator.next(); item != null; item = iterator.next())
			{
				items.Add(item);
			}
			return new SequenceExtent(items);
		}

		public int getLength() { return items.Count; }
		public Item itemAt(int n) { return n >= 0 && n < items.Count ? items[n] : null; }
		public SequenceIterator iterate() { return new ListIterator(items); }
	}

	/// <summary>A value not yet evaluated: an expression and the context saved to evaluate it in.</summary>
	public class Closure : Sequence
	{
		private Expression expression;
		private XPathContext savedXPathContext;

		public virtual void setExpression(Expression expression) { this.expression = expression; }
		public virtual void setSavedXPathContext(XPathContextMajor context) { savedXPathContext = context; }

		public virtual void saveContext(Expression expression, XPathContext context)
		{
			this.expression = expression;
			savedXPathContext = context;
		}

		public virtual SequenceIterator iterate() { return expression.iterate(savedXPathContext); }
		public static Sequence make(Expression expression, XPathContext context, int referenceCount) => throw Host.evaluates("Closure.make");
	}

	/// <summary>A closure that keeps the items once read.</summary>
	public class MemoClosure : Closure
	{
		public virtual Item itemAt(int n) { return ((Sequence)this).materialize().itemAt(n); }
	}

	/// <summary>A closure of an expression that yields at most one item.</summary>
	public class SingletonClosure : Closure
	{
		public SingletonClosure(Expression expression, XPathContext context) { saveContext(expression, context); }
	}

	/// <summary>A sequence whose items are read from its iterator as they are wanted.</summary>
	public class LazySequence : Sequence
	{
		private readonly SequenceIterator iterator;

		public LazySequence(SequenceIterator iterator) { this.iterator = iterator; }

		/// <summary>
		/// Returns the same iterator on every call, whereas Saxon's LazySequence throws on a second
		/// call, because it can be read only once.
		/// </summary>
		public virtual SequenceIterator iterate() { return iterator; }
	}

	/// <summary>The integers from start to end.</summary>
	public class IntegerRange
	{
		private readonly long start;
		private readonly long end;

		public IntegerRange(long start, long end)
		{
			this.start = start;
			this.end = end;
		}

		public virtual long getStart() { return start; }
		public virtual long getEnd() { return end; }
	}
}
