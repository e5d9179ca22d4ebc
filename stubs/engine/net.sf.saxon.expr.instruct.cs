// Stand-in for the host engine's packages net.sf.saxon.expr.instruct, .flwor and .sort: the
// instructions, FLWOR expressions and document sorter that the compilers translate. Each holds
// what its constructor is given; what they do at run time is the engine's work.
using net.sf.saxon.@event;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.type;

namespace net.sf.saxon.lib
{
	/// <summary>Validation modes.</summary>
	public static class Validation
	{
		public const int STRICT = 1;
		public const int LAX = 2;
		public const int PRESERVE = 3;
		public const int STRIP = 4;
	}
}

namespace net.sf.saxon.expr.instruct
{
	public abstract class Instruction : Expression
	{
		private readonly PackageData packageData;

		protected Instruction(PackageData packageData) { this.packageData = packageData; }

		public virtual PackageData getPackageData() { return packageData; }
	}

	/// <summary>An instruction that validates what it builds.</summary>
	public interface ValidatingInstruction
	{
		SchemaType getSchemaType();
		int getValidationAction();
	}

	/// <summary>Builds an element: its content, its namespaces and its validation.</summary>
	public abstract class ElementCreator : Instruction, ValidatingInstruction
	{
		private readonly Expression content;
		private readonly bool bequeathNamespacesToChildren;
		private readonly bool inheritNamespacesFromParent;
		private readonly SchemaType schemaType;
		private readonly int validation;
		private readonly string staticBaseURI;
		private readonly ParseOptions validationOptions = new ParseOptions();

		protected ElementCreator(Expression content, bool bequeathNamespacesToChildren, bool inheritNamespacesFromParent, SchemaType schemaType, int validation, string staticBaseURI, PackageData packageData)
			: base(packageData)
		{
			this.content = content;
			this.bequeathNamespacesToChildren = bequeathNamespacesToChildren;
			this.inheritNamespacesFromParent = inheritNamespacesFromParent;
			this.schemaType = schemaType;
			this.validation = validation;
			this.staticBaseURI = staticBaseURI;
		}

		public virtual Expression getContentExpression() { return content; }
		public virtual bool isBequeathNamespacesToChildren() { return bequeathNamespacesToChildren; }
		public virtual bool isInheritNamespacesFromParent() { return inheritNamespacesFromParent; }
		public virtual SchemaType getSchemaType() { return schemaType; }
		public virtual int getValidationAction() { return validation; }
		public virtual ParseOptions getValidationOptions() { return validationOptions; }
		public virtual string getStaticBaseURIString() { return staticBaseURI; }

		/// <summary>Type annotations are kept with validation="preserve" and no type named.</summary>
		public virtual bool isPreservingTypes() { return schemaType == null && validation == Validation.PRESERVE; }
	}

	/// <summary>An element constructor whose name is known statically.</summary>
	public class FixedElement : ElementCreator
	{
		private readonly NodeName elementName;
		private readonly NamespaceMap namespaceBindings;

		public FixedElement(NodeName elementName, NamespaceMap namespaceBindings, Expression content, bool inheritNamespacesToChildren, bool inheritNamespacesFromParent, SchemaType schemaType, int validation, string staticBaseURI)
			: base(content, inheritNamespacesToChildren, inheritNamespacesFromParent, schemaType, validation, staticBaseURI, null)
		{
			this.elementName = elementName;
			this.namespaceBindings = namespaceBindings;
		}

		public virtual NodeName getElementName() { return elementName; }
		public virtual NamespaceMap getActiveNamespaces() { return namespaceBindings; }
		public override int getCardinality() { return StaticProperty.EXACTLY_ONE; }
		public override ItemType getItemType() { return NodeKindTest.ELEMENT; }
	}

	/// <summary>xsl:copy: a shallow copy of the context item, of the static type given.</summary>
	public class Copy : ElementCreator
	{
		private readonly ItemType contextItemType;
		private readonly bool copyNamespaces;

		public Copy(ItemType contextItemType, Expression content, bool copyNamespaces, bool inheritNamespaces, SchemaType schemaType, int validation, PackageData packageData)
			: base(content, inheritNamespaces, true, schemaType, validation, null, packageData)
		{
			this.contextItemType = contextItemType;
			this.copyNamespaces = copyNamespaces;
		}

		public virtual bool isCopyNamespaces() { return copyNamespaces; }
		public override ItemType getItemType() { return contextItemType; }
		public static void copyUnparsedEntities(NodeInfo node, Outputter output) => throw Host.evaluates("copyUnparsedEntities");
	}

	/// <summary>A sequence of instructions, evaluated one after another.</summary>
	public class Block : Instruction
	{
		private readonly Operand[] operanda;

		public Block(params Expression[] children) : base(null) { operanda = System.Array.ConvertAll(children, c => new Operand(c)); }

		public virtual Operand[] getOperanda() { return operanda; }
	}

	/// <summary>Traces the evaluation of its child.</summary>
	public class TraceExpression : Instruction
	{
		private readonly Expression child;

