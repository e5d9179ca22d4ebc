using net.sf.saxon.expr;
using net.sf.saxon.type;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// An expression together with the class generated for it, which the JVM host defines and
	/// runs in its place. Its static properties are those of the expression.
	/// </summary>
	public class CompiledExpression : Expression
	{
		private readonly Expression expression;
		private readonly java.lang.Class generatedClass;

		public CompiledExpression(Expression expression, java.lang.Class generatedClass)
		{
			this.expression = expression;
			this.generatedClass = generatedClass;
		}

		public virtual java.lang.Class getGeneratedClass()
		{
			return generatedClass;
		}

		public override int getCardinality()
		{
			return expression.getCardinality();
		}

		public override ItemType getItemType()
		{
			return expression.getItemType();
		}
	}
}
