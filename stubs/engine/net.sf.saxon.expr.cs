// Stand-in for the host engine's package net.sf.saxon.expr: the expression tree. Each node holds
// what its constructor is given and computes its static cardinality and item type from it.
using net.sf.saxon.@event;
using net.sf.saxon.expr.parser;
using net.sf.saxon.om;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;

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
		public const int ALLOWS_ONE_OR_MORE = ALLOWS_ONE | ALLOWS_MANY;
		/// <summary>Dependencies: on the context item, position, size or document.</summary>
		public const int DEPENDS_ON_FOCUS = 30;
	}

	public abstract class Expression : trace.Traceable
	{
		/// <summary>The evaluation methods that an expression offers, as bits.</summary>
		public const int EVALUATE_METHOD = 1;
		public const int ITERATE_METHOD = 2;
		public const int PROCESS_METHOD = 4;
		public const int EFFECTIVE_BOOLEAN_VALUE = 32;

		private Location location = Loc.NONE;
		private readonly System.Collections.Generic.Dictionary<string, object> extraProperties = new System.Collections.Generic.Dictionary<string, object>();

		public string toString() { return ToString(); }
		public virtual Location getLocation() { return location; }
		public virtual void setLocation(Location location) { this.location = location; }

		/// <summary>What the host's analyses record on the expression, by name; null if nothing.</summary>
		public virtual object getExtraProperty(string name) { return extraProperties.TryGetValue(name, out object value) ? value : null; }
		public virtual void setExtraProperty(string name, object value) { extraProperties[name] = value; }

		/// <summary>What the value depends on, as DEPENDS_ON bits; unless a node knows better, nothing.</summary>
		public virtual int getDependencies() { return 0; }

		public virtual SequenceIterator iterate(XPathContext context) => throw Host.evaluates("iterate");
		public virtual Item evaluateItem(XPathContext context) => throw Host.evaluates("evaluateItem");
		public virtual void process(Outputter output, XPathContext context) => throw Host.evaluates("process");
		public virtual bool effectiveBooleanValue(XPathContext context) => throw Host.evaluates("effectiveBooleanValue");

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
		public override int getDependencies() { return StaticProperty.DEPENDS_ON_FOCUS; }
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
		public override int getDependencies() { return StaticProperty.DEPENDS_ON_FOCUS; }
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
		public override int getDependencies() { return start.getDependencies(); }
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
		public override int getDependencies() { return operand0.getDependencies() | operand1.getDependencies(); }
		public override string ToString() { return operand0 + " | " + operand1; }
	}

	/// <summary>The dynamic context; the generated code keeps it in a local.</summary>
	public interface XPathContext
	{
		Controller getController();
		Configuration getConfiguration();
		Item getContextItem();
		FocusIterator getCurrentIterator();
		XPathContextMajor newContext();
		int getTemporaryOutputState();
		void setTemporaryOutputState(int state);
		void setLocalVariable(int slot, Sequence value);
		Sequence evaluateLocalVariable(int slot);
	}

	/// <summary>A context that holds its focus, its local variables and its output state.</summary>
	public class XPathContextMajor : XPathContext
	{
		private readonly Controller controller;
		private readonly System.Collections.Generic.Dictionary<int, Sequence> variables = new System.Collections.Generic.Dictionary<int, Sequence>();
		private FocusIterator currentIterator;
		private int temporaryOutputState;

		public XPathContextMajor(Controller controller) { this.controller = controller; }

		public virtual Controller getController() { return controller; }
		public virtual Configuration getConfiguration() { return controller.getConfiguration(); }
		public virtual Item getContextItem() { return currentIterator?.current(); }
		public virtual FocusIterator getCurrentIterator() { return currentIterator; }

		/// <summary>A new context with the same controller and focus, and a stack frame of its own.</summary>
		public virtual XPathContextMajor newContext()
		{
			XPathContextMajor context = new XPathContextMajor(controller);
			context.currentIterator = currentIterator;
			context.temporaryOutputState = temporaryOutputState;
			return context;
		}

		/// <summary>Makes the iterator the focus: the context item and position follow it.</summary>
		public virtual FocusIterator trackFocus(SequenceIterator iterator)
		{
			currentIterator = new FocusTrackingIterator(iterator);
			return currentIterator;
		}

		public virtual int getTemporaryOutputState() { return temporaryOutputState; }
		public virtual void setTemporaryOutputState(int state) { temporaryOutputState = state; }
		public virtual void setLocalVariable(int slot, Sequence value) { variables[slot] = value; }
		public virtual Sequence evaluateLocalVariable(int slot) { return variables[slot]; }
	}

	/// <summary>A constant value.</summary>
	public class Literal : Expression
	{
		private readonly GroundedValue value;

		public Literal(GroundedValue value) { this.value = value; }

		public virtual GroundedValue getValue() { return value; }
		public static bool isEmptySequence(Expression exp) { return exp is Literal literal && literal.value.getLength() == 0; }

		public override int getCardinality()
		{
			int length = value.getLength();
			return length == 0 ? StaticProperty.ALLOWS_ZERO : length == 1 ? StaticProperty.EXACTLY_ONE : StaticProperty.ALLOWS_ONE_OR_MORE;
		}

		public override ItemType getItemType() { return value is AtomicValue atomic ? atomic.getItemType() : AnyItemType.getInstance(); }
		public override string ToString() { return value.ToString(); }
	}

	/// <summary>A reference to the local variable in a slot, of the static type it was declared with.</summary>
	public class VariableReference : Expression
	{
		private readonly int slot;
		private readonly ItemType itemType;
		private readonly int cardinality;

		public VariableReference(int slot, ItemType itemType, int cardinality)
		{
			this.slot = slot;
			this.itemType = itemType;
			this.cardinality = cardinality;
		}

		public virtual Sequence evaluateVariable(XPathContext context) { return context.evaluateLocalVariable(slot); }
		public override int getCardinality() { return cardinality; }
		public override ItemType getItemType() { return itemType; }
		public override string ToString() { return "$" + slot; }
	}

	/// <summary>An expression with one operand.</summary>
	public abstract class UnaryExpression : Expression
	{
		private readonly Expression baseExpression;

		protected UnaryExpression(Expression baseExpression) { this.baseExpression = baseExpression; }

		public virtual Expression getBaseExpression() { return baseExpression; }
		public override int getCardinality() { return baseExpression.getCardinality(); }
		public override ItemType getItemType() { return baseExpression.getItemType(); }
		public override int getDependencies() { return baseExpression.getDependencies(); }
	}

	/// <summary>"tail" of a variable's value: the items from a one-based start on.</summary>
	public class TailExpression : UnaryExpression
	{
		private readonly int start;

		public TailExpression(Expression baseExpression, int start) : base(baseExpression) { this.start = start; }

		public virtual int getStart() { return start; }
		public override int getCardinality() { return base.getCardinality() | StaticProperty.ALLOWS_ZERO; }
	}

	/// <summary>"select[filter]": the items of select for which the filter holds.</summary>
	public class FilterExpression : Expression
	{
		private readonly Expression select;
		private readonly Expression filter;

		public FilterExpression(Expression select, Expression filter)
		{
			this.select = select;
			this.filter = filter;
		}

		public virtual Expression getSelectExpression() { return select; }
		public virtual Expression getActionExpression() { return filter; }

		/// <summary>True when the filter does not depend on the focus, as in $v[3].</summary>
		public virtual bool isIndependentFilter() { return (filter.getDependencies() & StaticProperty.DEPENDS_ON_FOCUS) == 0; }

		public override int getCardinality() { return select.getCardinality() | StaticProperty.ALLOWS_ZERO; }
		public override ItemType getItemType() { return select.getItemType(); }
		public override string ToString() { return select + "[" + filter + "]"; }
	}

	/// <summary>How a variable's value is evaluated.</summary>
	public enum EvaluationMode
	{
		UNDECIDED, EAGER, LAZY_TAIL, MEMO_CLOSURE, SHARED_APPEND, CLOSURE, SINGLETON_CLOSURE, UNREAD_VARIABLE,
		MAYBE_REUSABLE_CLOSURE, EVALUATE_SINGLETON_CLOSURE, LAZY_SEQUENCE, ITERATE_AND_MATERIALIZE,
		MAKE_APPEND_EXPRESSION, MAKE_CHAIN_EXPRESSION, INDEXED_VARIABLE, ASCENDING_RANGE_EVALUATED, STREAMING_ARGUMENT
	}

	/// <summary>The evaluator chosen for a variable's value.</summary>
	public class Evaluator
	{
		private readonly EvaluationMode mode;

		public Evaluator(EvaluationMode mode) { this.mode = mode; }

		public virtual EvaluationMode getEvaluationMode() { return mode; }
	}

	/// <summary>"let $v := sequence return action", $v held in a local slot.</summary>
	public class LetExpression : Expression
	{
		private readonly int slot;
		private readonly Expression sequence;
		private readonly Expression action;
		private readonly Evaluator evaluator;
		private readonly int referenceCount;

		public LetExpression(int slot, Expression sequence, Expression action, Evaluator evaluator, int referenceCount)
		{
			this.slot = slot;
			this.sequence = sequence;
			this.action = action;
			this.evaluator = evaluator;
			this.referenceCount = referenceCount;
		}

		public virtual int getLocalSlotNumber() { return slot; }
		public virtual Expression getSequence() { return sequence; }
		public virtual Expression getAction() { return action; }
		public virtual Evaluator getEvaluator() { return evaluator; }
		public virtual int getNominalReferenceCount() { return referenceCount; }
		public override int getCardinality() { return action.getCardinality(); }
		public override ItemType getItemType() { return action.getItemType(); }
	}

	public class Operand
	{
		private readonly Expression child;

		public Operand(Expression child) { this.child = child; }

		public virtual Expression getChildExpression() { return child; }
	}

	/// <summary>Information about the package that holds an expression.</summary>
	public class PackageData
	{
		private readonly HostLanguage hostLanguage;

		public PackageData(HostLanguage hostLanguage) { this.hostLanguage = hostLanguage; }

		public virtual bool isXSLT() { return hostLanguage == HostLanguage.XSLT; }
	}

	public class SubsequenceIterator
	{
		public static SequenceIterator make(SequenceIterator baseIterator, int min, int max) => throw Host.evaluates("SubsequenceIterator.make");
	}
}
