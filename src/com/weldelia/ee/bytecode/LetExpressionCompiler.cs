/*
 * Generates bytecode for a let expression by turning the bound sequence into a runtime value,
 * storing it in the context's local-variable slot for the let, and then compiling the action as an
 * item, a push or an iterator. The strategy for the bound value comes from the evaluator's
 * evaluation mode. compileCommonExpr does the per-mode work and leaves the value on the operand
 * stack, and it uses makeClosure for the closure modes. The three compileTo methods share the same
 * opening sequence. It saves the context's temporary output state, sets it to 206 while the bound
 * value is computed, and restores it before the variable slot is set.
 */
using System;
using System.Runtime.CompilerServices;

using com.weldelia.ee.bytecode.util;

using Expression = net.sf.saxon.expr.Expression;
using EvaluationMode = net.sf.saxon.expr.EvaluationMode;
using LetExpression = net.sf.saxon.expr.LetExpression;
using TailExpression = net.sf.saxon.expr.TailExpression;
using VariableReference = net.sf.saxon.expr.VariableReference;
using Operand = net.sf.saxon.expr.Operand;
using Block = net.sf.saxon.expr.instruct.Block;
using Cardinality = net.sf.saxon.value.Cardinality;

namespace com.weldelia.ee.bytecode
{

	/// <summary>
	/// Compiler for let expressions.
	/// </summary>

	public class LetExpressionCompiler : ToIteratorCompiler
	{
		/// <summary>
		/// Aliases for the ASM GeneratorAdapter codes passed to math and ifCmp below: ADD and SUB
		/// select arithmetic, NE and LT select comparison modes.
		/// </summary>
		private const int OP_ADD = org.objectweb.asm.commons.GeneratorAdapter.ADD;
		private const int OP_SUB = org.objectweb.asm.commons.GeneratorAdapter.SUB;
		private const int CMP_NE = org.objectweb.asm.commons.GeneratorAdapter.NE;
		private const int CMP_LT = org.objectweb.asm.commons.GeneratorAdapter.LT;

		/// <summary>
		/// Compile evaluation of an expression to a value (used when a variable declaration is
		/// compiled). Leaves the value on the stack
		/// </summary>
		/// <param name="compiler">the compiler </param>
		/// <param name="exp">the expression to be evaluated </param>
		/// <param name="evaluationMode">the evaluation mode to be used</param>
		/// <param name="refCount">the number of references to the value that might be made at run-time</param>
		/// <exception cref="CannotCompileException"></exception>

