// Stand-in for the host engine's package net.sf.saxon.type: item types and schema types, and
// the type hierarchy that relates them. Each item type names the next wider type, so that
// TypeHierarchy computes subsumption for real: item() above node kinds, atomic types and
// function items; xs:anyAtomicType above the numeric types, which stand above double, float
// and decimal.
namespace net.sf.saxon.type
{
	public interface ItemType
	{
		/// <summary>The next wider item type; null for item().</summary>
		ItemType getSuperType();
	}

	public enum Affinity { SAME_TYPE, SUBSUMES, SUBSUMED_BY, OVERLAPS, DISJOINT }

	public sealed class AnyItemType : ItemType
	{
		private static readonly AnyItemType instance = new AnyItemType();
		public static AnyItemType getInstance() { return instance; }
		public ItemType getSuperType() { return null; }
		public override string ToString() { return "item()"; }
	}

	public interface SchemaType
	{
		bool isSimpleType();
	}

	public interface SimpleType : SchemaType
	{
		/// <summary>True for types whose values hold namespace prefixes, such as xs:QName.</summary>
		bool isNamespaceSensitive();
		ValidationFailure validateContent(java.lang.CharSequence value, om.NamespaceResolver resolver, lib.ConversionRules rules);
	}

	/// <summary>xs:anyType, the type of an element validated with validation="preserve".</summary>
	public sealed class AnyType : java.lang.Enum, SchemaType
	{
		private static readonly AnyType instance = new AnyType();
		public static AnyType getInstance() { return instance; }
		public bool isSimpleType() { return false; }
	}

	/// <summary>xs:untyped, the type of an element that was not validated.</summary>
	public sealed class Untyped : java.lang.Enum, SchemaType
	{
		private static readonly Untyped instance = new Untyped();
		public static Untyped getInstance() { return instance; }
		public bool isSimpleType() { return false; }
	}

	public class ValidationFailure
	{
		private string message;

		public ValidationFailure(string message) { this.message = message; }

		public virtual string getMessage() { return message; }
		public virtual void setMessage(string message) { this.message = message; }
		public virtual trans.XPathException makeException() { return new trans.XPathException(message); }
	}

	/// <summary>function(*), the type of all function items.</summary>
	public sealed class AnyFunctionType : ItemType
	{
		private static readonly AnyFunctionType instance = new AnyFunctionType();
		public static AnyFunctionType getInstance() { return instance; }
		public ItemType getSuperType() { return AnyItemType.getInstance(); }
		public override string ToString() { return "function(*)"; }
	}

	public class BuiltInAtomicType : ItemType, SimpleType
	{
		public static readonly BuiltInAtomicType ANY_ATOMIC = new BuiltInAtomicType("anyAtomicType", AnyItemType.getInstance());
		public static readonly BuiltInAtomicType STRING = new BuiltInAtomicType("string", ANY_ATOMIC);
		public static readonly BuiltInAtomicType BOOLEAN = new BuiltInAtomicType("boolean", ANY_ATOMIC);
		public static readonly BuiltInAtomicType ANY_URI = new BuiltInAtomicType("anyURI", ANY_ATOMIC);
		public static readonly BuiltInAtomicType UNTYPED_ATOMIC = new BuiltInAtomicType("untypedAtomic", ANY_ATOMIC);
		public static readonly BuiltInAtomicType QNAME = new BuiltInAtomicType("QName", ANY_ATOMIC);
		public static readonly BuiltInAtomicType DOUBLE = new BuiltInAtomicType("double", NumericType.getInstance());
		public static readonly BuiltInAtomicType FLOAT = new BuiltInAtomicType("float", NumericType.getInstance());
		public static readonly BuiltInAtomicType DECIMAL = new BuiltInAtomicType("decimal", NumericType.getInstance());
		public static readonly BuiltInAtomicType INTEGER = new BuiltInAtomicType("integer", DECIMAL);

		private readonly string localName;
		private readonly ItemType superType;

		private BuiltInAtomicType(string localName, ItemType superType)
		{
			this.localName = localName;
			this.superType = superType;
		}

		public ItemType getSuperType() { return superType; }
		public bool isSimpleType() { return true; }
		public bool isNamespaceSensitive() { return this == QNAME; }
		public ValidationFailure validateContent(java.lang.CharSequence value, om.NamespaceResolver resolver, lib.ConversionRules rules) => throw Host.evaluates("validateContent");
		public override string ToString() { return "xs:" + localName; }
	}

	/// <summary>The union of xs:double, xs:float and xs:decimal.</summary>
	public sealed class NumericType : ItemType
	{
		private static readonly NumericType instance = new NumericType();
		public static NumericType getInstance() { return instance; }
		public ItemType getSuperType() { return BuiltInAtomicType.ANY_ATOMIC; }
		public override string ToString() { return "xs:numeric"; }
	}

	public class TypeHierarchy
	{
		public virtual Affinity relationship(ItemType t1, ItemType t2)
		{
			if (t1.Equals(t2))
			{
				return Affinity.SAME_TYPE;
			}
			if (isWithin(t1, t2))
			{
				return Affinity.SUBSUMED_BY;
			}
			return isWithin(t2, t1) ? Affinity.SUBSUMES : Affinity.DISJOINT;
		}

		public virtual bool isSubType(ItemType subtype, ItemType supertype)
		{
			Affinity affinity = relationship(subtype, supertype);
			return affinity == Affinity.SAME_TYPE || affinity == Affinity.SUBSUMED_BY;
		}

		private static bool isWithin(ItemType type, ItemType wider)
		{
			for (ItemType t = type.getSuperType(); t != null; t = t.getSuperType())
			{
				if (t.Equals(wider))
				{
					return true;
				}
			}
			return false;
		}
	}

	public class SchemaException : net.sf.saxon.trans.XPathException
	{
		public SchemaException(string message) : base(message) { }
	}
}