		public TraceExpression(Expression child) : base(null) { this.child = child; }

		public virtual Expression getChild() { return child; }
		public override int getCardinality() { return child.getCardinality(); }
		public override ItemType getItemType() { return child.getItemType(); }
	}

	/// <summary>Traces the evaluation of a component, such as a template or function.</summary>
	public class ComponentTracer : Instruction
	{
		private readonly Expression child;

		public ComponentTracer(Expression child) : base(null) { this.child = child; }

		public virtual Expression getChild() { return child; }
		public override int getCardinality() { return child.getCardinality(); }
		public override ItemType getItemType() { return child.getItemType(); }
	}

	public sealed class DummyNamespaceResolver : NamespaceResolver
	{
		private static readonly DummyNamespaceResolver instance = new DummyNamespaceResolver();
		public static DummyNamespaceResolver getInstance() { return instance; }
	}
}

namespace net.sf.saxon.expr.flwor
{
	/// <summary>A FLWOR expression: its clauses in order, and its return expression.</summary>
	public class FLWORExpression : Expression
	{
		private readonly java.util.List clauses;
		private readonly Expression returnClause;

		public FLWORExpression(java.util.List clauses, Expression returnClause)
		{
			this.clauses = clauses;
			this.returnClause = returnClause;
		}

		public virtual java.util.List getClauseList() { return clauses; }
		public virtual Expression getReturnClause() { return returnClause; }
		public override ItemType getItemType() { return returnClause.getItemType(); }
	}

	/// <summary>A clause of a FLWOR expression; it turns a stream of tuples into another.</summary>
	public abstract class Clause
	{
		public virtual TuplePull getPullStream(TuplePull baseStream, XPathContext context) => throw Host.evaluates("getPullStream");
		public virtual TuplePush getPushStream(TuplePush destination, Outputter output, XPathContext context) => throw Host.evaluates("getPushStream");
	}

	/// <summary>"for $v in sequence".</summary>
	public class ForClause : Clause
	{
		private readonly Expression sequence;

		public ForClause(Expression sequence) { this.sequence = sequence; }
	}

	/// <summary>"let $v := sequence".</summary>
	public class LetClause : Clause
	{
		private readonly Expression sequence;

		public LetClause(Expression sequence) { this.sequence = sequence; }
	}

	public abstract class TuplePull
	{
	}

	public abstract class TuplePush
	{
		public virtual void processTuple(XPathContext context) => throw Host.evaluates("processTuple");
		public virtual void close() { }
	}

	/// <summary>The one empty tuple that a FLWOR expression starts from.</summary>
	public class SingularityPull : TuplePull
	{
	}

	/// <summary>The items of the return expression, evaluated for each tuple pulled.</summary>
	public class ReturnClauseIterator : om.SequenceIterator
	{
		private readonly TuplePull source;
		private readonly FLWORExpression flwor;
		private readonly XPathContext context;

		public ReturnClauseIterator(TuplePull source, FLWORExpression flwor, XPathContext context)
		{
			this.source = source;
			this.flwor = flwor;
			this.context = context;
		}

		public virtual om.Item next() => throw Host.evaluates("ReturnClauseIterator.next");
	}

	/// <summary>Pushes the return expression, evaluated for each tuple, to the outputter.</summary>
	public class ReturnClausePush : TuplePush
	{
		private readonly Outputter output;
		private readonly Expression returnExpression;

		public ReturnClausePush(Outputter output, Expression returnExpression)
		{
			this.output = output;
			this.returnExpression = returnExpression;
		}
	}
}

namespace net.sf.saxon.expr.sort
{
	/// <summary>Orders items, such as nodes in document order.</summary>
	public interface ItemOrderComparer
	{
		int compare(om.Item a, om.Item b);
	}

	/// <summary>Document order of nodes of one document.</summary>
	public sealed class LocalOrderComparer : ItemOrderComparer
	{
		private static readonly LocalOrderComparer instance = new LocalOrderComparer();
		public static LocalOrderComparer getInstance() { return instance; }
		public int compare(om.Item a, om.Item b) => throw Host.evaluates("LocalOrderComparer.compare");
	}

	/// <summary>Its base expression's nodes, in document order without duplicates.</summary>
	public class DocumentSorter : UnaryExpression
	{
		private readonly ItemOrderComparer comparer;

		public DocumentSorter(Expression baseExpression, ItemOrderComparer comparer) : base(baseExpression) { this.comparer = comparer; }

		public virtual ItemOrderComparer getComparer() { return comparer; }
	}

	public class DocumentOrderIterator : om.SequenceIterator
	{
		private readonly om.SequenceIterator baseIterator;
		private readonly ItemOrderComparer comparer;

		public DocumentOrderIterator(om.SequenceIterator baseIterator, ItemOrderComparer comparer)
		{
			this.baseIterator = baseIterator;
			this.comparer = comparer;
		}

		public virtual om.Item next() => throw Host.evaluates("DocumentOrderIterator.next");
	}
}
