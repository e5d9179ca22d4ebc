// Stand-in for the host engine's package net.sf.saxon.value: values, and the cardinality tests.
using net.sf.saxon.expr;

namespace net.sf.saxon.value
{
	public static class Cardinality
	{
		public static bool allowsZero(int cardinality) { return (cardinality & StaticProperty.ALLOWS_ZERO) != 0; }
		public static bool allowsMany(int cardinality) { return (cardinality & StaticProperty.ALLOWS_MANY) != 0; }
	}
}
