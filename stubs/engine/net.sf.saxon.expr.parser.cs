// Stand-in for the host engine's package net.sf.saxon.expr.parser: what its static analysis
// is handed.
using net.sf.saxon.type;

namespace net.sf.saxon.expr.parser
{
	public class ExpressionVisitor
	{
	}

	public class ContextItemStaticInfo
	{
		private readonly ItemType itemType;
		private readonly bool maybeUndefined;

		public ContextItemStaticInfo(ItemType itemType, bool maybeUndefined)
		{
			this.itemType = itemType;
			this.maybeUndefined = maybeUndefined;
		}
	}
}

namespace net.sf.saxon.expr.parser
{
	/// <summary>A location in a stylesheet or query.</summary>
	public class Loc : s9api.Location
	{
		public static readonly Loc NONE = new Loc(null, -1);

		private readonly string systemId;
		private readonly int lineNumber;

		public Loc(string systemId, int lineNumber)
		{
			this.systemId = systemId;
			this.lineNumber = lineNumber;
		}

		public string getSystemId() { return systemId; }
		public int getLineNumber() { return lineNumber; }
	}

	public class ExpressionTool
	{
		/// <summary>The error of a value that has no effective boolean value.</summary>
		public static void ebvError(string reason)
		{
			throw new trans.XPathException("Effective boolean value is not defined for a " + reason);
		}

		public static bool effectiveBooleanValue(om.Item item)
		{
			return item != null && item.effectiveBooleanValue();
		}
	}
}
