/*
 * Checks the code generated for filter and let expressions, and runs two runtime classes that this
 * code relies on. The filter tests put a predicate over either a node variable or a child-element
 * axis step. They cover literal positions, constant predicates, predicates of unknown type, and
 * focus-dependent predicates, which yield a generated subclass of CompiledFilterIterator whose
 * matches method is inspected. CompiledFilterIterator and SearchableValue are also run directly on
 * small integer sequences. The let tests check that the bound value is computed while the
 * temporary output state is changed and then restored, and that it is stored in slot 3 before the
 * action runs, with each EvaluationMode giving that value its own shape.
 */
using System.Collections.Generic;
using com.weldelia.ee.bytecode.iter;
using com.weldelia.ee.optim;
using com.weldelia.ee.stream;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.tree.iter;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;

public class FilterLetTests
{
	/// <summary>
	/// Select typed as zero or more nodes; in listings it shows up through VariableReference calls.
	/// </summary>
	private static readonly Expression nodes = Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);
	/// <summary>
	/// A select that is not a variable: the context's child elements, reached through
	/// Expression.iterate.
	/// </summary>
	private static readonly Expression path = new AxisExpression(AxisInfo.CHILD, NodeKindTest.ELEMENT);

	/// <summary>A predicate that reads the focus, as "position() = 2" or "@code" does.</summary>
	internal sealed class FocusPredicate : Expression
	{
		/// <summary>
		/// Static type and cardinality reported to the compiler; together they decide the body of
		/// the generated matches method.
		/// </summary>
		private readonly ItemType type;
		private readonly int cardinality;

		public FocusPredicate(ItemType type, int cardinality)
		{
			this.type = type;
			this.cardinality = cardinality;
		}

		public override ItemType getItemType() { return type; }
		public override int getCardinality() { return cardinality; }
		/// <summary>
		/// Declaring a dependency on the focus rules out the positional and constant paths. The
		/// filter therefore gets a generated iterator class of its own.
		/// </summary>
		public override int getDependencies() { return StaticProperty.DEPENDS_ON_FOCUS; }
	}

	/// <summary>
	/// Only the iterate form is compiled unless callers ask for more methods.
	/// </summary>
	private static string filter(Expression select, Expression predicate, int methods = Expression.ITERATE_METHOD)
	{
		return ListingCompilerService.compile(new FilterExpression(select, predicate), methods);
	}

	[Fact]
	public void PositionalLiteralOnAVariableTakesTheItemOfItsValue()
	{
		// A literal 3 on a variable stores the position. A MemoClosure is then asked for
		// itemAt(position - 1), so index 2 for position 3. Any other value is materialized and
		// read with GroundedValue.itemAt. A found item becomes a singleton iterator, and a null
		// result gives the empty iterator.
		Listing.inOrder(filter(nodes, new Literal(Int64Value.makeIntegerValue(3))),
			"ICONST_3", "ISTORE", "VariableReference.evaluateVariable", "DUP", "INSTANCEOF net/sf/saxon/value/MemoClosure", "IFEQ",
			"ILOAD", "ICONST_1", "ISUB", "INVOKEVIRTUAL net/sf/saxon/value/MemoClosure.itemAt (I)Lnet/sf/saxon/om/Item;", "DUP", "IFNULL", "INVOKEINTERFACE net/sf/saxon/om/Sequence.iterate",
			"INVOKEINTERFACE net/sf/saxon/om/Sequence.materialize", "INVOKEINTERFACE net/sf/saxon/om/GroundedValue.itemAt (I)Lnet/sf/saxon/om/Item;", "IFNULL",
			"INVOKESTATIC net/sf/saxon/tree/iter/SingletonIterator.makeIterator", "POP", "EmptyIterator.emptyIterator");
	}

	[Fact]
	public void PositionalLiteralOnAnotherSelectTakesAGroundedItemOrASubsequence()
	{
		// A literal 2 on an axis step materializes a GroundedIterator and indexes it. Any other
		// iterator is cut with SubsequenceIterator.make, with the stored position pushed twice as
		// its two int arguments.
		Listing.inOrder(filter(path, new Literal(Int64Value.makeIntegerValue(2))),
			"ICONST_2", "ISTORE", "Expression.iterate", "DUP", "INSTANCEOF net/sf/saxon/tree/iter/GroundedIterator", "IFEQ",
			"INVOKEINTERFACE net/sf/saxon/tree/iter/GroundedIterator.materialize", "GroundedValue.itemAt", "IFNULL", "Sequence.iterate",
			"EmptyIterator.emptyIterator", "ILOAD", "DUP", "INVOKESTATIC net/sf/saxon/expr/SubsequenceIterator.make (Lnet/sf/saxon/om/SequenceIterator;II)Lnet/sf/saxon/om/SequenceIterator;");
	}

	/// <summary>
	/// The empty iterator appears in every row. Only true keeps the select's iterate call, while 0,
	/// false and a number beyond int range all leave it out.
	/// </summary>
	[Theory]
	[InlineData("0", false)]
	[InlineData("false", false)]
	[InlineData("true", true)]
	[InlineData("5000000000", false)]
	public void ConstantPredicateKeepsTheSelectOrGivesTheEmptyIterator(string predicate, bool keeps)
	{
		// Parsing as long keeps 5000000000 intact, so the literal really lies outside int range.
		GroundedValue value = predicate == "true" ? BooleanValue.TRUE : predicate == "false" ? BooleanValue.FALSE : (GroundedValue)Int64Value.makeIntegerValue(long.Parse(predicate));
		string listing = filter(path, new Literal(value));
		Assert.Contains("EmptyIterator.emptyIterator", listing);
		Assert.Equal(keeps, listing.Contains("Expression.iterate"));
	}

	/// <summary>
	/// A single item is evaluated and, if numeric, must be a whole number converted with
	/// asSubscript and tested above zero (IFLE). A sequence is iterated instead, and a second item
	/// after a numeric, boolean or string first item is reported through ExpressionTool.ebvError.
	/// </summary>
	[Theory]
	[InlineData(StaticProperty.EXACTLY_ONE, new[] { "Expression.evaluateItem", "INSTANCEOF net/sf/saxon/value/NumericValue", "NumericValue.isWholeNumber", "NumericValue.asSubscript", "IFLE" })]
	[InlineData(StaticProperty.ALLOWS_ZERO_OR_MORE, new[] { "Expression.iterate", "SequenceIterator.next", "IFNONNULL", "INSTANCEOF net/sf/saxon/value/NumericValue",
		"SequenceIterator.next", "sequence of two or more items starting with a numeric value", "ExpressionTool.ebvError (Ljava/lang/String;)V",
		"sequence of two or more items starting with a boolean value", "sequence of two or more items starting with a string value" })]
	public void PredicateOfUnknownTypeIsTestedAtRunTime(int cardinality, string[] expected)
	{
		string listing = filter(nodes, Listing.variable(AnyItemType.getInstance(), cardinality, 1));
		Listing.inOrder(listing, expected);
		// In both forms the remaining first-item tests follow for nodes, booleans and zero-length
		// strings, and any other atomic value is an error. On a false result (IFEQ), the empty
		// iterator is returned instead of the variable's value.
		Listing.inOrder(listing, "INSTANCEOF net/sf/saxon/om/NodeInfo", "BooleanValue.getBooleanValue", "StringValue.isZeroLength",
			"sequence starting with an atomic value other than a boolean, number, or string", "IFEQ", "VariableReference", "EmptyIterator.emptyIterator");
	}

	/// <summary>
	/// The matches body follows the predicate's static type. A single boolean uses
	/// effectiveBooleanValue. An integer is compared with the current position, which I2L widens to
	/// long. An optional node is tested for null. Any other sequence is read item by item with
	/// instanceof tests, and both the node and item rows contain FORG0006.
	/// </summary>
	[Theory]
	[InlineData("boolean", StaticProperty.EXACTLY_ONE, new[] { "Expression.effectiveBooleanValue", "IRETURN" })]
	[InlineData("integer", StaticProperty.EXACTLY_ONE, new[] { "Expression.evaluateItem", "XPathContext.getCurrentIterator", "FocusIterator.position ()I", "I2L",
		"NumericValue.compareTo (J)I", "IRETURN" })]
	[InlineData("node", StaticProperty.ALLOWS_ZERO_OR_ONE, new[] { "Expression.evaluateItem", "IFNONNULL", "ICONST_1", "FORG0006", "IRETURN" })]
	[InlineData("item", StaticProperty.ALLOWS_ZERO_OR_MORE, new[] { "Expression.iterate", "SequenceIterator.next", "INSTANCEOF net/sf/saxon/value/BooleanValue",
		"INSTANCEOF net/sf/saxon/om/NodeInfo", "SequenceIterator.next", "IFNULL", "FORG0006", "IRETURN" })]
	public void PredicateOnTheFocusIsTestedByAGeneratedFilterIterator(string type, int cardinality, string[] matches)
	{
		ItemType itemType = type == "boolean" ? BuiltInAtomicType.BOOLEAN : type == "integer" ? BuiltInAtomicType.INTEGER : type == "node" ? (ItemType)AnyNodeTest.getInstance() : AnyItemType.getInstance();
		string listing = filter(nodes, new FocusPredicate(itemType, cardinality), Expression.EVALUATE_METHOD | Expression.ITERATE_METHOD);
		// The generated class extends CompiledFilterIterator, calls its no-argument constructor,
		// and reads the inherited filterContext field inside matches.
		Listing.inOrder(listing, "class gen_CompiledFilterIterator_", " extends com/weldelia/ee/bytecode/iter/CompiledFilterIterator",
			"INVOKESPECIAL com/weldelia/ee/bytecode/iter/CompiledFilterIterator.<init> ()V", "method matches ()Z",
			"GETFIELD com/weldelia/ee/bytecode/iter/CompiledFilterIterator.filterContext Lnet/sf/saxon/expr/XPathContext;");
		Listing.inOrder(Listing.method(listing, "matches"), matches);
		// iterate creates the generated class through Class.newInstance, then passes it the
		// select's iterator and the context with setSequence.
		Listing.inOrder(Listing.method(listing, "iterate"), "CHECKCAST java/lang/Class", "INVOKEVIRTUAL java/lang/Class.newInstance ()Ljava/lang/Object;",
			"CHECKCAST com/weldelia/ee/bytecode/iter/CompiledFilterIterator", "DUP", "VariableReference",
			"INVOKEVIRTUAL com/weldelia/ee/bytecode/iter/CompiledFilterIterator.setSequence (Lnet/sf/saxon/om/SequenceIterator;Lnet/sf/saxon/expr/XPathContext;)V");
		// One generated class serves both requested forms, so it is declared once while
		// newInstance is called twice.
		Assert.Equal(1, Listing.count(listing, "class gen_CompiledFilterIterator_"));
		Assert.Equal(2, Listing.count(listing, "Class.newInstance"));
	}

	/// <summary>Stands for a generated filter iterator: keeps the items at odd positions.</summary>
	private sealed class OddPositions : CompiledFilterIterator
	{
		public override bool matches()
		{
			// Positions start at 1, so position % 2 == 1 keeps the 1st, 3rd and 5th items.
			return filterContext.getCurrentIterator().position() % 2 == 1;
		}
	}

	private static SequenceIterator integers(params long[] values)
	{
		// Turns each long into an integer item and returns an iterator over them in the order
		// given.
		return new ListIterator(new List<Item>(System.Array.ConvertAll(values, v => (Item)Int64Value.makeIntegerValue(v))));
	}

	[Fact]
	public void FilterIteratorReturnsTheItemsThatMatchAtTheirPosition()
	{
		CompiledFilterIterator iterator = new OddPositions();
		XPathContextMajor context = new XPathContextMajor(new Controller(new Configuration()));
		// setSequence has to come before the first next, because it supplies both the source items
		// and the context that matches reads through filterContext.
		iterator.setSequence(integers(10, 11, 12, 13, 14), context);
		List<string> values = new List<string>();
		for (Item item = iterator.next(); item != null; item = iterator.next())
		{
			values.Add(((AtomicValue)item).getStringValue());
		}
		// In 10, 11, 12, 13, 14 the values at positions 1, 3 and 5 are 10, 12 and 14.
		Assert.Equal(new[] { "10", "12", "14" }, values);
		// After the iterator is exhausted, the context is left with no current iterator.
		Assert.Null(context.getCurrentIterator());
	}

	[Fact]
	public void SearchableValueHoldsTheItemsOfTheIterator()
	{
		// Three items go in, so the length is 3. itemAt is zero-based, so index 1 gives 5, and
		// iterate starts again from the first item, 4.
		SearchableValue value = SearchableValue.makeSearchableValue(integers(4, 5, 6));
		Assert.Equal(3, value.getLength());
		Assert.Equal("5", ((AtomicValue)value.itemAt(1)).getStringValue());
		Assert.Equal("4", ((AtomicValue)value.iterate().next()).getStringValue());
	}

	private static LetExpression let(Expression sequence, EvaluationMode mode, int referenceCount)
	{
		// The binding and the action's variable both use 3, which the listings show as ICONST_3
		// before setLocalVariable. The Evaluator's mode decides how the value is held, and
		// referenceCount is passed on so that it can change that choice.
		return new LetExpression(3, sequence, Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE, 3), new Evaluator(mode), referenceCount);
	}

	[Fact]
	public void LetBindsItsValueInItsSlotThenEvaluatesItsAction()
	{
		// For every form, the value is computed eagerly by iterating and materializing. Around
		// this step the current temporary output state is saved, set to a fixed value and
		// restored. The value is then stored in slot 3 before the action's method of the same name
		// runs.
		string listing = ListingCompilerService.compile(let(nodes, EvaluationMode.EAGER, 1), Expression.EVALUATE_METHOD | Expression.ITERATE_METHOD | Expression.PROCESS_METHOD);
		foreach (string shape in new[] { "evaluateItem", "iterate", "process" })
		{
			Listing.inOrder(Listing.method(listing, shape), "DUP", "DUP", "INVOKEINTERFACE net/sf/saxon/expr/XPathContext.getTemporaryOutputState ()I", "SWAP",
				"SIPUSH 206", "XPathContext.setTemporaryOutputState (I)V", "Expression.iterate", "SequenceIterator.materialize", "ASTORE",
				"XPathContext.setTemporaryOutputState (I)V", "ICONST_3", "XPathContext.setLocalVariable (ILnet/sf/saxon/om/Sequence;)V", "Expression." + shape);
		}
	}

	/// <summary>
	/// "tail" gives a TailExpression over nodes with 3. "block" joins three variables of
	/// cardinality many, optional and one. Any other kind gives a node variable, which gets a
	/// grounded or strided posture unless the kind is "var".
	/// </summary>
	private static Expression sequenceFor(string kind)
	{
		switch (kind)
		{
			case "tail": return new TailExpression(nodes, 3);
			case "block": return new Block(nodes, Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_ONE, 1), Listing.variable(AnyNodeTest.getInstance(), StaticProperty.EXACTLY_ONE, 2));
			default:
				Expression expression = Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);
				if (kind != "var")
				{
					expression.setExtraProperty(Streamability.POSTURE_AND_SWEEP, new PostureAndSweep(kind == "grounded" ? Posture.GROUNDED : Posture.STRIDED));
				}
				return expression;
		}
	}

	/// <summary>
	/// Each row lists what must appear between the output state being set and setLocalVariable. For
	/// LAZY_TAIL with 3 and a grounded value of 5 items, the code calls subsequence(2, 5 - 3 + 1),
	/// which yields items 3 to 5. An IntegerRange instead gets 2 added to its start. The same mode,
	/// or a reference count, can also switch between Closure and MemoClosure. For example,
	/// MEMO_CLOSURE uses Closure with one reference and MemoClosure with two.
	/// </summary>
	[Theory]
	[InlineData(EvaluationMode.MEMO_CLOSURE, 1, "var", new[] { "NEW net/sf/saxon/value/Closure", "Closure.<init> ()V", "DUP", "CHECKCAST com/weldelia/ee/bytecode/CompiledExpression",
		"DUP_X1", "Closure.setExpression", "XPathContext.newContext", "DUP_X1", "Closure.setSavedXPathContext", "Closure.saveContext", "ALOAD" })]
	[InlineData(EvaluationMode.MEMO_CLOSURE, 2, "var", new[] { "NEW net/sf/saxon/value/MemoClosure", "Closure.setExpression", "Closure.saveContext" })]
	[InlineData(EvaluationMode.SHARED_APPEND, 1, "var", new[] { "NEW net/sf/saxon/value/MemoClosure", "Closure.saveContext" })]
	[InlineData(EvaluationMode.SHARED_APPEND, 10000, "var", new[] { "CHECKCAST net/sf/saxon/expr/VariableReference", "SIPUSH 10000",
		"INVOKESTATIC net/sf/saxon/value/Closure.make (Lnet/sf/saxon/expr/Expression;Lnet/sf/saxon/expr/XPathContext;I)Lnet/sf/saxon/om/Sequence;" })]
	[InlineData(EvaluationMode.CLOSURE, 1, "var", new[] { "NEW net/sf/saxon/value/Closure", "Closure.setExpression", "Closure.saveContext" })]
	[InlineData(EvaluationMode.LAZY_TAIL, 1, "tail", new[] { "Expression.iterate", "SequenceIterator.materialize", "INSTANCEOF net/sf/saxon/value/MemoClosure",
		"Sequence.materialize", "INSTANCEOF net/sf/saxon/value/IntegerRange", "IntegerRange.getStart ()J", "LDC 2L", "LADD", "IntegerRange.getEnd ()J",
		"LCMP", "IFNE", "Int64Value.makeIntegerValue (J)", "LCMP", "IFLT", "EmptySequence.getInstance", "IntegerRange.<init> (JJ)V",
		"INSTANCEOF net/sf/saxon/om/GroundedValue", "GroundedValue.getLength ()I", "ICONST_3", "ISUB", "ICONST_1", "IADD", "ICONST_2", "SWAP",
		"GroundedValue.subsequence (II)", "GroundedValue.reduce", "XPathContext.getConfiguration", "BIPUSH 10",
		"Configuration.makeClosure (Lnet/sf/saxon/expr/Expression;ILnet/sf/saxon/expr/XPathContext;)Lnet/sf/saxon/om/Sequence;", "INSTANCEOF net/sf/saxon/value/Closure",
		"IFEQ", "Closure.setExpression", "Closure.setSavedXPathContext", "Closure.saveContext", "CHECKCAST net/sf/saxon/om/Sequence" })]
	[InlineData(EvaluationMode.SINGLETON_CLOSURE, 1, "var", new[] { "NEW net/sf/saxon/value/SingletonClosure", "CHECKCAST com/weldelia/ee/bytecode/CompiledExpression",
		"SingletonClosure.<init> (Lnet/sf/saxon/expr/Expression;Lnet/sf/saxon/expr/XPathContext;)V" })]
	[InlineData(EvaluationMode.UNREAD_VARIABLE, 1, "var", new[] { "EmptySequence.getInstance", "CHECKCAST net/sf/saxon/om/Sequence", "ASTORE" })]
	[InlineData(EvaluationMode.MAYBE_REUSABLE_CLOSURE, 1, "var", new[] { "VariableReference.evaluateVariable", "DUP", "INSTANCEOF net/sf/saxon/value/Closure", "IFEQ",
		"CHECKCAST net/sf/saxon/value/Closure", "Closure.iterate", "SequenceIterator.materialize" })]
	[InlineData(EvaluationMode.EVALUATE_SINGLETON_CLOSURE, 1, "var", new[] { "Expression.evaluateItem", "DUP", "IFNONNULL", "POP", "EmptySequence.getInstance" })]
	[InlineData(EvaluationMode.LAZY_SEQUENCE, 1, "var", new[] { "NEW net/sf/saxon/value/LazySequence", "DUP", "Expression.iterate",
		"LazySequence.<init> (Lnet/sf/saxon/om/SequenceIterator;)V", "ASTORE" })]
	[InlineData(EvaluationMode.ITERATE_AND_MATERIALIZE, 1, "var", new[] { "Expression.iterate", "SequenceIterator.materialize" })]
	[InlineData(EvaluationMode.UNDECIDED, 10000, "var", new[] { "Expression.iterate", "INVOKESTATIC com/weldelia/ee/optim/SearchableValue.makeSearchableValue" })]
	[InlineData(EvaluationMode.MAKE_APPEND_EXPRESSION, 1, "var", new[] { "Controller.allocateSequenceOutputter", "Expression.process", "SequenceCollector.close",
		"SequenceCollector.getSequence ()Lnet/sf/saxon/om/GroundedValue;" })]
	[InlineData(EvaluationMode.MAKE_CHAIN_EXPRESSION, 1, "block", new[] { "NEW net/sf/saxon/om/Chain", "NEW java/util/ArrayList", "ICONST_3", "ArrayList.<init> (I)V",
		"Expression.iterate", "SequenceIterator.materialize", "INVOKEINTERFACE java/util/List.add (Ljava/lang/Object;)Z", "POP",
		"Expression.evaluateItem", "IFNULL", "INSTANCEOF net/sf/saxon/om/GroundedValue", "NEW net/sf/saxon/om/ZeroOrOne", "DUP2", "SWAP", "ZeroOrOne.<init>", "List.add", "POP", "GOTO", "POP", "POP",
		"Expression.evaluateItem", "INSTANCEOF net/sf/saxon/om/GroundedValue", "NEW net/sf/saxon/om/ZeroOrOne", "List.add", "Chain.<init> (Ljava/util/List;)V" })]
	[InlineData(EvaluationMode.INDEXED_VARIABLE, 1, "var", new[] { "Expression.iterate", "SearchableValue.makeSearchableValue" })]
	[InlineData(EvaluationMode.ASCENDING_RANGE_EVALUATED, 1, "var", new[] { "Expression.iterate", "SequenceExtent.makeSequenceExtent" })]
	[InlineData(EvaluationMode.ASCENDING_RANGE_EVALUATED, 1, "grounded", new[] { "Expression.iterate", "SequenceExtent.makeSequenceExtent" })]
	[InlineData(EvaluationMode.ASCENDING_RANGE_EVALUATED, 1, "strided", new[] { "CHECKCAST net/sf/saxon/value/EmptySequence", "ASTORE" })]
	public void EachEvaluationModeBindsTheValueItsOwnWay(EvaluationMode mode, int referenceCount, string kind, string[] expected)
	{
		// Only evaluateItem is compiled and cut out, since the binding step does not depend on the
		// form.
		string listing = Listing.method(ListingCompilerService.compile(let(sequenceFor(kind), mode, referenceCount), Expression.EVALUATE_METHOD), "evaluateItem");
		// Bracketing the expected fragments with "SIPUSH 206" and setLocalVariable makes a row
		// pass only if its fragments fall inside the binding step. For ASCENDING_RANGE_EVALUATED,
		// this shows that a strided posture stores an empty sequence while the other two kinds
		// iterate.
		string[] around = new string[expected.Length + 2];
		around[0] = "SIPUSH 206";
		expected.CopyTo(around, 1);
		around[around.Length - 1] = "XPathContext.setLocalVariable";
		Listing.inOrder(listing, around);
	}

	[Fact]
	public void AValueOfAnUnknownModeCannotBeCompiledNorWhatHoldsIt()
	{
		// For STREAMING_ARGUMENT, compileToByteCode returns null both for the let and for a Copy
		// whose content is that let. The failure therefore reaches the enclosing expression as
		// well.
		LetExpression unknown = let(nodes, EvaluationMode.STREAMING_ARGUMENT, 1);
		Assert.Null(new ListingCompilerService().compileToByteCode(unknown, "let", Expression.ITERATE_METHOD));
		Copy copy = new Copy(AnyNodeTest.getInstance(), unknown, true, true, null, Validation.STRIP, new PackageData(HostLanguage.XSLT));
		Assert.Null(new ListingCompilerService().compileToByteCode(copy, "copy", Expression.PROCESS_METHOD));
	}
}
