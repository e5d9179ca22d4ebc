namespace com.weldelia.ee.bytecode.util
{
	/// <summary>
	/// Raised where an expression, or a part of it, cannot be compiled to bytecode; the host then
	/// evaluates the expression itself.
	/// </summary>
	public class CannotCompileException : java.lang.Exception
	{
		public CannotCompileException() : base("Cannot compile expression")
		{
		}

		public CannotCompileException(string message) : base(message)
		{
		}

		public CannotCompileException(net.sf.saxon.expr.Expression expression) : base("Cannot compile expression " + expression)
		{
		}
	}
}
