/*
 * Generates JVM bytecode, through the ASM-based Generator, that evaluates an XPath filter
 * expression and leaves one SequenceIterator on the operand stack. compileToIterator is the entry
 * point. On its first path the predicate is evaluated once, inline: a numeric value is used as a
 * position and any other value by its effective boolean value. On its other path it builds a
 * subclass of CompiledFilterIterator, cached per predicate, whose generated matches() method tests
 * each item using compileToBoolean, compileSingletonPredicate or compileGeneralPredicate and the
 * compileXxxCheck helpers they call. The class holds no fields: every method works through the
 * generator, labels and local slots of the method the CompilerService currently reports.
 */
using com.weldelia.ee.bytecode.iter;
using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using java.lang;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.trans;
using net.sf.saxon.tree.iter;
using net.sf.saxon.type;
using net.sf.saxon.value;
using org.objectweb.asm;
using org.objectweb.asm.commons;
using AsmType = org.objectweb.asm.Type;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// Compile a filter expression<br />
	/// </summary>
	public class FilterExpressionCompiler
		: ToIteratorCompiler
	{
		/// <summary>
		/// Emits the node arm of the effective-boolean-value test used on compileToIterator's
		/// inline path. The type's relationship to any-node picks the code. A type that is always a
		/// node stores true and jumps to resume. A type that may be a node tests the item with
		/// instanceof NodeInfo. A disjoint type emits nothing.
		/// </summary>
		private void compileNodeCheck2(CompilerService compiler, Generator generator, TypeHierarchy typeHierarchy, ItemType requiredType, LabelInfo resume, int resultVar, int itemVar)
		{
			Affinity affinity = typeHierarchy.relationship(requiredType, AnyNodeTest.getInstance());
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			// The nextcheck label is created up front but placed only in the maybe-node case,
			// right after the code, so a non-node continues with the next check.
			LabelInfo labelInfo = currentMethod.newLabel("nextcheck");
			if (affinity == Affinity.SAME_TYPE || affinity == Affinity.SUBSUMED_BY)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): node exists");
				generator.push(true);
				generator.storeLocal(resultVar);
				generator.goTo(resume);
			}
			else if (affinity != Affinity.DISJOINT)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): test node existence");
				generator.loadLocal(itemVar);
				generator.ifNotInstance(ClassLiteral<NodeInfo>.Value, labelInfo);
				generator.push(true);
				generator.storeLocal(resultVar);
				generator.goTo(resume);
				currentMethod.placeLabel(labelInfo);
			}
		}

		/// <summary>
		/// Boolean arm for the inline path: stores getBooleanValue() of the item into resultVar and
		/// jumps to resume. With incrementVar set, the item came from an iterator that may hold
		/// more, so next() is called once more. A null return reaches resume. A second item instead
		/// passes a message to ExpressionTool.ebvError, since a sequence of two or more items
		/// starting with a boolean has no effective boolean value.
		/// </summary>
		private void compileBooleanCheck2(
			CompilerService compiler,
			Generator generator,
			TypeHierarchy typeHierarchy,
			ItemType requiredType,
			LabelInfo resume,
			bool incrementVar,
			int iteratorVar,
			int resultVar,
			int itemVar)
		{
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			Affinity affinity = typeHierarchy.relationship(requiredType, BuiltInAtomicType.BOOLEAN);
			if (affinity != Affinity.DISJOINT)
			{
				LabelInfo labelInfo = null;
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): test boolean value2");
				// A type that is always boolean needs no runtime instanceof. Otherwise, items that
				// are not BooleanValue skip to the label placed at the end of this block, leaving
				// resultVar untouched for the following check.
				if (affinity == Affinity.SAME_TYPE || affinity == Affinity.SUBSUMED_BY)
				{
					generator.loadLocal(itemVar);
					generator.checkClass(ClassLiteral<BooleanValue>.Value);
					generator.invokeInstanceMethod(ClassLiteral<BooleanValue>.Value, "getBooleanValue", new Class[0]);
					generator.storeLocal(resultVar);
				}
				else
				{
					labelInfo = currentMethod.newLabel("notBoolean_compileBooleanCheck2");
					generator.loadLocal(itemVar);
					generator.ifNotInstance(ClassLiteral<BooleanValue>.Value, labelInfo);
					generator.loadLocal(itemVar);
					generator.checkClass(ClassLiteral<BooleanValue>.Value);
					generator.invokeInstanceMethod(ClassLiteral<BooleanValue>.Value, "getBooleanValue", new Class[0]);
					generator.storeLocal(resultVar);
				}
				if (incrementVar)
				{
					generator.loadLocal(iteratorVar);
					generator.checkClass(ClassLiteral<SequenceIterator>.Value);
					generator.invokeInstanceMethod(ClassLiteral<SequenceIterator>.Value, "next", new Class[0]);
					generator.ifNull(resume.label());
					generator.push("sequence of two or more items starting with a boolean value");
					generator.invokeStaticMethod(ClassLiteral<ExpressionTool>.Value, "ebvError", new Class[] { ClassLiteral<string>.Value });
				}
				// Reached once the value is stored, and with incrementVar once the extra next()
				// found nothing; it skips the remaining checks.
				generator.goTo(resume);
				if (labelInfo != null)
				{
					currentMethod.placeLabel(labelInfo);
				}
			}
		}

		/// <summary>
		/// String arm for the inline path: a string's effective boolean value is true unless it has
		/// zero length, so isZeroLength() is negated into resultVar. For example "" stores false
		/// and "a" stores true. The incrementVar handling matches compileBooleanCheck2: one more
		/// next() must return null, or ebvError is called.
		/// </summary>
		private void compileStringCheck2(
			CompilerService compiler,
			Generator generator,
			TypeHierarchy typeHierarchy,
			ItemType requiredType,
			LabelInfo resume,
			bool incrementVar,
			int iteratorVar,
			int resultVar,
			int itemVar)
		{
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			Affinity affinity = typeHierarchy.relationship(requiredType, BuiltInAtomicType.STRING);
			if (affinity != Affinity.DISJOINT)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate: test string value");
				LabelInfo labelInfo = null;
				if (affinity != Affinity.SAME_TYPE && affinity != Affinity.SUBSUMED_BY)
				{
					labelInfo = currentMethod.newLabel("notString_compileStringCheck2");
					generator.loadLocal(itemVar);
					generator.instanceOf(AsmType.getType(ClassLiteral<StringValue>.Value));
					// instanceof leaves 1 or 0; comparing EQ against zero jumps past the string
					// code when the item is not a StringValue.
					generator.ifZCmp(GeneratorAdapter.EQ, labelInfo.label());
				}
				generator.loadLocal(itemVar);
				generator.checkClass(ClassLiteral<StringValue>.Value);
				generator.invokeInstanceMethod(ClassLiteral<StringValue>.Value, "isZeroLength", new Class[0]);
				generator.not();
				generator.storeLocal(resultVar);
				if (incrementVar)
				{
					generator.loadLocal(iteratorVar);
					generator.invokeInstanceMethod(ClassLiteral<SequenceIterator>.Value, "next", new Class[0]);
					generator.ifNull(resume.label());
					generator.push("sequence of two or more items starting with a string value");
					generator.invokeStaticMethod(ClassLiteral<ExpressionTool>.Value, "ebvError", new Class[] { ClassLiteral<string>.Value });
				}
				generator.goTo(resume);
				if (labelInfo != null)
				{
					currentMethod.placeLabel(labelInfo);
				}
			}
		}

		/// <exception cref="CannotCompileException" />
		private Class makeFilterIteratorClass(CompilerService compiler, Expression predicate)
		{
			// Builds a class extending CompiledFilterIterator whose matches() returns the
			// predicate's result for the current item. checkMaxClassesLimit is called before any
			// bytecode for the new class is written.
			compiler.checkMaxClassesLimit();
			ClassWriter classWriter = new ClassWriter(compiler.getFlags());
			// The name is a fixed prefix plus the number from getUniqueNumber. The same string is
			// used in visit, pushNewClassInfo and makeClass, so these three must stay in step.
			string text = "gen_CompiledFilterIterator_" +
						  CompilerService.getUniqueNumber();
			ClassVisitor classVisitor = compiler.makeAnnotatedTraceClassVisitor(classWriter, text);
			// The predicate's system id becomes the class's source-file attribute.
			classVisitor.visitSource(predicate.getLocation().getSystemId(), null);
			// Public class at class-file version 1.5, with CompiledFilterIterator (given as a
			// slash-separated internal name) as superclass and no interfaces.
			classVisitor.visit(
				Opcodes.V1_5,
				Opcodes.ACC_PUBLIC,
				text,
				null,
				"com/weldelia/ee/bytecode/iter/CompiledFilterIterator",
				new string[0]);
			compiler.pushNewClassInfo(
				text,
				ClassLiteral<CompiledFilterIterator>.Value,
				classWriter);
			// The no-argument constructor only calls the superclass constructor; compileToIterator
			// relies on it when it creates instances with Class.newInstance().
			Method method = Method.getMethod("void <init> ()");
			Generator generator = new Generator(Opcodes.ACC_PUBLIC, method, false, classVisitor);
			generator.loadThis();
			generator.invokeConstructor(
				AsmType.getType(ClassLiteral<CompiledFilterIterator>.Value),
				method);
			generator.returnValue();
			generator.endMethod();
			// matches() has no parameters, so the context cannot arrive as an argument. contextVar
			// is a new XPathContext slot handed to pushNewMethodInfo for this method.
			method = Method.getMethod("boolean matches()");
			generator = new Generator(Opcodes.ACC_PUBLIC, method, true, classVisitor);
			int contextVar = generator.newLocal(ClassLiteral<XPathContext>.Value);
			compiler.pushNewMethodInfo(
				generator,
				false,
				contextVar,
				-1);
			ExpressionCompiler.visitLineNumber(
				compiler,
				generator,
				predicate);
			// The context value is read from the filterContext field declared on
			// CompiledFilterIterator and pushed just before initNewMethod runs for the new method.
			generator.loadThis();
			generator.getField(
				AsmType.getType(ClassLiteral<CompiledFilterIterator>.Value),
				"filterContext",
				AsmType.getType(ClassLiteral<XPathContext>.Value));
			compiler.initNewMethod(generator, false);
			TypeHierarchy typeHierarchy = compiler
				.getConfiguration()
				.getTypeHierarchy();
			ItemType itemType = predicate.getItemType();
			// Picks the compilation by static type and cardinality. Exactly one boolean item is
			// compiled straight to a boolean. At most one item of another type goes through
			// compileSingletonPredicate. Possibly many items go through compileGeneralPredicate.
			// Each path leaves one boolean on the stack for returnValue.
			if (predicate.getCardinality() == StaticProperty.EXACTLY_ONE &&
				typeHierarchy.isSubType(itemType, BuiltInAtomicType.BOOLEAN))
			{
				compiler.compileToBoolean(predicate);
			}
			else if (!
				Cardinality.allowsMany(
					predicate.getCardinality()))
			{
				compileSingletonPredicate(
					compiler,
					predicate);
			}
			else
			{
				compileGeneralPredicate(
					compiler,
					predicate);
			}
			generator.showMessage(compiler, "FilterExpression-itr-test1");
			generator.returnValue();
			// Any exception while ending the method is reported as CannotCompileException for this
			// predicate.
			try
			{
				generator.endMethod();
			}
			catch (Exception)
			{
				throw new CannotCompileException(predicate);
			}
			// The method info is popped before the class is ended, matching the pushNewMethodInfo
			// above.
			compiler.popCurrentMethodInfo();
			classVisitor.visitEnd();
			// verify is given a description carrying the predicate's line number and the debug
			// flag; makeClass then turns the written bytes into the returned Class.
			ExpressionCompiler.verify(
				classWriter,
				"Filter expression at line " + predicate.getLocation().getLineNumber(),
				compiler.isDebugByteCode());
			return compiler.makeClass(
				classWriter,
				text
			);
		}

		/// <exception cref="CannotCompileException" />
		private void compileSingletonPredicate(
			CompilerService compiler,
			Expression predicate)
		{
			// Leaves on the stack the result for a predicate yielding at most one item. The item
			// goes to itemVar. The checks run in order: boolean, numeric, string, node. Each check
			// that accepts the item jumps to end with resultVar set. An item none accepts falls
			// into the error label, which raises FORG0006.
			Generator currentGenerator = compiler.getCurrentGenerator();
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			TypeHierarchy typeHierarchy = compiler
				.getConfiguration()
				.getTypeHierarchy();
			ItemType itemType = predicate.getItemType();
			LabelInfo labelInfo = currentMethod.newLabel("end");
			LabelInfo labelInfo2 = currentMethod.newLabel("error");
			ExpressionCompiler.visitAnnotation(compiler, new StringBuilder().append("FilterExpressionCompiler.compileSingletonPredicate(").append(predicate).append(")").toString());
			compiler.compileToItem(predicate);
			// resultVar starts false so that paths leaving without storing a value, such as empty
			// or NaN, return false.
			int resultVar = currentGenerator.newLocal(AsmType.BOOLEAN_TYPE);
			currentGenerator.push(false);
			currentGenerator.storeLocal(resultVar);
			int itemVar = currentMethod.allocateLocal(ClassLiteral<Item>.Value);
			currentGenerator.storeLocal(itemVar);
			// Emitted only when the cardinality allows zero. A null item is the empty sequence,
			// whose effective boolean value is false, so it jumps to end with resultVar still
			// false.
			if (Cardinality.allowsZero(predicate.getCardinality()))
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compileSingletonPredicate(): test if empty");
				Label notEmpty = new Label();
				currentGenerator.loadLocal(itemVar);
				currentGenerator.ifNonNull(notEmpty);
				currentGenerator.goTo(labelInfo);
				currentGenerator.mark(notEmpty);
			}
			compileBooleanCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo, resultVar, itemVar);
			compileNumericCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo, labelInfo, resultVar, itemVar);
			compileStringCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo, resultVar, itemVar);
			// The node check gets the error label as its proceed target. When the type is disjoint
			// from nodes it emits nothing, and control also falls into the error. When the type is
			// always a node, it jumps to end unconditionally.
			compileNodeCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo, labelInfo2, resultVar, itemVar);
			currentMethod.placeLabel(labelInfo2);
			// FORG0006 is raised for items no check accepted, for example an atomic value that is
			// not boolean, numeric or string.
			compiler.generateDynamicError("Effective boolean value is not defined", "FORG0006", predicate.getLocation(), false);
			ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compileSingletonPredicate(): return");
			// All accepting paths join here; loading resultVar leaves the boolean that matches()
			// returns.
			currentMethod.placeLabel(labelInfo);
			currentGenerator.loadLocal(resultVar);
		}

		/// <exception cref="CannotCompileException" />
		private void compileGeneralPredicate(
			CompilerService compiler,
			Expression predicate)
		{
			// Handles predicates that may yield several items, with the first item deciding. A
			// node makes the result true at once, whatever follows. A boolean, number or string
			// sets resultVar and jumps to checkNoMoreItems, where one more next() must return
			// null; otherwise control falls into the FORG0006 error. For example ("a", "b") stores
			// true for "a", then finds "b" and raises the error. An empty sequence jumps to end
			// with false.
			Generator currentGenerator = compiler.getCurrentGenerator();
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			TypeHierarchy typeHierarchy = compiler
				.getConfiguration()
				.getTypeHierarchy();
			ItemType itemType = predicate.getItemType();
			LabelInfo labelInfo = currentMethod.newLabel("end");
			LabelInfo labelInfo2 = currentMethod.newLabel("checkNoMoreItems");
			LabelInfo labelInfo3 = currentMethod.newLabel("error");
			ExpressionCompiler.visitAnnotation(compiler, new StringBuilder().append("FilterExpressionCompiler.compileGeneralPredicate(").append(predicate.toString()).append(")").toString());
			compiler.compileToIterator(predicate);
			int iteratorVar = currentMethod.allocateLocal(ClassLiteral<SequenceIterator>.Value);
			currentGenerator.storeLocal(iteratorVar);
			int resultVar = currentGenerator.newLocal(AsmType.BOOLEAN_TYPE);
			currentGenerator.push(false);
			currentGenerator.storeLocal(resultVar);
			currentGenerator.loadLocal(iteratorVar);
			// For an empty iterator next() gives null, which the emptiness test below relies on.
			currentGenerator.invokeInstanceMethod(ClassLiteral<SequenceIterator>.Value, "next", new Class[0]);
			int itemVar = currentMethod.allocateLocal(ClassLiteral<Item>.Value);
			currentGenerator.storeLocal(itemVar);
			if (Cardinality.allowsZero(predicate.getCardinality()))
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compileGeneralPredicate(): test if empty");
				LabelInfo labelInfo4 = currentMethod.newLabel("notEmptySequence");
				currentGenerator.loadLocal(itemVar);
				currentGenerator.ifNonNull(labelInfo4.label());
				currentGenerator.goTo(labelInfo);
				currentMethod.placeLabel(labelInfo4);
			}
			compileBooleanCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo2, resultVar, itemVar);
			// Numeric results leave through checkNoMoreItems, passed as numberToZero, so a
			// sequence of two numbers is rejected like other atomic values. Nodes use end as
			// resume and skip the extra-item check.
			compileNumericCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo, labelInfo2, resultVar, itemVar);
			compileStringCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo2, resultVar, itemVar);
			compileNodeCheck(compiler, currentGenerator, typeHierarchy, itemType, labelInfo, labelInfo3, resultVar, itemVar);
			currentMethod.placeLabel(labelInfo2);
			ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compileGeneralPredicate(): check no more items");
			currentGenerator.loadLocal(iteratorVar);
			currentGenerator.invokeInstanceMethod(ClassLiteral<SequenceIterator>.Value, "next", new Class[0]);
			currentGenerator.ifNull(labelInfo.label());
			currentMethod.placeLabel(labelInfo3);
			compiler.generateDynamicError("Effective boolean value is not defined", "FORG0006", predicate.getLocation(), false);
			currentMethod.placeLabel(labelInfo);
			currentGenerator.loadLocal(resultVar);
			// The item and iterator slots are returned to currentMethod only after the result is
			// loaded.
			currentMethod.releaseLocal(itemVar);
			currentMethod.releaseLocal(iteratorVar);
		}

		/// <summary>
		/// Boolean arm used by matches(): stores the item's boolean value in resultVar and jumps to
		/// resume. It never looks at further items; compileGeneralPredicate does that at its
		/// checkNoMoreItems label.
		/// </summary>
		private void compileBooleanCheck(
			CompilerService compiler,
			Generator generator,
			TypeHierarchy typeHierarchy,
			ItemType requiredType,
			LabelInfo resume,
			int resultVar,
			int itemVar)
		{
			Affinity affinity = typeHierarchy.relationship(requiredType, BuiltInAtomicType.BOOLEAN);
			if (affinity != Affinity.DISJOINT)
			{
				Label notBoolean = null;
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): test boolean value");
				if (affinity != Affinity.SAME_TYPE && affinity != Affinity.SUBSUMED_BY)
				{
					notBoolean = new Label();
					generator.loadLocal(itemVar);
					generator.instanceOf(AsmType.getType(ClassLiteral<BooleanValue>.Value));
					generator.ifZCmp(GeneratorAdapter.EQ, notBoolean);
				}
				generator.loadLocal(itemVar);
				generator.checkClass(ClassLiteral<BooleanValue>.Value);
				generator.invokeInstanceMethod(ClassLiteral<BooleanValue>.Value, "getBooleanValue", new Class[0]);
				generator.storeLocal(resultVar);
				generator.goTo(resume);
				if (notBoolean != null)
				{
					generator.mark(notBoolean);
				}
			}
		}

		/// <summary>
		/// Numeric arm used by matches(): a numeric predicate is positional and is true only when
		/// the value equals the context position. The position comes from the context's current
		/// FocusIterator and is compared with NumericValue.compareTo, where 0 means equal. For
		/// example, value 3 stores true at position 3 and false at position 2. Every numeric
		/// outcome, NaN included, leaves through numberToZero.
		/// </summary>
		private void compileNumericCheck(
			CompilerService compiler,
			Generator generator,
			TypeHierarchy typeHierarchy,
			ItemType requiredType,
			LabelInfo resume,
			LabelInfo numberToZero,
			int resultVar,
			int itemVar)
		{
			Affinity affinity = typeHierarchy.relationship(
				requiredType, NumericType.getInstance());
			GeneratedMethodInfo currentMethod = compiler
				.getCurrentMethod();
			LabelInfo labelInfo = currentMethod.newLabel(
				"isZeroLab");
			if (affinity != Affinity.DISJOINT)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): test numeric value");
				LabelInfo labelInfo2 = null;
				if (affinity != Affinity.SAME_TYPE && affinity != Affinity.SUBSUMED_BY)
				{
					labelInfo2 = currentMethod.newLabel(
						"notNumeric");
					generator.loadLocal(itemVar);
					generator.instanceOf(AsmType.getType(ClassLiteral<NumericValue>.Value));
					generator.ifFalse(labelInfo2);
				}
				// NaN can occur only when the type may be float or double. NaN equals no position,
				// so it jumps out with resultVar still holding the false that both callers store
				// first.
				if (typeHierarchy.relationship(requiredType, BuiltInAtomicType.FLOAT) != Affinity.DISJOINT ||
					typeHierarchy.relationship(requiredType, BuiltInAtomicType.DOUBLE) != Affinity.DISJOINT)
				{
					ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): test for NaN");
					generator.loadLocal(itemVar);
					generator.checkClass(ClassLiteral<AtomicValue>.Value);
					generator.invokeInstanceMethod(ClassLiteral<AtomicValue>.Value, "isNaN", new Class[0]);
					Label notNaN = new Label();
					generator.ifZCmp(GeneratorAdapter.EQ, notNaN);
					generator.goTo(numberToZero);
					generator.mark(notNaN);
				}
				generator.loadLocal(itemVar);
				generator.checkClass(ClassLiteral<NumericValue>.Value);
				compiler.generateGetContext();
				generator.invokeInstanceMethod(ClassLiteral<XPathContext>.Value, "getCurrentIterator", new Class[0]);
				generator.invokeInstanceMethod(ClassLiteral<FocusIterator>.Value, "position", new Class[0]);
				// The int position is widened to long to match the compareTo(long) overload
				// invoked next.
				generator.cast(AsmType.INT_TYPE, AsmType.LONG_TYPE);
				generator.invokeInstanceMethod(
					ClassLiteral<NumericValue>.Value,
					"compareTo",
					new Class[] { Long.TYPE });
				// A zero result jumps to isZeroLab, which stores true; any other result stores
				// false.
				generator.ifZCmp(GeneratorAdapter.EQ, labelInfo.label());
				generator.push(false);
				generator.storeLocal(resultVar);
				generator.goTo(numberToZero);
				currentMethod.placeLabel(labelInfo);
				generator.push(true);
				generator.storeLocal(resultVar);
				generator.goTo(numberToZero);
				if (labelInfo2 != null)
				{
					currentMethod.placeLabel(labelInfo2);
				}
			}
		}

		/// <summary>
		/// String arm used by matches(): stores true for a non-empty string and false for a
		/// zero-length one, then jumps to resume. An item that may not be a string skips to the
		/// notString label placed at the end.
		/// </summary>
		private void compileStringCheck(
			CompilerService compiler,
			Generator generator,
			TypeHierarchy typeHierarchy,
			ItemType requiredType,
			LabelInfo resume,
			int resultVar,
			int itemVar)
		{
			Affinity affinity = typeHierarchy.relationship(requiredType, BuiltInAtomicType.STRING);
			if (affinity != Affinity.DISJOINT)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate: test string value");
				Label notString = null;
				if (affinity != Affinity.SAME_TYPE && affinity != Affinity.SUBSUMED_BY)
				{
					notString = new Label();
					generator.loadLocal(itemVar);
					generator.instanceOf(AsmType.getType(ClassLiteral<StringValue>.Value));
					generator.ifZCmp(GeneratorAdapter.EQ, notString);
				}
				generator.loadLocal(itemVar);
				generator.checkClass(ClassLiteral<StringValue>.Value);
				generator.invokeInstanceMethod(ClassLiteral<StringValue>.Value, "isZeroLength", new Class[0]);
				generator.not();
				generator.storeLocal(resultVar);
				generator.goTo(resume);
				if (notString != null)
				{
					generator.mark(notString);
				}
			}
		}

		/// <summary>
		/// Node arm used by matches(): a node makes the result true. For a type that may or may not
		/// be a node, a non-node jumps to proceed, which both callers point at their FORG0006 error
		/// because the other checks have already run. A disjoint type emits nothing, and control
		/// falls through.
		/// </summary>
		private void compileNodeCheck(
			CompilerService compiler,
			Generator generator,
			TypeHierarchy typeHierarchy,
			ItemType requiredType,
			LabelInfo resume,
			LabelInfo proceed,
			int resultVar,
			int itemVar)
		{
			Affinity affinity = typeHierarchy.relationship(requiredType, AnyNodeTest.getInstance());
			if (affinity == Affinity.SAME_TYPE || affinity == Affinity.SUBSUMED_BY)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): node exists");
				generator.push(true);
				generator.storeLocal(resultVar);
				generator.goTo(resume);
			}
			else if (affinity != Affinity.DISJOINT)
			{
				ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler.compilePredicate(): test node existence");
				generator.loadLocal(itemVar);
				generator.instanceOf(AsmType.getType(ClassLiteral<NodeInfo>.Value));
				generator.ifZCmp(GeneratorAdapter.EQ, proceed.label());
				generator.push(true);
				generator.storeLocal(resultVar);
				generator.goTo(resume);
			}
		}

		/// <summary>
		/// Holds no state; every method fetches the generator and current method from the
		/// CompilerService it is given.
		/// </summary>
		public FilterExpressionCompiler()
		{
		}

		/// <exception cref="T:com.weldelia.ee.bytecode.util.CannotCompileException" />
		public override void compileToIterator(CompilerService compiler, Expression expression)
		{
			// Compiles the whole filter so that exactly one SequenceIterator is on the stack at
			// endFilterExp. Paths that reach endFilterExp by a jump already hold an iterator.
			// Early returns push EmptyIterator themselves. Paths jumping to emptyIterLab get
			// EmptyIterator pushed there before falling through to the end.
			FilterExpression filterExpression = (FilterExpression)expression;
			Expression selectExpression = filterExpression.getSelectExpression();
			Expression actionExpression = filterExpression.getActionExpression();
			Generator currentGenerator = compiler.getCurrentGenerator();
			TypeHierarchy typeHierarchy = compiler.getConfiguration().getTypeHierarchy();
			ExpressionCompiler.visitLineNumber(compiler, currentGenerator, expression);
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();

			ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler-Itr");
			currentMethod.newLabel("phaseTwoLab");
			LabelInfo labelInfo = currentMethod.newLabel("endFilterExp");
			LabelInfo labelInfo2 = currentMethod.newLabel("notNullLab");
			LabelInfo labelInfo3 = currentMethod.newLabel("emptyIterLab");
			// itemVar holds the predicate's first item, iteratorVar the predicate's iterator when
			// it may yield many, and positionVar the 1-based position chosen by a numeric
			// predicate.
			int itemVar = currentGenerator.newLocal(ClassLiteral<Item>.Value);
			int iteratorVar = currentGenerator.newLocal(ClassLiteral<SequenceIterator>.Value);
			int positionVar = currentGenerator.newLocal(Integer.TYPE);
			currentGenerator.newLocal(java.lang.Boolean.TYPE);
			// iteratorStored becomes 1 only when iteratorVar really holds the predicate's
			// iterator; the Check2 helpers are asked to call next() on it only then.
			int iteratorStored = 0;
			LabelInfo labelInfo4 = null;
			// On this path the predicate is evaluated once, before the select expression, instead
			// of once per item as in the else branch.
			if (filterExpression.isIndependentFilter())
			{
				if (actionExpression is Literal)
				{
					GroundedValue value = ((Literal)actionExpression).getValue();
					// A single numeric literal is a position. Its string value is parsed as an
					// int, so a value such as 1.5 fails to parse and yields the empty iterator. So
					// does any position outside 1 to int.MaxValue - 1, for example 0 or -2.
					if (value.getLength() == 1 && value is NumericValue)
					{
						int position;
						try
						{
							position = Integer.parseInt(value.getStringValue());
						}
						catch (NumberFormatException)
						{
							currentGenerator.invokeStaticMethod(ClassLiteral<EmptyIterator>.Value, "emptyIterator", new Class[0]);
							return;
						}
						if (position > 0 &&
							position < int.MaxValue)
						{
							currentGenerator.push(position);
							currentGenerator.storeLocal(positionVar);
							if (selectExpression is Literal)
							{
								throw new CannotCompileException();
							}
							if (selectExpression is
								VariableReference)
							{
								// A variable's value is tested for MemoClosure at run time. A
								// MemoClosure is indexed with itemAt(position - 1) directly; any
								// other value is materialized first. itemAt is zero-based, so
								// position 2 becomes index 1. A null item means the sequence is
								// shorter than the position, so its copy is popped and control
								// goes to emptyIterLab.
								VariableReferenceCompiler.genEvaluateVariable(compiler,
									currentGenerator, (VariableReference)selectExpression);
								// The duplicate is consumed by the instanceof test, leaving the
								// value for whichever branch runs.
								currentGenerator.dup();
								LabelInfo labelInfo5 = currentMethod.newLabel("notMemoLab1");
								currentGenerator.ifNotInstance(ClassLiteral<MemoClosure>.Value, labelInfo5);
								currentGenerator.checkClass(ClassLiteral<MemoClosure>.Value);
								currentGenerator.loadLocal(positionVar);
								currentGenerator.push(1);
								currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<MemoClosure>.Value,
									"itemAt",
									new Class[] { Integer.TYPE });
								LabelInfo labelInfo6 = currentMethod.newLabel("nullItem2_FilterExpr");
								// The item is duplicated so that one copy can be null-tested and
								// the other iterated; the null path pops the leftover copy.
								currentGenerator.dup();
								currentGenerator.ifNull(labelInfo6.label());
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<Sequence>.Value,
									"iterate",
									new Class[0]);
								currentGenerator.goTo(labelInfo);
								currentMethod.placeLabel(labelInfo5);
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<Sequence>.Value,
									"materialize",
									new Class[0]);
								currentGenerator.loadLocal(positionVar);
								currentGenerator.push(1);
								currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<GroundedValue>.Value,
									"itemAt",
									new Class[] { Integer.TYPE });
								currentGenerator.dup();
								currentGenerator.ifNull(labelInfo6.label());
								currentGenerator.invokeStaticMethod(
									ClassLiteral<SingletonIterator>.Value,
									"makeIterator",
									new Class[] { ClassLiteral<Item>.Value });
								currentGenerator.goTo(labelInfo);
								currentMethod.placeLabel(labelInfo6);
								currentGenerator.pop();
								currentGenerator.goTo(labelInfo3);
							}
							else
							{
								// Any other select is compiled to an iterator. A GroundedIterator
								// is materialized and indexed directly. Other iterators go to
								// SubsequenceIterator.make with the position pushed twice, as
								// lower and upper bound; position 4 gives the range 4 to 4.
								compiler.compileToIterator(selectExpression);
								currentGenerator.dup();
								LabelInfo labelInfo7 = currentMethod.newLabel("notGroundLab");
								currentGenerator.ifNotInstance(ClassLiteral<GroundedIterator>.Value, labelInfo7);
								currentGenerator.checkClass(ClassLiteral<GroundedIterator>.Value);
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<GroundedIterator>.Value,
									"materialize",
									new Class[0]);
								currentGenerator.loadLocal(positionVar);
								currentGenerator.push(1);
								currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<GroundedValue>.Value,
									"itemAt",
									new Class[] { Integer.TYPE });
								currentGenerator.dup();
								LabelInfo labelInfo8 = currentMethod.newLabel("gitemNullCheck_FilerExpr");
								currentGenerator.ifNull(labelInfo8.label());
								currentGenerator.invokeInstanceMethod(
									ClassLiteral<Item>.Value,
									"iterate",
									new Class[0]);
								currentGenerator.goTo(labelInfo);
								currentMethod.placeLabel(labelInfo8);
								currentGenerator.pop();
								currentGenerator.invokeStaticMethod(
									ClassLiteral<EmptyIterator>.Value,
									"emptyIterator",
									new Class[0]);
								currentGenerator.goTo(labelInfo);
								currentMethod.placeLabel(labelInfo7);
								currentGenerator.loadLocal(positionVar);
								currentGenerator.dup();
								currentGenerator.invokeStaticMethod(
									ClassLiteral<SubsequenceIterator>.Value,
									"make",
									new Class[] { ClassLiteral<SequenceIterator>.Value, Integer.TYPE, Integer.TYPE });
								currentMethod.placeLabel(labelInfo);
								// This branch places endFilterExp itself and returns, so the
								// empty-iterator code at the end of the method is never emitted
								// for it. For that reason its null case pushes EmptyIterator
								// inline.
								return;
							}
						}
						else
						{
							currentGenerator.invokeStaticMethod(ClassLiteral<EmptyIterator>.Value, "emptyIterator", new Class[0]);
							return;
						}
					}
					else
					{
						// Any other literal is reduced to its effective boolean value at compile
						// time. True compiles the select unfiltered; false gives the empty
						// iterator. A value with no effective boolean value raises XPathException
						// and also gives the empty iterator.
						try
						{
							if (value.effectiveBooleanValue())
							{
								compiler.compileToIterator(selectExpression);
							}
							else
							{
								currentGenerator.invokeStaticMethod(ClassLiteral<EmptyIterator>.Value, "emptyIterator", new Class[0]);
								return;
							}
						}
						catch (XPathException)
						{
							currentGenerator.invokeStaticMethod(ClassLiteral<EmptyIterator>.Value, "emptyIterator", new Class[0]);
							return;
						}
					}
				}
				else
				{
					// A non-literal predicate is evaluated at run time: as a single item when it
					// yields at most one, otherwise as an iterator whose first item is read with
					// next(). A null first item means an empty predicate, which is false, so
					// EmptyIterator goes to the end. Otherwise execution continues at notNullLab
					// with the item in itemVar.
					ExpressionCompiler.visitAnnotation(compiler, "FilterExpressionCompiler-Itr2");
					if (!Cardinality.allowsMany(
						actionExpression.getCardinality()))
					{
						compiler.compileToItem(actionExpression);
						if (!Cardinality.allowsZero(actionExpression.getCardinality()))
						{
							// When exactly one item is guaranteed, the null test is skipped.
							currentGenerator.storeLocal(itemVar);
						}
						else
						{
							currentGenerator.dup();
							currentGenerator.storeLocal(itemVar);
							currentGenerator.ifNonNull(labelInfo2.label());
							currentGenerator.invokeStaticMethod(
								ClassLiteral<EmptyIterator>.Value, "emptyIterator", new Class[0]);
							currentGenerator.goTo(labelInfo);
							iteratorStored = 0;
						}
					}
					else
					{
						compiler.compileToIterator(actionExpression);
						currentGenerator.dup();
						// Keeping the iterator lets later code call next() again to detect a
						// second item.
						currentGenerator.storeLocal(iteratorVar);
						iteratorStored = 1;
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<SequenceIterator>.Value,
							"next",
							new Class[0]);
						currentGenerator.dup();
						currentGenerator.storeLocal(itemVar);
						currentGenerator.ifNonNull(labelInfo2.label());
						currentGenerator.invokeStaticMethod(
							ClassLiteral<EmptyIterator>.Value, "emptyIterator", new Class[0]);
						currentGenerator.goTo(labelInfo);
					}
					currentMethod.placeLabel(
						labelInfo2);
				}
				// A numeric predicate value is used as a position. If the type may also be
				// non-numeric, non-numeric items skip to notNumericLab and take the
				// effective-boolean-value checks instead.
				Affinity affinity = typeHierarchy.relationship(
					actionExpression.getItemType(), NumericType.getInstance());
				if (affinity != Affinity.DISJOINT)
				{
					if (affinity != Affinity.SAME_TYPE && affinity != Affinity.SUBSUMED_BY)
					{
						labelInfo4 = currentMethod.newLabel("notNumericLab");
						currentGenerator.loadLocal(itemVar);
						currentGenerator.ifNotInstance(ClassLiteral<NumericValue>.Value, labelInfo4);
					}
					// A numeric first item followed by another item has no effective boolean
					// value, so ebvError is called. pushNull then leaves one reference on the
					// stack at endFilterExp, matching every other path that joins there.
					if (Cardinality.allowsMany(
						actionExpression.getCardinality()))
					{
						LabelInfo labelInfo9 = currentMethod.newLabel("singleSeqLab");
						currentGenerator.loadLocal(iteratorVar);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<SequenceIterator>.Value,
							"next",
							new Class[0]);
						currentGenerator.ifNull(labelInfo9.label());
						currentGenerator.push(
							"sequence of two or more items starting with a numeric value");
						currentGenerator.invokeStaticMethod(
							ClassLiteral<ExpressionTool>.Value,
							"ebvError",
							new Class[] { ClassLiteral<string>.Value });
						currentGenerator.pushNull();
						currentGenerator.goTo(labelInfo);
						currentMethod.placeLabel(
							labelInfo9);
					}
					Affinity affinity2 = typeHierarchy.relationship(
						actionExpression.getItemType(), BuiltInAtomicType.INTEGER);
					// Unless the type is always integer, a number with a fractional part, such as
					// 2.5, matches no position and goes to emptyIterLab.
					if (affinity2 != Affinity.SAME_TYPE && affinity2 != Affinity.SUBSUMED_BY)
					{
						currentGenerator.loadLocal(itemVar);
						currentGenerator.checkClass(ClassLiteral<NumericValue>.Value);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<NumericValue>.Value,
							"isWholeNumber",
							new Class[0]);
						currentGenerator.ifFalse(labelInfo3);
					}
					currentGenerator.loadLocal(itemVar);
					currentGenerator.checkClass(ClassLiteral<NumericValue>.Value);
					currentGenerator.invokeInstanceMethod(
						ClassLiteral<NumericValue>.Value,
						"asSubscript",
						new Class[0]);
					// The int from asSubscript is stored as the position; zero or less, as from 0
					// or -1, matches nothing and goes to emptyIterLab.
					currentGenerator.storeLocal(positionVar);
					currentGenerator.loadLocal(positionVar);
					currentGenerator.ifZCmp(GeneratorAdapter.LE, labelInfo3.label());
					// Indexing mirrors the literal-position code, but with a run-time position. A
					// MemoClosure goes through SequenceTool.itemAt and other values are
					// materialized first. The index is position - 1, and a null item leads to
					// emptyIterLab.
					if (selectExpression is VariableReference)
					{
						VariableReferenceCompiler.genEvaluateVariable(compiler,
							currentGenerator,
							(VariableReference)selectExpression);
						currentGenerator.dup();
						LabelInfo labelInfo10 = currentMethod.newLabel("notMemoLab");
						currentGenerator.ifNotInstance(ClassLiteral<MemoClosure>.Value, labelInfo10);
						currentGenerator.checkClass(ClassLiteral<MemoClosure>.Value);
						currentGenerator.loadLocal(positionVar);
						currentGenerator.push(1);
						currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
						currentGenerator.invokeStaticMethod(
							ClassLiteral<SequenceTool>.Value,
							"itemAt",
							new Class[] { ClassLiteral<Sequence>.Value, Integer.TYPE });
						currentGenerator.dup();
						LabelInfo labelInfo11 = currentMethod.newLabel("itemNullCheck_FilerExpr");
						currentGenerator.ifNull(labelInfo11.label());
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<Item>.Value,
							"iterate",
							new Class[0]);
						currentGenerator.goTo(labelInfo);
						currentMethod.placeLabel(labelInfo11);
						currentGenerator.pop();
						currentGenerator.goTo(labelInfo3);
						currentMethod.placeLabel(labelInfo10);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<Sequence>.Value,
							"materialize",
							new Class[0]);
						currentGenerator.loadLocal(positionVar);
						currentGenerator.push(1);
						currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<GroundedValue>.Value,
							"itemAt",
							new Class[] { Integer.TYPE });
						currentGenerator.dup();
						LabelInfo labelInfo12 = currentMethod.newLabel(
							"itemIsNull");
						currentGenerator.ifNull(labelInfo12.label());
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<Item>.Value,
							"iterate",
							new Class[0]);
						currentGenerator.goTo(labelInfo);
						currentMethod.placeLabel(
							labelInfo12);
						currentGenerator.pop();
						currentGenerator.goTo(labelInfo3);
					}
					else if (selectExpression is Literal)
					{
						// A literal select value is allocated as a static and indexed with
						// itemAt(position - 1); a null result means the position is out of range.
						ExpressionCompiler.allocateStatic(
							compiler,
							((Literal)selectExpression).getValue());
						currentGenerator.loadLocal(positionVar);
						currentGenerator.push(1);
						currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<GroundedValue>.Value,
							"itemAt",
							new Class[] { Integer.TYPE });
						currentGenerator.dup();
						LabelInfo labelInfo13 = currentMethod.newLabel(
							"itemNullCheck2_FilerExpr");
						currentGenerator.ifNull(labelInfo13.label());
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<Item>.Value,
							"iterate",
							new Class[0]);
						currentGenerator.goTo(labelInfo);
						currentMethod.placeLabel(
							labelInfo13);
						currentGenerator.pop();
						currentGenerator.goTo(labelInfo3);
					}
					else
					{
						// For other selects, the iterator's getProperties set is checked for
						// GROUNDED. A grounded iterator is materialized and indexed. Otherwise
						// SubsequenceIterator.make takes the position as both bounds.
						compiler.compileToIterator(selectExpression);
						currentGenerator.dup();
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<SequenceIterator>.Value,
							"getProperties",
							new Class[0]);
						ExpressionCompiler.allocateStatic(
							compiler,
							SequenceIterator.Property.GROUNDED);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<java.util.EnumSet>.Value,
							"contains",
							new Class[] { ClassLiteral<object>.Value });
						LabelInfo labelInfo14 = currentMethod.newLabel(
							"notGrounded");
						currentGenerator.ifFalse(labelInfo14);
						currentGenerator.checkClass(ClassLiteral<GroundedIterator>.Value);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<GroundedIterator>.Value,
							"materialize",
							new Class[0]);
						currentGenerator.checkClass(ClassLiteral<GroundedValue>.Value);
						currentGenerator.loadLocal(positionVar);
						currentGenerator.push(1);
						currentGenerator.math(GeneratorAdapter.SUB, AsmType.INT_TYPE);
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<GroundedValue>.Value,
							"itemAt",
							new Class[] { Integer.TYPE });
						currentGenerator.dup();
						LabelInfo labelInfo15 = currentMethod.newLabel(
							"itemNullCheck3_FilerExpr");
						currentGenerator.ifNull(labelInfo15.label());
						currentGenerator.invokeInstanceMethod(
							ClassLiteral<Item>.Value,
							"iterate",
							new Class[0]);
						currentGenerator.goTo(labelInfo);
						currentMethod.placeLabel(
							labelInfo15);
						currentGenerator.pop();
						currentGenerator.goTo(labelInfo3);
						currentGenerator.goTo(labelInfo);
						currentMethod.placeLabel(
							labelInfo14);
						currentGenerator.loadLocal(positionVar);
						currentGenerator.dup();
						currentGenerator.invokeStaticMethod(
							ClassLiteral<SubsequenceIterator>.Value,
							"make",
							new Class[] { ClassLiteral<SequenceIterator>.Value, Integer.TYPE, Integer.TYPE });
						currentGenerator.goTo(labelInfo);
					}
				}
				// Non-numeric items of a possibly numeric type arrive here from notNumericLab and
				// join the effective-boolean-value checks.
				if (labelInfo4 != null)
				{
					currentMethod.placeLabel(
						labelInfo4);
				}
				// booleanVar starts false and is set by whichever Check2 helper accepts the item.
				// The checks run node, boolean, string, and each jumps to endofChecks_FilterExpr
				// once it has decided.
				int booleanVar = currentGenerator.newLocal(AsmType.BOOLEAN_TYPE);
				currentGenerator.push(false);
				currentGenerator.storeLocal(booleanVar);
				LabelInfo resume = currentMethod.newLabel(
					"endofChecks_FilterExpr");
				ItemType itemType2 = actionExpression.getItemType();
				currentMethod.newLabel("boolCheck");
				compileNodeCheck2(
					compiler,
					currentGenerator,
					typeHierarchy,
					itemType2,
					resume,
					booleanVar,
					itemVar);
				// Extra-item detection is requested only when the predicate may yield many items
				// and its iterator was stored in iteratorVar.
				compileBooleanCheck2(
					compiler,
					currentGenerator,
					typeHierarchy,
					itemType2,
					resume,
					Cardinality.allowsMany(
						actionExpression.getCardinality()) && iteratorStored != 0,
					iteratorVar,
					booleanVar,
					itemVar);
				compileStringCheck2(
					compiler,
					currentGenerator,
					typeHierarchy,
					itemType2,
					resume,
					Cardinality.allowsMany(
						actionExpression.getCardinality()) && iteratorStored != 0,
					iteratorVar,
					booleanVar,
					itemVar);
				// Reached only when the item is none of node, boolean or string; ebvError is
				// called with this message.
				currentGenerator.push(
					"sequence starting with an atomic value other than a boolean, number, or string");
				currentGenerator.invokeStaticMethod(
					ClassLiteral<ExpressionTool>.Value,
					"ebvError",
					new Class[] { ClassLiteral<string>.Value });
				currentMethod.placeLabel(
					resume);
				// A false effective boolean value removes every item via emptyIterLab. A true one
				// returns the select expression unfiltered; a predicate whose value is the string
				// "yes" keeps every selected item.
				currentGenerator.loadLocal(booleanVar);
				currentGenerator.ifFalse(labelInfo3);
				compiler.compileToIterator(selectExpression);
				currentGenerator.goTo(labelInfo);
				currentMethod.releaseLocal(
					iteratorVar);
				currentMethod.releaseLocal(
					booleanVar);
			}
			else
			{
				// Here the predicate is tested per item. The generated CompiledFilterIterator
				// subclass is looked up by expression and built only when none is recorded, so
				// later compilations of the same predicate get the recorded class.
				Class @class = compiler.getCompiledClass(actionExpression);
				if (@class == null)
				{
					@class = makeFilterIteratorClass(compiler, actionExpression);
					compiler.setCompiledClass(actionExpression, @class);
				}
				// At run time the stored Class is instantiated with newInstance and duplicated.
				// setSequence consumes one copy together with the select iterator and the current
				// context. The copy left on the stack is the resulting iterator.
				ExpressionCompiler.allocateStatic(compiler, @class);
				currentGenerator.invokeInstanceMethod(
					ClassLiteral<Class>.Value,
					"newInstance",
					new Class[0]);
				currentGenerator.checkClass(ClassLiteral<CompiledFilterIterator>.Value);
				currentGenerator.dup();
				compiler.compileToIterator(selectExpression);
				currentGenerator.checkClass(ClassLiteral<SequenceIterator>.Value);
				compiler.generateGetContext();
				currentGenerator.invokeInstanceMethod(
					ClassLiteral<CompiledFilterIterator>.Value,
					"setSequence",
					new Class[] { ClassLiteral<SequenceIterator>.Value, ClassLiteral<XPathContext>.Value });
				currentGenerator.goTo(labelInfo);
			}
			// Shared exit for empty results: jumps land here, push EmptyIterator, and fall through
			// to endFilterExp, where each path has one iterator on the stack.
			currentMethod.placeLabel(
				labelInfo3);
			currentGenerator.invokeStaticMethod(
				ClassLiteral<EmptyIterator>.Value,
				"emptyIterator",
				new Class[0]);
			currentMethod.placeLabel(
				labelInfo);
		}
	}
}
