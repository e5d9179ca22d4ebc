// Stand-in for the host engine's package net.sf.saxon.pattern: node tests, as item types.
using net.sf.saxon.type;

namespace net.sf.saxon.pattern
{
	public abstract class NodeTest : ItemType
	{
		public abstract ItemType getSuperType();
	}

	public sealed class AnyNodeTest : NodeTest
	{
		private static readonly AnyNodeTest instance = new AnyNodeTest();
		public static AnyNodeTest getInstance() { return instance; }
		public override ItemType getSuperType() { return AnyItemType.getInstance(); }
		public override string ToString() { return "node()"; }
	}

	/// <summary>All nodes of one kind.</summary>
	public sealed class NodeKindTest : NodeTest
	{
		public static readonly NodeKindTest ELEMENT = new NodeKindTest("element()");
		public static readonly NodeKindTest ATTRIBUTE = new NodeKindTest("attribute()");
		public static readonly NodeKindTest TEXT = new NodeKindTest("text()");
		public static readonly NodeKindTest PROCESSING_INSTRUCTION = new NodeKindTest("processing-instruction()");
		public static readonly NodeKindTest COMMENT = new NodeKindTest("comment()");
		public static readonly NodeKindTest DOCUMENT = new NodeKindTest("document-node()");
		public static readonly NodeKindTest NAMESPACE = new NodeKindTest("namespace-node()");

		private readonly string text;

		private NodeKindTest(string text)
		{
			this.text = text;
		}

		public override ItemType getSuperType() { return AnyNodeTest.getInstance(); }
		public override string ToString() { return text; }
	}

	/// <summary>Element or attribute nodes whose name matches a name test as written: a QName or prefix:*.</summary>
	public sealed class NameTest : NodeTest
	{
		private readonly NodeKindTest kind;
		private readonly string name;

		public NameTest(NodeKindTest kind, string name)
		{
			this.kind = kind;
			this.name = name;
		}

		public override ItemType getSuperType() { return kind; }
		/// <summary>
		/// Equality compares the name as written, so two prefixes bound to one namespace give
		/// unequal tests here, whereas Saxon's NameTest compares the expanded name.
		/// </summary>
		public override bool Equals(object other) { return other is NameTest t && t.kind == kind && t.name == name; }
		public override int GetHashCode() { return name.GetHashCode(); }
		public override string ToString() { return kind == NodeKindTest.ATTRIBUTE ? "@" + name : name; }
	}
}
