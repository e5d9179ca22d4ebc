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
