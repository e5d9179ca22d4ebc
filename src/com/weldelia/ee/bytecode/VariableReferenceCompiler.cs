using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using net.sf.saxon.expr;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// Compiles references to variables.
	/// </summary>
	public class VariableReferenceCompiler
	{
		/// <summary>
		/// Code that leaves the variable's value, a Sequence, as the reference evaluates it in the
		/// current context.
		/// </summary>
		public static void genEvaluateVariable(CompilerService compiler, Generator generator, VariableReference reference)
		{
			ExpressionCompiler.allocateStatic(compiler, reference);
			compiler.generateGetContext();
			generator.invokeInstanceMethod(ClassLiteral<VariableReference>.Value, "evaluateVariable", ClassLiteral<XPathContext>.Value);
		}
	}
}