		public static void compileCommonExpr(CompilerService compiler, Expression exp, EvaluationMode evaluationMode, int refCount)
		{
			Generator generator = compiler.getCurrentGenerator();
			GeneratedMethodInfo method = compiler.getCurrentMethod();
			// A line number is recorded once for every mode; some cases record it again just
			// before their own code.
			ExpressionCompiler.visitLineNumber(compiler, generator, exp);
			// The cases leave the computed value on the operand stack, and the callers in this
			// class store it straight into a Sequence local.
			switch (evaluationMode)
			{
				// EAGER evaluates straight to a sequence.
				case EvaluationMode.EAGER:
				{
					compiler.compileToSequence(exp);
					break;
				}
				case EvaluationMode.MEMO_CLOSURE:
				case EvaluationMode.CLOSURE:
				{
					makeClosure(compiler, exp, refCount, generator, method);
					break;
				}
				case EvaluationMode.SHARED_APPEND:
				{
					// A refCount of 1 is passed as 10, so makeClosure takes its MemoClosure branch
					// instead of building a plain Closure; any other count, including 10000,
					// passes through unchanged.
					makeClosure(compiler, exp, refCount != 1 ? refCount : 10, generator, method);
					break;
				}
				case EvaluationMode.LAZY_TAIL:
				{
					// LAZY_TAIL expects a TailExpression over a VariableReference, and other shapes
					// fail these casts. The variable is read eagerly, then the tail is taken
					// according to the value's type.
					TailExpression tail = (TailExpression)exp;
					VariableReference vr = (VariableReference)tail.getBaseExpression();
					// The variable's value is computed in EAGER mode and a copy is kept in memo,
					// so each type test below can reload it; the first ifNotInstance consumes the
					// stack copy.
					compileCommonExpr(compiler, vr, EvaluationMode.EAGER, refCount);
					generator.dup();
					int memo = method.allocateLocal(typeof(net.sf.saxon.om.Sequence));
					generator.storeLocal(memo);
					LabelInfo notMemoLabel = method.newLabel("notMemoLabel");
					LabelInfo notIntRangeLabel = method.newLabel("notIntRangeLabel");
					LabelInfo notGroundedLabel = method.newLabel("notGroundedLabel");
					LabelInfo end_LAZY_TAIL_Label = method.newLabel("end_LAZY_TAIL_Label");
					// A MemoClosure is materialized and memo is overwritten with the result, so
					// the IntegerRange and GroundedValue tests see the materialized value.
					generator.ifNotInstance(typeof(net.sf.saxon.value.MemoClosure), notMemoLabel);
					generator.loadLocal(memo);
					generator.invokeInstanceMethod(typeof(net.sf.saxon.om.Sequence), "materialize");
					generator.storeLocal(memo);
					method.placeLabel(notMemoLabel);
					generator.loadLocal(memo);
					generator.ifNotInstance(typeof(net.sf.saxon.value.IntegerRange), notIntRangeLabel);
					generator.loadLocal(memo);
					generator.checkClass(typeof(net.sf.saxon.value.IntegerRange));
					generator.dup();
					generator.invokeInstanceMethod(typeof(net.sf.saxon.value.IntegerRange), "getStart");
					// The new start is the range's start plus the tail start minus 1, computed as
					// a long; for range 1..10 and tail start 2, start = 1 + 2 - 1 = 2.
					generator.push((long)tail.getStart() - 1);

					generator.math(OP_ADD, org.objectweb.asm.Type.LONG_TYPE);
					int start = method.allocateLocal(typeof(long));
					generator.storeLocal(start);
					// The range object still on the stack from the dup now supplies its end.
					generator.invokeInstanceMethod(typeof(net.sf.saxon.value.IntegerRange), "getEnd");
					int end = method.allocateLocal(typeof(long));
					generator.storeLocal(end);
					LabelInfo notNELabel = method.newLabel("notNELabel");
					generator.loadLocal(start);
					generator.loadLocal(end);
					// Equal start and end give a single integer: range 5..5 with tail start 1
					// gives start 5 = end, so Int64Value 5 is the result.
					generator.ifCmp(org.objectweb.asm.Type.LONG_TYPE, CMP_NE, notNELabel.label());
					generator.loadLocal(end);
					generator.invokeStaticMethod(typeof(net.sf.saxon.value.Int64Value), "makeIntegerValue", typeof(long));
					generator.goTo(end_LAZY_TAIL_Label);
					method.placeLabel(notNELabel);
					generator.loadLocal(start);
					generator.loadLocal(end);
					LabelInfo notGTLabel = method.newLabel("notGTLabel");
					// A start below the end jumps to building a new range; a start above it gives
					// the empty sequence, as for range 1..3 with tail start 5, where 5 > 3.
					generator.ifCmp(org.objectweb.asm.Type.LONG_TYPE, CMP_LT, notGTLabel.label());
					generator.invokeStaticMethod(typeof(net.sf.saxon.value.EmptySequence), "getInstance");
					generator.goTo(end_LAZY_TAIL_Label);
					method.placeLabel(notGTLabel);
					// Builds IntegerRange(start, end); for 1..10 with tail start 2 this is 2..10.
					generator.newInstance(typeof(net.sf.saxon.value.IntegerRange));
					generator.dup();
					generator.loadLocal(start);
					generator.loadLocal(end);
					generator.invokeConstructor(typeof(net.sf.saxon.value.IntegerRange), typeof(long), typeof(long));
					generator.goTo(end_LAZY_TAIL_Label);

					method.releaseLocal(start);
					method.releaseLocal(end);
					generator.goTo(end_LAZY_TAIL_Label);
					method.placeLabel(notIntRangeLabel);
					generator.loadLocal(memo);
					generator.ifNotInstance(typeof(net.sf.saxon.om.GroundedValue), notGroundedLabel);
					generator.loadLocal(memo);
					generator.checkClass(typeof(net.sf.saxon.om.GroundedValue));
					generator.dup();
					// Computes the count length - start + 1 and the offset start - 1, and swaps
					// them into subsequence's (offset, count) order; for length 5 and tail start 2
					// this becomes subsequence(1, 4).
					generator.invokeInstanceMethod(typeof(net.sf.saxon.om.GroundedValue), "getLength");
					generator.push(tail.getStart());

					generator.math(OP_SUB, org.objectweb.asm.Type.INT_TYPE);
					generator.push(1);

					generator.math(OP_ADD, org.objectweb.asm.Type.INT_TYPE);
					generator.push(tail.getStart() - 1);

					generator.swap();
					generator.invokeInstanceMethod(typeof(net.sf.saxon.om.GroundedValue), "subsequence", typeof(int), typeof(int));
					// The subsequence is reduced before it becomes the value.
					generator.invokeInstanceMethod(typeof(net.sf.saxon.om.GroundedValue), "reduce");
					generator.goTo(end_LAZY_TAIL_Label);
					method.placeLabel(notGroundedLabel);
					// For any other value, the whole tail expression is compiled to its own
					// iterate method, not the variable's value, and the Configuration builds a
					// closure over it.
					ExpressionCompiler.visitAnnotation(compiler, "Closure, refCount:" + refCount);

					compiler.generateGetContext();
					generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "getConfiguration");
					int config = method.allocateLocal(typeof(net.sf.saxon.Configuration));
					generator.storeLocal(config);
					CompiledExpression baseExpression = compiler.compileToByteCode(exp, "", Expression.ITERATE_METHOD);
					if (baseExpression == null)
					{
						throw new CannotCompileException(exp);
					}
					generator.loadLocal(config);
					ExpressionCompiler.allocateStatic(compiler, baseExpression);
					// As in SHARED_APPEND, a count of 1 is raised to 10; the annotation above
					// records the count before this change.
					refCount = refCount != 1 ? refCount : 10;
					generator.push(refCount);
					compiler.generateGetContext();
					generator.invokeInstanceMethod(typeof(net.sf.saxon.Configuration), "makeClosure", typeof(net.sf.saxon.expr.Expression), typeof(int), typeof(net.sf.saxon.expr.XPathContext));
					// makeClosure's result may not be a Closure. The instanceOf test consumes the
					// dup, and a non-Closure result goes to the end unchanged.
					generator.dup();
					generator.instanceOf(org.objectweb.asm.Type.getType(typeof(net.sf.saxon.value.Closure)));
					LabelInfo notclosure = method.newLabel("notclosure");
					generator.ifFalse(notclosure);
					generator.showMessage(compiler, "created closure");
					// A Closure is given the compiled expression and a saved context from
					// newContext. saveContext is then called with the caller's context, and the
					// closure is reloaded as the result.
					generator.checkClass(typeof(net.sf.saxon.value.Closure));
					int clos = method.allocateLocal(typeof(net.sf.saxon.value.Closure));
					generator.storeLocal(clos);
					generator.loadLocal(clos);
					ExpressionCompiler.allocateStatic(compiler, baseExpression);
					ExpressionCompiler.visitLineNumber(compiler, generator, exp);
					generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "setExpression", typeof(net.sf.saxon.expr.Expression));
					generator.loadLocal(clos);
					compiler.generateGetContext();
					generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "newContext");
					generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "setSavedXPathContext", typeof(net.sf.saxon.expr.XPathContextMajor));
					generator.loadLocal(clos);
					ExpressionCompiler.allocateStatic(compiler, baseExpression);
					compiler.generateGetContext();
					generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "saveContext", typeof(net.sf.saxon.expr.Expression), typeof(net.sf.saxon.expr.XPathContext));
					generator.loadLocal(clos);
					method.placeLabel(notclosure);
					method.placeLabel(end_LAZY_TAIL_Label);
					// All LAZY_TAIL branches meet here with one value, which is cast to Sequence.
					generator.checkClass(typeof(net.sf.saxon.om.Sequence));
					method.releaseLocal(config);
					method.releaseLocal(clos);
					method.releaseLocal(memo);
					break;
				}
				case EvaluationMode.SINGLETON_CLOSURE:
				{
					// The expression gets its own iterate method, and a SingletonClosure is
					// constructed from that method's expression object and the current context.
					CompiledExpression baseExpression = compiler.compileToByteCode(exp, "", Expression.ITERATE_METHOD);
					if (baseExpression == null)
					{
						throw new CannotCompileException(exp);
					}
					generator.newInstance(org.objectweb.asm.Type.getType(typeof(net.sf.saxon.value.SingletonClosure)));
					generator.dup();
					ExpressionCompiler.allocateStatic(compiler, baseExpression);
					compiler.generateGetContext();
					generator.invokeConstructor(typeof(net.sf.saxon.value.SingletonClosure), typeof(net.sf.saxon.expr.Expression), typeof(net.sf.saxon.expr.XPathContext));
					break;
				}
				case EvaluationMode.UNREAD_VARIABLE:
				{
					// No code for exp is generated; the empty sequence is the value.
					generator.invokeStaticMethod(typeof(net.sf.saxon.value.EmptySequence), "getInstance");
					generator.checkClass(typeof(net.sf.saxon.om.Sequence));
					break;
				}
				case EvaluationMode.MAYBE_REUSABLE_CLOSURE:
				{
					LabelInfo doneEvalMaterialize = method.newLabel("doneEvalMaterialize");
					// exp must be a VariableReference here. A value that is a Closure is iterated
					// and materialized; any other value is left as read.
					VariableReferenceCompiler.genEvaluateVariable(compiler, generator, (VariableReference)exp);
					generator.dup();
					// ifNotInstance consumes the dup, so both paths reach the label with one value
					// on the stack.
					generator.ifNotInstance(typeof(net.sf.saxon.value.Closure), doneEvalMaterialize);
					generator.checkCast(org.objectweb.asm.Type.getType(typeof(net.sf.saxon.value.Closure)));
					generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "iterate");
					generator.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "materialize");
					method.placeLabel(doneEvalMaterialize);

					break;
				}
				case EvaluationMode.EVALUATE_SINGLETON_CLOSURE:
				{
					ExpressionCompiler.visitLineNumber(compiler, generator, exp);
					// A null item is popped and replaced by the empty sequence; a non-null item is
					// left as the value.
					compiler.compileToItem(exp);
					LabelInfo notNullLab = method.newLabel("notNullLab");
					generator.dup();
					generator.ifNonNull(notNullLab.label());
					generator.pop();
					generator.invokeStaticMethod(typeof(net.sf.saxon.value.EmptySequence), "getInstance");
					generator.checkClass(typeof(net.sf.saxon.om.Sequence));
					method.placeLabel(notNullLab);
					break;
				}
				case EvaluationMode.LAZY_SEQUENCE:
				{
					ExpressionCompiler.visitLineNumber(compiler, generator, exp);
					// The new LazySequence is constructed over the expression's iterator, and its
					// dup stays as the result.
					generator.newInstance(typeof(net.sf.saxon.value.LazySequence));
					generator.dup();
					compiler.compileToIterator(exp);
					generator.invokeConstructor(typeof(net.sf.saxon.value.LazySequence), typeof(net.sf.saxon.om.SequenceIterator));
					break;
				}
				case EvaluationMode.ITERATE_AND_MATERIALIZE:
				case EvaluationMode.UNDECIDED:
				{
					// Only a refCount of exactly 10000 turns the iterator into a SearchableValue;
					// any other count materializes it.
					if (refCount == 10000)
					{
						ExpressionCompiler.visitLineNumber(compiler, generator, exp);
						compiler.compileToIterator(exp);
						generator.invokeStaticMethod(typeof(com.weldelia.ee.optim.SearchableValue), "makeSearchableValue", typeof(net.sf.saxon.om.SequenceIterator));
					}
					else
					{
						ExpressionCompiler.visitLineNumber(compiler, generator, exp);
						compiler.compileToIterator(exp);
						generator.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "materialize");
					}
					break;
				}
				case EvaluationMode.MAKE_APPEND_EXPRESSION:
				{
					// The expression is pushed into a SequenceCollector, and the collector's
					// sequence becomes the value.
					ToPushCompiler.compilePushToSequenceCollector(compiler, exp);
					generator.invokeInstanceMethod(typeof(net.sf.saxon.@event.SequenceCollector), "getSequence");
					break;
				}
				case EvaluationMode.MAKE_CHAIN_EXPRESSION:
				{
					// Only a Block is handled. A Chain is built over an ArrayList sized to the
					// operand count, and each operand's value is appended in order.
					if (exp is net.sf.saxon.expr.instruct.Block)
					{
						Block block = (Block)exp;
						Operand[] operanda = block.getOperanda();
						generator.newInstance(typeof(net.sf.saxon.om.Chain));
						generator.dup();
						generator.newInstance(typeof(java.util.ArrayList));
						generator.dup();
						generator.push(operanda.Length);
						generator.invokeConstructor(typeof(java.util.ArrayList), typeof(int));
						foreach (var o in operanda)
						{
							net.sf.saxon.expr.Operand aOperanda = o;
							Expression child = aOperanda.getChildExpression();
							// Operands that allow many items are materialized from their iterator.
							// List.add's boolean result is popped so the list stays on top for the
							// next operand.
							if (Cardinality.allowsMany(child.getCardinality()))
							{
								generator.dup();
								compiler.compileToIterator(child);
								generator.invokeInstanceMethod(typeof(net.sf.saxon.om.SequenceIterator), "materialize");
								generator.invokeInstanceMethod(typeof(java.util.List), "add", typeof(object));
								generator.pop();
							}
							else
							{
								generator.dup();
								compiler.compileToItem(child);
								// When the cardinality allows zero, a null item adds nothing: both
								// the item and the list copy are popped, so the list ends up
								// shorter than the operand count.
								if (Cardinality.allowsZero(child.getCardinality()))
								{
									LabelInfo itemNull = method.newLabel("itemNull");
									LabelInfo itemDone = method.newLabel("itemDone");
									LabelInfo groundedLab = method.newLabel("groundedLab");
									generator.dup();
									generator.ifNull(itemNull.label());
									generator.dup();
									// A GroundedValue item is added as is; any other item is first
									// wrapped in ZeroOrOne. The dup2, swap, swap, pop steps turn
									// list, item into list, new ZeroOrOne(item).
									generator.ifInstance(typeof(net.sf.saxon.om.GroundedValue), groundedLab);
									generator.newInstance(typeof(net.sf.saxon.om.ZeroOrOne));
									generator.dup2();
									generator.swap();
									generator.invokeConstructor(typeof(net.sf.saxon.om.ZeroOrOne), typeof(net.sf.saxon.om.Item));
									generator.swap();
									generator.pop();
									method.placeLabel(groundedLab);
									generator.invokeInstanceMethod(typeof(java.util.List), "add", typeof(object));
									generator.pop();
									generator.goTo(itemDone.label());
									method.placeLabel(itemNull);
									generator.pop();
									generator.pop();
									method.placeLabel(itemDone);
								}
								else
								{
									// This does the same wrapping as above without the null test,
									// because this cardinality excludes zero.
									generator.dup();
									LabelInfo groundedLab = method.newLabel("groundedLab");
									generator.ifInstance(typeof(net.sf.saxon.om.GroundedValue), groundedLab);
									generator.newInstance(typeof(net.sf.saxon.om.ZeroOrOne));
									generator.dup2();
									generator.swap();
									generator.invokeConstructor(typeof(net.sf.saxon.om.ZeroOrOne), typeof(net.sf.saxon.om.Item));
									generator.swap();
									generator.pop();
									method.placeLabel(groundedLab);
									generator.invokeInstanceMethod(typeof(java.util.List), "add", typeof(object));
									generator.pop();
								}
							}
						}
						// The stack holds the new Chain, its dup and the filled list, and this
						// constructor call leaves the Chain as the value.
						generator.invokeConstructor(typeof(net.sf.saxon.om.Chain), typeof(java.util.List));
					}
					break;
				}
				case EvaluationMode.INDEXED_VARIABLE:
				{
					compiler.compileToIterator(exp);
					// The iterator is wrapped in a SearchableValue whatever the refCount.
					generator.invokeStaticMethod(typeof(com.weldelia.ee.optim.SearchableValue), "makeSearchableValue", typeof(net.sf.saxon.om.SequenceIterator));
					break;
				}
				case EvaluationMode.ASCENDING_RANGE_EVALUATED:
				{
					// When streamability reports no posture or a grounded one, the value is a
					// SequenceExtent built from the iterator. Otherwise exp is not compiled, and
					// allocateStatic puts the empty sequence on the stack.
					com.weldelia.ee.stream.PostureAndSweep ps = com.weldelia.ee.stream.Streamability.getPostureAndSweepIfKnown(exp);
					if (ps == null || ps.getPosture() == com.weldelia.ee.stream.Posture.GROUNDED)
					{
						ExpressionCompiler.visitLineNumber(compiler, generator, exp);
						compiler.compileToIterator(exp);
						generator.invokeStaticMethod(typeof(net.sf.saxon.value.SequenceExtent), "makeSequenceExtent", typeof(net.sf.saxon.om.SequenceIterator));
					}
					else
					{
						ExpressionCompiler.allocateStatic(compiler, net.sf.saxon.value.EmptySequence.getInstance());
					}
					break;
				}
				default:
				{
					// Any mode not listed above raises CannotCompileException.
					throw new CannotCompileException(exp);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private EvaluationMode getEvaluationMode(LetExpression let)
		{
			// A let without an evaluator counts as UNDECIDED, which compileCommonExpr handles like
			// ITERATE_AND_MATERIALIZE.
			var e = let.getEvaluator();
			return e == null ? EvaluationMode.UNDECIDED : e.getEvaluationMode();
		}

		/// <summary>
		/// Generate an expression that constructs a closure for an input sequence </summary>
		/// <param name="compiler"> the compiler </param>
		/// <param name="exp">the expression to compile </param>
		/// <param name="refCount">the appropriate reference count for the constructed closure </param>
		/// <exception cref="CannotCompileException"></exception>
		/// <param name="generator"> the generator </param>
		/// <param name="method"> the method info </param>

		private static void makeClosure(CompilerService compiler, Expression exp, int refCount, com.weldelia.ee.bytecode.util.Generator generator, GeneratedMethodInfo method)
		{
			// With a refCount of exactly 10000, the uncompiled exp is passed with the context and
			// count to the static Closure.make, and no iterate method is generated.
			if (refCount == 10000)
			{
				ExpressionCompiler.allocateStatic(compiler, exp);
				compiler.generateGetContext();
				generator.push(refCount);
				generator.invokeStaticMethod(typeof(net.sf.saxon.value.Closure), "make", typeof(net.sf.saxon.expr.Expression), typeof(net.sf.saxon.expr.XPathContext), typeof(int));
			}
			else
			{
				int memoClos;
				// A count of 1 builds a plain Closure and any other count builds a MemoClosure;
				// both are then set up by the same calls.
				if (refCount == 1)
				{
					generator.invokeDefaultConstructor(typeof(net.sf.saxon.value.Closure));
					memoClos = method.allocateLocal(typeof(net.sf.saxon.value.Closure));
				}
				else
				{
					generator.invokeDefaultConstructor(typeof(net.sf.saxon.value.MemoClosure));
					memoClos = method.allocateLocal(typeof(net.sf.saxon.value.MemoClosure));
				}
				// Stack trace, with c the closure and base the compiled expression: dup,
				// allocateStatic and dupX1 give c, base, c, base, and setExpression leaves c,
				// base. The reload, newContext and dupX1 then give c, base, ctx, c, ctx, and
				// setSavedXPathContext leaves c, base, ctx for saveContext.
				generator.storeLocal(memoClos);
				generator.loadLocal(memoClos);
				generator.dup();
				CompiledExpression baseExpression = compiler.compileToByteCode(exp, "", Expression.ITERATE_METHOD);
				if (baseExpression == null)
				{
					throw new CannotCompileException(exp);
				}
				ExpressionCompiler.allocateStatic(compiler, baseExpression);
				generator.dupX1();
				generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "setExpression", typeof(net.sf.saxon.expr.Expression));
				generator.loadLocal(memoClos);
				compiler.generateGetContext();
				generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "newContext");
				generator.dupX1();
				generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "setSavedXPathContext", typeof(net.sf.saxon.expr.XPathContextMajor));
				// saveContext receives the fresh context from newContext, not the caller's context
				// as in the LAZY_TAIL case.
				generator.invokeInstanceMethod(typeof(net.sf.saxon.value.Closure), "saveContext", typeof(net.sf.saxon.expr.Expression), typeof(net.sf.saxon.expr.XPathContext));
				// The closure is reloaded from its local as the result before the local is
				// released.
				generator.loadLocal(memoClos);
				method.releaseLocal(memoClos);
			}
		}

		/// <summary>
		/// Compile a let expression, evaluating its action to a single item
		/// </summary>
		/// <exception cref="CannotCompileException"></exception>
		public override void compileToItem(CompilerService compiler, Expression expression)
		{
			Generator generator = compiler.getCurrentGenerator();
			GeneratedMethodInfo method = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "LetExpressionCompiler - compileToItem");
			LetExpression let = (LetExpression)expression;
			Expression action = let.getAction();
			// Stack trace: the context is loaded three times. getTemporaryOutputState and swap
			// leave ctx, oldState, ctx, so 206 becomes the temporary output state while the bound
			// value is compiled.
			compiler.generateGetContext();
			generator.dup();
			generator.dup();
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "getTemporaryOutputState");
			generator.swap();
			generator.push(206);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setTemporaryOutputState", typeof(int));
			// The bound value is computed above ctx and oldState and stored to a local. The second
			// setTemporaryOutputState then consumes ctx and oldState to restore the earlier state.
			compileCommonExpr(compiler, let.getSequence(), getEvaluationMode(let), let.getNominalReferenceCount());
			int @var = method.allocateLocal(typeof(net.sf.saxon.om.Sequence));
			generator.storeLocal(@var);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setTemporaryOutputState", typeof(int));
			compiler.generateGetContext();
			// The value is placed in the context's local slot for this let before the action's
			// code runs.
			generator.push(let.getLocalSlotNumber());
			generator.loadLocal(@var);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setLocalVariable", typeof(int), typeof(net.sf.saxon.om.Sequence));
			// The action alone produces the item; the bound value is not left on the stack.
			compiler.compileToItem(action);
			method.releaseLocal(@var);
		}

		/// <summary>
		/// Compile a let expression in push mode.
		/// </summary>
		/// <exception cref="CannotCompileException"></exception>
		public override void compileToPush(CompilerService compiler, Expression expression)
		{
			// This uses the same opening sequence as compileToItem: the output state is 206 while
			// the bound value is computed and is restored before the slot is set.
			Generator generator = compiler.getCurrentGenerator();
			GeneratedMethodInfo method = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "LetExpressionCompiler - compileToPush");
			LetExpression let = (LetExpression)expression;
			Expression action = let.getAction();
			compiler.generateGetContext();
			generator.dup();
			generator.dup();
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "getTemporaryOutputState");
			generator.swap();
			generator.push(206);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setTemporaryOutputState", typeof(int));
			compileCommonExpr(compiler, let.getSequence(), getEvaluationMode(let), let.getNominalReferenceCount());
			int @var = method.allocateLocal(typeof(net.sf.saxon.om.Sequence));
			generator.storeLocal(@var);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setTemporaryOutputState", typeof(int));
			compiler.generateGetContext();
			generator.push(let.getLocalSlotNumber());
			generator.loadLocal(@var);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setLocalVariable", typeof(int), typeof(net.sf.saxon.om.Sequence));
			// The action is compiled in push mode after the variable is bound.
			compiler.compileToPush(action);
		}

		/// <summary>
		/// Compile a let expression, returning an iterator over the result of its action
		/// </summary>
		/// <exception cref="CannotCompileException"></exception>
		public override void compileToIterator(CompilerService compiler, Expression expression)
		{
			Generator generator = compiler.getCurrentGenerator();
			GeneratedMethodInfo method = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "LetExpressionCompiler - compileToItr");
			LetExpression let = (LetExpression)expression;
			Expression action = let.getAction();
			compiler.generateGetContext();
			generator.dup();
			generator.dup();
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "getTemporaryOutputState");
			generator.swap();
			generator.push(206);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setTemporaryOutputState", typeof(int));
			compileCommonExpr(compiler, let.getSequence(), getEvaluationMode(let), let.getNominalReferenceCount());
			int @var = method.allocateLocal(typeof(net.sf.saxon.om.Sequence));
			generator.storeLocal(@var);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setTemporaryOutputState", typeof(int));
			compiler.generateGetContext();
			generator.push(let.getLocalSlotNumber());
			generator.loadLocal(@var);
			generator.invokeInstanceMethod(typeof(net.sf.saxon.expr.XPathContext), "setLocalVariable", typeof(int), typeof(net.sf.saxon.om.Sequence));
			// The returned iterator is the action's, and the bound value has already been set in
			// the context slot.
			compiler.compileToIterator(action);
		}
	}

}
