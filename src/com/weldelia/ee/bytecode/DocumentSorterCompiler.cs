/*
 * Compiles a document-sorting expression into bytecode that wraps the iterator of its base
 * expression in a DocumentOrderIterator, using the expression's item order comparer, and leaves
 * that iterator on the operand stack.
 */
using System;
using System.Runtime.CompilerServices;
using com.weldelia.ee.bytecode;
using com.weldelia.ee.bytecode.util;
using net.sf.saxon.expr;
using net.sf.saxon.expr.sort;
using net.sf.saxon.om;
using Label = org.objectweb.asm.Label;
using Type = org.objectweb.asm.Type;
using IKVM.Attributes;
using IKVM.Runtime;
using javaasm=org.objectweb.asm;

namespace com.weldelia.ee.bytecode
{
	public class DocumentSorterCompiler : ToIteratorCompiler
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(16)]
		public DocumentSorterCompiler()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"com.weldelia.ee.bytecode.util.CannotCompileException"
		})]
		[LineNumberTable(new byte[]
		{
			159, 163, 103, 107, 103, 103, 103, 116, 102, 103,
			103, 127, 10
		})]
		public override void compileToIterator(CompilerService compiler, Expression expression)
		{
			Generator currentGenerator = compiler.getCurrentGenerator();
			ExpressionCompiler.visitAnnotation(compiler, "DocumentSorterCompiler");
			DocumentSorter documentSorter = (DocumentSorter) expression;
			ItemOrderComparer comparer = documentSorter.getComparer();
			Expression baseExpression = documentSorter.getBaseExpression();
			// The new and dup leave two references to the uninitialized iterator, so after the
			// constructor consumes one together with its two arguments, the constructed iterator
			// remains as the result.
			currentGenerator.newInstance(Type.getType(ikvm.@internal.ClassLiteral<DocumentOrderIterator>.Value));
			currentGenerator.dup();
			compiler.compileToIterator(baseExpression);
			// The compile-time comparer object is made available to the generated code through
			// allocateStatic and pushed as the constructor's second argument.
			ExpressionCompiler.allocateStatic(compiler, comparer);
			currentGenerator.invokeConstructor(ikvm.@internal.ClassLiteral<DocumentOrderIterator>.Value, new java.lang.Class[] { ikvm.@internal.ClassLiteral<SequenceIterator>.Value, ikvm.@internal.ClassLiteral<ItemOrderComparer>.Value });
		}
	}
}
