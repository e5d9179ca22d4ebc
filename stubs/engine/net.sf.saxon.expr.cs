// Stand-in for the host engine's package net.sf.saxon.expr: the expression tree. Each node holds
// what its constructor is given and computes its static cardinality and item type from it.
using net.sf.saxon.expr.parser;
using net.sf.saxon.pattern;
using net.sf.saxon.type;

namespace net.sf.saxon.expr
{
	/// <summary>Static cardinalities, as bit sets.</summary>
	public static class StaticProperty
	{
		public const int ALLOWS_ZERO = 8192;
		public const int ALLOWS_ONE = 16384;
		public const int ALLOWS_MANY = 32768;
		public const int EXACTLY_ONE = ALLOWS_ONE;
		public const int ALLOWS_ZERO_OR_ONE = ALLOWS_ZERO | ALLOWS_ONE;
		public const int ALLOWS_ZERO_OR_MORE = ALLOWS_ZERO | ALLOWS_ONE | ALLOWS_MANY;
	}

	public abstract class Expression
	{
		/// <summary>Rewrites of the host's compiler; the stand-in's trees are already in their final form.</summary>
		public virtual Expression simplify() { return this; }
		public virtual Expression typeCheck(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) { return this; }
		public virtual Expression optimize(ExpressionVisitor visitor, ContextItemStaticInfo contextItemType) { return this; }

		/// <summary>Unless a node knows better, any number of items of any type.</summary>
		public virtual int getCardinality() { return StaticProperty.ALLOWS_ZERO_OR_MORE; }
		public virtual ItemType getItemType() { return AnyItemType.getInstance(); }
	}

	/// <summary>"." : the context item.</summary>
	public class ContextItemExpression : Expression
	{
		public override int getCardinality() { return StaticProperty.EXACTLY_ONE; }
		public override string ToString() { return "."; }
	}

	/// <summary>One step along an axis (numbered as in AxisInfo) to the nodes that pass a node test.</summary>
	public class AxisExpression : Expression
	{
		private readonly int axis;
		private readonly NodeTest test;

		public AxisExpression(int axis, NodeTest test)
		{
			this.axis = axis;
			this.test = test;
		}

		public override int getCardinality()
		{
			return axis == net.sf.saxon.om.AxisInfo.ATTRIBUTE ? StaticProperty.ALLOWS_ZERO_OR_ONE : StaticProperty.ALLOWS_ZERO_OR_MORE;
		}

		public override ItemType getItemType() { return test; }
		public override string ToString() { return net.sf.saxon.om.AxisInfo.axisName[axis] + "::" + test; }
	}

	/// <summary>A path "start/step": it may be empty, or hold many, where either part may.</summary>
	public class SlashExpression : Expression
	{
		private readonly Expression start;
		private readonly Expression step;

		public SlashExpression(Expression start, Expression step)
		{
			this.start = start;
			this.step = step;
		}

		public override int getCardinality()
		{
			int either = start.getCardinality() | step.getCardinality();
			return StaticProperty.ALLOWS_ONE | (either & (StaticProperty.ALLOWS_ZERO | StaticProperty.ALLOWS_MANY));
		}

		public override ItemType getItemType() { return step.getItemType(); }
		public override string ToString() { return start + "/" + step; }
	}

	/// <summary>The union "p1 | p2" of two node sequences.</summary>
	public class VennExpression : Expression
	{
		private readonly Expression operand0;
		private readonly Expression operand1;

		public VennExpression(Expression operand0, Expression operand1)
		{
			this.operand0 = operand0;
			this.operand1 = operand1;
		}

		public override ItemType getItemType() { return AnyNodeTest.getInstance(); }
		public override string ToString() { return operand0 + " | " + operand1; }
	}
}
