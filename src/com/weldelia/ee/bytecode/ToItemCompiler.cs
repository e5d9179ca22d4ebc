using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.tree.iter;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// The superclass of compilers of expressions that yield at most one item. The iterator, push
	/// and boolean shapes are all made from the item; how a value is left as a primitive of a
	/// required class is up to each subclass.
	/// </summary>
	public abstract class ToItemCompiler : ExpressionCompiler
	{
		/// <summary>
		/// Compiles the expression to a value of the required class, doing what onEmpty says when
		/// the value is empty.
		/// </summary>
		public abstract void compileToPrimitive(CompilerService compiler, Expression expression, java.lang.Class requiredType, OnEmpty onEmpty);

		public override void compileToIterator(CompilerService compiler, Expression expression)
		{
			compileToItem(compiler, expression);
			compiler.getCurrentGenerator().invokeStaticMethod(ClassLiteral<SingletonIterator>.Value, "makeIterator", ClassLiteral<Item>.Value);
		}

		/// <summary>
		/// Appends the item to the current outputter; an empty value appends nothing.
		/// </summary>
		public override void compileToPush(CompilerService compiler, Expression expression)
		{
			Generator generator = compiler.getCurrentGenerator();
			GeneratedMethodInfo method = compiler.getCurrentMethod();
			LabelInfo empty = method.newLabel("emptyItem");
			LabelInfo end = method.newLabel("endItemPush");
			compileToItem(compiler, expression);
			generator.dup();
			generator.ifNull(empty.label());
			compiler.generateGetOutputter();
			generator.swap();
			allocateStatic(compiler, expression.getLocation());
			generator.push(524288);
			generator.invokeInstanceMethod(ClassLiteral<Outputter>.Value, "append", ClassLiteral<Item>.Value, ClassLiteral<Location>.Value, java.lang.Integer.TYPE);
			generator.goTo(end);
			method.placeLabel(empty);
			generator.pop();
			method.placeLabel(end);
		}

		public override void compileToBoolean(CompilerService compiler, Expression expression)
		{
			compileToItem(compiler, expression);
			compiler.getCurrentGenerator().invokeStaticMethod(ClassLiteral<ExpressionTool>.Value, "effectiveBooleanValue", ClassLiteral<Item>.Value);
		}
	}
}
