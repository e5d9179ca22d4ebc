/*
 * Emits bytecode that builds the runtime stream chain for a FLWOR expression, either as a pull
 * iterator or as a push pipeline. In iterator mode each clause, in list order, wraps the previous
 * pull stream, starting from a SingularityPull, and a ReturnClauseIterator wraps the last one. In
 * push mode the ReturnClausePush sink is built first, then clauses wrap it from last to first, and
 * the outermost stream is run once and closed. Both methods rely on the Generator's operand stack,
 * using dup and swap to keep each new stream under the next clause reference.
 */
using System.Runtime.CompilerServices;
using IKVM.Attributes;
using com.weldelia.ee.bytecode.util;
using java.lang;
using java.util;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.flwor;
namespace com.weldelia.ee.bytecode
{
	public class FLWORExpressionCompiler : ToIteratorCompiler
	{
		[LineNumberTable(17)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public FLWORExpressionCompiler()
		{
		}

		[LineNumberTable(new byte[]
		{
			159, 164, 103, 107, 103, 167, 109, 102,
			141, 127, 0, 104, 102, 102, 127, 17,
			98, 103, 102, 127, 16
		})]
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void compileToIterator(CompilerService compiler, Expression expression)
		{
			Generator generator = compiler.getCurrentGenerator();
			ExpressionCompiler.visitAnnotation(compiler, "FLWORExpressionCompiler-Iter");
			FLWORExpression flworExpression = (FLWORExpression)expression;
			List list = flworExpression.getClauseList();
			// The dup keeps one ReturnClauseIterator reference for the final constructor call,
			// while the chain below it is built on top.
			generator.newInstance(typeof(ReturnClauseIterator));
			generator.dup();
			generator.invokeDefaultConstructor(typeof(SingularityPull));
			Iterator iterator = list.iterator();
			while (iterator.hasNext())
			{
				Clause clause = (Clause)iterator.next();
				ExpressionCompiler.allocateStatic(compiler, clause);
				// Swap puts the clause under the current stream so getPullStream is called on the
				// clause, with the previous stream as its first argument.
				generator.swap();
				compiler.generateGetContext();
				generator.invokeInstanceMethod(typeof(Clause), "getPullStream", new Class[]
				{
					typeof(TuplePull),
					typeof(XPathContext)
				});
			}
			ExpressionCompiler.allocateStatic(compiler, flworExpression);
			compiler.generateGetContext();
			generator.invokeConstructor(typeof(ReturnClauseIterator), new Class[]
			{
				typeof(TuplePull),
				typeof(FLWORExpression),
				typeof(XPathContext)
			});
		}

		[LineNumberTable(new byte[]
		{
			159, 189, 103, 103, 107, 103, 135, 109,
			102, 102, 108, 159, 8, 114, 110, 102,
			102, 102, 255, 25, 59, 235, 71, 102,
			102, 127, 9, 127, 1
		})]
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void compileToPush(CompilerService compiler, Expression expression)
		{
			Generator generator = compiler.getCurrentGenerator();
			compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "FLWORExpressionCompiler-Push");
			FLWORExpression flworExpression = (FLWORExpression)expression;
			List list = flworExpression.getClauseList();
			generator.newInstance(typeof(ReturnClausePush));
			generator.dup();
			compiler.generateGetOutputter();
			ExpressionCompiler.allocateStatic(compiler, flworExpression.getReturnClause());
			generator.invokeConstructor(typeof(ReturnClausePush), new Class[]
			{
				typeof(Outputter),
				typeof(Expression)
			});
			// Clauses are wrapped from last to first, so the first clause ends up outermost and
			// passes tuples toward the return clause. With clauses [for, where] the chain becomes
			// for(where(return)).
			for (int i = list.size() - 1; i >= 0; i--)
			{
				ExpressionCompiler.allocateStatic(compiler, list.get(i));
				generator.swap();
				compiler.generateGetOutputter();
				compiler.generateGetContext();
				generator.invokeInstanceMethod(typeof(Clause), "getPushStream", new Class[]
				{
					typeof(TuplePush),
					typeof(Outputter),
					typeof(XPathContext)
				});
			}
			// The dup keeps the outermost stream for the close call after processTuple.
			generator.dup();
			compiler.generateGetContext();
			generator.invokeInstanceMethod(typeof(TuplePush), "processTuple", new Class[]
			{
				typeof(XPathContext)
			});
			generator.invokeInstanceMethod(typeof(TuplePush), "close", new Class[0]);
		}
	}
}
