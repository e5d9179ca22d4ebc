/*
 * Compiles small expression trees to bytecode through ListingCompilerService or CompilerService,
 * then checks the text listings with Listing.inOrder on instruction fragments, with Listing.count
 * and with Assert.DoesNotContain. Listing.variable builds each operand for a chosen static item
 * type and cardinality, so each test controls what the compiler may assume. Most tests request
 * method shapes by combining Expression method flags. Others drive one compiler step between
 * beginMethod and endMethod, whose result is the listing of that body. One test reads the
 * generated classes' statics arrays by reflection.
 */
using System.Text.RegularExpressions;
using com.weldelia.ee.bytecode;
using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.flwor;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.parser;
using net.sf.saxon.expr.sort;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Xunit;

public class BytecodeCoreTests
{
	/// <summary>
	/// Three shape flags without ITERATE_METHOD, so the first test can require that no iterate
	/// method appears in the listing.
	/// </summary>
	private const int ALL_BUT_ITERATE = Expression.EVALUATE_METHOD | Expression.PROCESS_METHOD | Expression.EFFECTIVE_BOOLEAN_VALUE;

	[Fact]
	public void EachRequestedMethodIsGeneratedAndAnExpressionWithoutCompilerIsEvaluatedByTheHost()
	{
		string listing = ListingCompilerService.compile(Listing.variable(AnyItemType.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE), ALL_BUT_ITERATE);
		// The variable reference has no compiler of its own here, so each requested shape casts
		// the operand to VariableReference and calls the host Expression method of the same shape,
		// then returns that method's result.
		Listing.inOrder(listing,
			"method evaluateItem (Lnet/sf/saxon/expr/XPathContext;)Lnet/sf/saxon/om/Item;",
			"CHECKCAST net/sf/saxon/expr/VariableReference", "INVOKEVIRTUAL net/sf/saxon/expr/Expression.evaluateItem (Lnet/sf/saxon/expr/XPathContext;)Lnet/sf/saxon/om/Item;", "ARETURN",
			"method process (Lnet/sf/saxon/event/Outputter;Lnet/sf/saxon/expr/XPathContext;)V",
			"INVOKEVIRTUAL net/sf/saxon/expr/Expression.process (Lnet/sf/saxon/event/Outputter;Lnet/sf/saxon/expr/XPathContext;)V", "RETURN",
			"method effectiveBooleanValue (Lnet/sf/saxon/expr/XPathContext;)Z",
			"INVOKEVIRTUAL net/sf/saxon/expr/Expression.effectiveBooleanValue (Lnet/sf/saxon/expr/XPathContext;)Z", "IRETURN");
		// Three shapes are requested, yet four entries beginning "  method " are expected, so the
		// listing holds one method besides them; an extra shape such as iterate would break this
		// count as well as the check below.
		Assert.Equal(4, Listing.count(listing, "  method "));
		Assert.DoesNotContain("iterate", listing);
	}

