// Stand-in for the host engine's package net.sf.saxon.om: the object model.
namespace net.sf.saxon.om
{
	public static class AxisInfo
	{
		public const int ATTRIBUTE = 2;
		public const int CHILD = 3;
		public const int DESCENDANT_OR_SELF = 5;
		public static readonly string[] axisName = { "ancestor", "ancestor-or-self", "attribute", "child", "descendant", "descendant-or-self" };
	}
}
