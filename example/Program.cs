// The one short example: an identity constraint of XML Schema, and the static cardinality of
// each of its fields.
using com.weldelia.ee.schema;
using net.sf.saxon.expr.parser;
using net.sf.saxon.type;

public static class Program
{
	public static void Main()
	{
		Key key = new Key();
		IdentitySelector selector = new IdentitySelector(".//order/item");
		IdentityField[] fields = { new IdentityField("@code"), new IdentityField("part/name | part/@name") };
		System.Console.WriteLine("constraint: " + key.getConstraintCategory() + ", selector " + selector.getXPath());
		foreach (IdentityField field in fields)
		{
			int cardinality = field.getCardinality(new ExpressionVisitor(), new ContextItemStaticInfo(AnyItemType.getInstance(), false));
			System.Console.WriteLine("field " + field.getXPath() + ": cardinality " + describe(cardinality));
		}
	}

	private static string describe(int cardinality)
	{
		switch (cardinality)
		{
			case net.sf.saxon.expr.StaticProperty.EXACTLY_ONE: return "exactly one";
			case net.sf.saxon.expr.StaticProperty.ALLOWS_ZERO_OR_ONE: return "zero or one";
			default: return "zero or more";
		}
	}
}