	[Fact]
	public void LinesAndDebuggingAnnotationsGoIntoTheCode()
	{
		Configuration configuration = new Configuration();
		// With DEBUG_BYTE_CODE set, the listing is expected to carry a LINENUMBER for the
		// expression's location, LDC/POP markers naming the compiler step and a println of
		// "created closure" to System.err.
		configuration.setConfigurationProperty(Feature.DEBUG_BYTE_CODE, true);
		ListingCompilerService compiler = new ListingCompilerService(HostLanguage.XQUERY, configuration);
		Expression tail = new TailExpression(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE), 2);
		// The LAZY_TAIL evaluator keeps the bound value from being computed in line, which is why
		// the listing expects a call to Configuration.makeClosure.
		LetExpression let = new LetExpression(1, tail, Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE, 1), new Evaluator(EvaluationMode.LAZY_TAIL), 1);
		let.setLocation(new Loc("let.xq", 12));
		Assert.NotNull(compiler.compileToByteCode(let, "debug", Expression.EVALUATE_METHOD));
		Listing.inOrder(string.Join("\n", compiler.listings), "method evaluateItem", "L0", "LINENUMBER 12 L0", "LDC \"LetExpressionCompiler - compileToItem\"", "POP",
			"Configuration.makeClosure", "GETSTATIC java/lang/System.err Ljava/io/PrintStream;", "LDC \"created closure\"", "INVOKEVIRTUAL java/io/PrintStream.println (Ljava/lang/String;)V");
		// The static helper compiles the same let without this configuration, and its listing must
		// hold no string constant at all, so the markers and the println text come only from the
		// debug feature.
		Assert.DoesNotContain("LDC \"", ListingCompilerService.compile(let, Expression.EVALUATE_METHOD));
	}

	/// <summary>The static value at the index that the listing loads before casting it to the type.</summary>
	private static object loadedStatic(java.lang.Class generated, string listing, string type)
	{
		// Finds a load such as "GETSTATIC x.statics [Ljava/lang/Object; ICONST_2 AALOAD CHECKCAST
		// java/lang/Class" and captures 2 as the index; the trailing newline makes the cast type
		// match the whole operand, and only a one-digit ICONST index is recognised.
		Match load = Regex.Match(listing, @"GETSTATIC \S+\.statics \S+\s+ICONST_(\d)\s+AALOAD\s+CHECKCAST " + Regex.Escape(type) + "\n");
		Assert.True(load.Success, "no static of type " + type + " in\n" + listing);
		// statics is static, so the field is read with a null receiver, and the captured index
		// selects the element.
		return ((object[])generated.getField("statics").get(null))[int.Parse(load.Groups[1].Value)];
	}

	[Fact]
	public void TheGeneratedClassHoldsTheStaticValuesItsCodeLoads()
	{
		ListingCompilerService compiler = new ListingCompilerService();
		Expression predicate = new FilterLetTests.FocusPredicate(BuiltInAtomicType.BOOLEAN, StaticProperty.EXACTLY_ONE);
		CompiledExpression compiled = compiler.compileToByteCode(new FilterExpression(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE), predicate), "run", Expression.ITERATE_METHOD);
		// The outer class's listing is second in compiler.listings and the filter iterator's is
		// first; the outer statics hold the iterator class, whose generated name must start with
		// gen_CompiledFilterIterator_.
		java.lang.Class iterator = (java.lang.Class)loadedStatic(compiled.getGeneratedClass(), compiler.listings[1], "java/lang/Class");
		Assert.StartsWith("gen_CompiledFilterIterator_", iterator.getName());
		// Assert.Same requires the iterator's statics to hold the very predicate object passed in,
		// not an equal one.
		Assert.Same(predicate, loadedStatic(iterator, compiler.listings[0], "FilterLetTests$FocusPredicate"));
	}

	[Fact]
	public void NoClassIsGeneratedPastTheConfiguredLimit()
	{
		Configuration configuration = new Configuration();
		// With a limit of one class, the second request yields null rather than an exception, so
		// callers must be ready to fall back to the host evaluator.
		configuration.setConfigurationProperty(Feature.MAX_COMPILED_CLASSES, 1);
		CompilerService compiler = new CompilerService(configuration, HostLanguage.XSLT);
		Expression expression = Listing.variable(AnyItemType.getInstance(), StaticProperty.EXACTLY_ONE);
		Assert.NotNull(compiler.compileToByteCode(expression, "first", Expression.ITERATE_METHOD));
		Assert.Null(compiler.compileToByteCode(expression, "second", Expression.ITERATE_METHOD));
	}

	[Fact]
	public void FlworPullsEachClauseInOrderAndPushesThemFromLastToFirst()
	{
		java.util.List clauses = new java.util.ArrayList();
		clauses.add(new ForClause(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE)));
		clauses.add(new LetClause(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.EXACTLY_ONE)));
		FLWORExpression flwor = new FLWORExpression(clauses, Listing.variable(AnyNodeTest.getInstance(), StaticProperty.EXACTLY_ONE));
		string listing = ListingCompilerService.compile(flwor, Expression.ITERATE_METHOD | Expression.PROCESS_METHOD);
		// The pull shape starts from SingularityPull and wraps the for clause, then the let, in
		// order; the push shape starts from ReturnClausePush and wraps from the last clause back
		// to the first, so the for clause receives the first tuple, which processTuple sends
		// before close.
		Listing.inOrder(listing,
			"method iterate", "NEW net/sf/saxon/expr/flwor/ReturnClauseIterator", "INVOKESPECIAL net/sf/saxon/expr/flwor/SingularityPull.<init> ()V",
			"CHECKCAST net/sf/saxon/expr/flwor/ForClause", "INVOKEVIRTUAL net/sf/saxon/expr/flwor/Clause.getPullStream",
			"CHECKCAST net/sf/saxon/expr/flwor/LetClause", "INVOKEVIRTUAL net/sf/saxon/expr/flwor/Clause.getPullStream",
			"CHECKCAST net/sf/saxon/expr/flwor/FLWORExpression", "INVOKESPECIAL net/sf/saxon/expr/flwor/ReturnClauseIterator.<init>",
			"method process", "NEW net/sf/saxon/expr/flwor/ReturnClausePush", "INVOKESPECIAL net/sf/saxon/expr/flwor/ReturnClausePush.<init> (Lnet/sf/saxon/event/Outputter;Lnet/sf/saxon/expr/Expression;)V",
			"CHECKCAST net/sf/saxon/expr/flwor/LetClause", "INVOKEVIRTUAL net/sf/saxon/expr/flwor/Clause.getPushStream",
			"CHECKCAST net/sf/saxon/expr/flwor/ForClause", "INVOKEVIRTUAL net/sf/saxon/expr/flwor/Clause.getPushStream",
			"INVOKEVIRTUAL net/sf/saxon/expr/flwor/TuplePush.processTuple", "INVOKEVIRTUAL net/sf/saxon/expr/flwor/TuplePush.close ()V");
	}

	[Fact]
	public void DocumentSorterWrapsTheBaseIteratorWithItsComparer()
	{
		DocumentSorter sorter = new DocumentSorter(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE), LocalOrderComparer.getInstance());
		// DUP keeps the new DocumentOrderIterator for its constructor while the base iterator and
		// the LocalOrderComparer, cast to its class, are pushed as its arguments.
		Listing.inOrder(ListingCompilerService.compile(sorter, Expression.ITERATE_METHOD),
			"NEW net/sf/saxon/expr/sort/DocumentOrderIterator", "DUP", "INVOKEVIRTUAL net/sf/saxon/expr/Expression.iterate",
			"CHECKCAST net/sf/saxon/expr/sort/LocalOrderComparer",
			"INVOKESPECIAL net/sf/saxon/expr/sort/DocumentOrderIterator.<init> (Lnet/sf/saxon/om/SequenceIterator;Lnet/sf/saxon/expr/sort/ItemOrderComparer;)V");
	}

	/// <summary>
	/// Both tracers are expected to produce the same enter/child/leave shape.
	/// </summary>
	public static TheoryData<Expression> Tracers = new TheoryData<Expression>
	{
		new TraceExpression(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE)),
		new ComponentTracer(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE)),
	};

	[Theory]
	[MemberData(nameof(Tracers))]
	public void TracingEntersBeforeTheChildAndLeavesAfterIt(Expression tracer)
	{
		string listing = ListingCompilerService.compile(tracer, Expression.EVALUATE_METHOD | Expression.ITERATE_METHOD | Expression.PROCESS_METHOD);
		foreach (string shape in new[] { "evaluateItem", "iterate", "process" })
		{
			// In each shape, an isTracing test guards the call to enter, the child is evaluated
			// through the same shape, and a second isTracing test guards leave, so leave follows
			// the child's result.
			Listing.inOrder(Listing.method(listing, shape),
				"INVOKEVIRTUAL net/sf/saxon/Controller.isTracing ()Z", "IFEQ", "INVOKEVIRTUAL net/sf/saxon/Controller.getTraceListener",
				"INVOKEINTERFACE net/sf/saxon/lib/TraceListener.enter (Lnet/sf/saxon/trace/Traceable;Ljava/util/Map;Lnet/sf/saxon/expr/XPathContext;)V",
				"Expression." + shape,
				"INVOKEVIRTUAL net/sf/saxon/Controller.isTracing ()Z", "IFEQ", "INVOKEINTERFACE net/sf/saxon/lib/TraceListener.leave (Lnet/sf/saxon/trace/Traceable;)V");
		}
	}

	[Fact]
	public void TracingAnythingButATracerCannotBeCompiled()
	{
		ListingCompilerService compiler = new ListingCompilerService();
		compiler.beginMethod();
		// beginMethod gives the compiler a current method to emit into; a Literal is not a tracer,
		// so the trace compiler must refuse it with CannotCompileException.
		Assert.Throws<CannotCompileException>(() => new TraceExpressionCompiler().compileToIterator(compiler, new Literal(BooleanValue.TRUE)));
	}

	[Fact]
	public void AnIteratorGivesItsFirstItemAndPushesEachItem()
	{
		DocumentSorter sorter = new DocumentSorter(Listing.variable(AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE), LocalOrderComparer.getInstance());
		string listing = ListingCompilerService.compile(sorter, Expression.EVALUATE_METHOD | Expression.PROCESS_METHOD);
		// evaluateItem takes the first item with one next call. In process, DUP keeps the item for
		// the IFNULL test; at the end of the sequence the jump to L1 leaves one null behind, and
		// POP discards it.
		Listing.inOrder(listing,
			"method evaluateItem", "DocumentOrderIterator.<init>", "INVOKEINTERFACE net/sf/saxon/om/SequenceIterator.next ()Lnet/sf/saxon/om/Item;", "ARETURN",
			"method process", "DocumentOrderIterator.<init>", "ASTORE", "L0", "INVOKEINTERFACE net/sf/saxon/om/SequenceIterator.next", "DUP", "IFNULL L1",
			"SWAP", "INVOKEVIRTUAL net/sf/saxon/event/Outputter.append (Lnet/sf/saxon/om/Item;Lnet/sf/saxon/s9api/Location;I)V", "GOTO L0", "L1", "POP");
	}

	[Theory]
	[InlineData("boolean", StaticProperty.EXACTLY_ONE, new[] { "BooleanValue.getBooleanValue" }, new[] { "NumericValue", "StringValue", "NodeInfo", "IFNONNULL" }, 1)]
	[InlineData("boolean", StaticProperty.ALLOWS_ZERO_OR_MORE, new[] { "IFNONNULL", "BooleanValue.getBooleanValue" }, new[] { "NumericValue" }, 2)]
	[InlineData("double", StaticProperty.EXACTLY_ONE, new[] { "AtomicValue.isNaN ()Z", "NumericValue.compareTo (J)I" }, new[] { "value/BooleanValue" }, 1)]
	[InlineData("integer", StaticProperty.EXACTLY_ONE, new[] { "NumericValue.compareTo (J)I" }, new[] { "isNaN" }, 1)]
	[InlineData("string", StaticProperty.EXACTLY_ONE, new[] { "StringValue.isZeroLength ()Z", "ICONST_1", "IXOR" }, new[] { "NumericValue" }, 1)]
	[InlineData("node", StaticProperty.ALLOWS_ONE_OR_MORE, new string[0], new[] { "INSTANCEOF" }, 1)]
	[InlineData("item", StaticProperty.EXACTLY_ONE, new[] { "INSTANCEOF net/sf/saxon/value/BooleanValue", "INSTANCEOF net/sf/saxon/value/NumericValue", "INSTANCEOF net/sf/saxon/value/StringValue", "INSTANCEOF net/sf/saxon/om/NodeInfo" }, new string[0], 1)]
	public void EffectiveBooleanValueTestsOnlyWhatTheStaticTypeAllows(string type, int cardinality, string[] present, string[] absent, int nextCalls)
	{
		ItemType itemType = type == "boolean" ? BuiltInAtomicType.BOOLEAN : type == "double" ? BuiltInAtomicType.DOUBLE : type == "integer" ? BuiltInAtomicType.INTEGER :
			type == "string" ? BuiltInAtomicType.STRING : type == "node" ? (ItemType)AnyNodeTest.getInstance() : AnyItemType.getInstance();
		// The DocumentSorter passes on the operand's static type and cardinality, so the effective
		// boolean value code can drop tests that type rules out: for xs:integer exactly one, only
		// compareTo against zero is expected, while xs:double adds isNaN, since NaN counts as
		// false.
		string listing = ListingCompilerService.compile(new DocumentSorter(Listing.variable(itemType, cardinality), LocalOrderComparer.getInstance()), Expression.EFFECTIVE_BOOLEAN_VALUE);
		Listing.inOrder(listing, present);
		foreach (string fragment in absent)
		{
			Assert.DoesNotContain(fragment, listing);
		}
		// A single next call serves when the first item settles the result, as for exactly one
		// item or for a node first; for boolean zero-or-more, IFNONNULL handles the empty case and
		// a second next checks that no further item follows.
		Assert.Equal(nextCalls, Listing.count(listing, "SequenceIterator.next"));
		// Every case, even a node sequence, still expects code that throws FORG0006 before the
		// final IRETURN.
		Listing.inOrder(listing, "LDC \"FORG0006\"", "ATHROW", "IRETURN");
	}

	/// <summary>A minimal string compiler, as a caller of the library writes one: the string value of the item.</summary>
	private sealed class StringValueCompiler : ToStringCompiler
	{
		/// <summary>
		/// Emits the string value of one item, or onEmpty's code when the item is null; the
		/// inherited shapes tested below wrap this result with StringValue.makeStringValue.
		/// </summary>
		public override void compileToPrimitive(CompilerService compiler, Expression expression, java.lang.Class requiredType, OnEmpty onEmpty)
		{
			Generator generator = compiler.getCurrentGenerator();
			LabelInfo present = compiler.getCurrentMethod().newLabel("present");
			LabelInfo done = compiler.getCurrentMethod().newLabel("done");
			compiler.compileToItem(expression);
			// IFNONNULL consumes one copy, so the DUP keeps the item for getStringValueCS; on the
			// empty path the leftover null is left for onEmpty.generate to deal with.
			generator.dup();
			generator.ifNonNull(present.label());
			onEmpty.generate(generator);
			generator.goTo(done);
			compiler.getCurrentMethod().placeLabel(present);
			generator.invokeInstanceMethod(ClassLiteral<Item>.Value, "getStringValueCS");
			compiler.getCurrentMethod().placeLabel(done);
		}
	}

	[Fact]
	public void AStringThatMayBeEmptyBecomesNullWhenEmpty()
	{
		ListingCompilerService compiler = new ListingCompilerService();
		Generator generator = compiler.beginMethod();
		new StringValueCompiler().compileToItem(compiler, Listing.variable(BuiltInAtomicType.STRING, StaticProperty.ALLOWS_ZERO_OR_ONE));
		// For zero-or-one, the empty path pops the null and jumps to the branch that pushes
		// ACONST_NULL, so an empty operand gives null rather than an empty StringValue; the
		// present path makes the StringValue and jumps past that branch.
		Listing.inOrder(compiler.endMethod(generator),
			"IFNONNULL L0", "POP", "GOTO L1", "L0", "Item.getStringValueCS", "INVOKESTATIC net/sf/saxon/value/StringValue.makeStringValue (Ljava/lang/CharSequence;)Lnet/sf/saxon/value/StringValue;",
			"GOTO L3", "L1", "ACONST_NULL", "L3");
	}

	[Fact]
	public void AnItemGivesItsIteratorPushAndBooleanShapes()
	{
		ListingCompilerService compiler = new ListingCompilerService();
		Generator generator = compiler.beginMethod();
		Expression expression = Listing.variable(BuiltInAtomicType.STRING, StaticProperty.EXACTLY_ONE);
		StringValueCompiler stringCompiler = new StringValueCompiler();
		// All three shapes go into one method body, so the listing is expected to show them in
		// call order, each starting from makeStringValue.
		stringCompiler.compileToIterator(compiler, expression);
		stringCompiler.compileToPush(compiler, expression);
		stringCompiler.compileToBoolean(compiler, expression);
		Listing.inOrder(compiler.endMethod(generator),
			"StringValue.makeStringValue", "INVOKESTATIC net/sf/saxon/tree/iter/SingletonIterator.makeIterator (Lnet/sf/saxon/om/Item;)Lnet/sf/saxon/om/SequenceIterator;",
			"StringValue.makeStringValue", "DUP", "IFNULL", "SWAP", "Outputter.append", "GOTO", "POP",
			"StringValue.makeStringValue", "INVOKESTATIC net/sf/saxon/expr/parser/ExpressionTool.effectiveBooleanValue (Lnet/sf/saxon/om/Item;)Z");
	}

	[Fact]
	public void AStringThatCannotBeEmptyIsMadeWithoutANullPath()
	{
		ListingCompilerService compiler = new ListingCompilerService();
		Generator generator = compiler.beginMethod();
		// EXACTLY_ONE lets the compiler omit the empty branch, so no ACONST_NULL may appear.
		new StringValueCompiler().compileToItem(compiler, Listing.variable(BuiltInAtomicType.STRING, StaticProperty.EXACTLY_ONE));
		string listing = compiler.endMethod(generator);
		Listing.inOrder(listing, "Item.getStringValueCS", "StringValue.makeStringValue");
		Assert.DoesNotContain("ACONST_NULL", listing);
	}
}
