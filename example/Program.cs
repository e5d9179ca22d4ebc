// The one short example: an identity constraint of XML Schema with the static cardinality of
// each of its fields, then a FLWOR expression and a let expression compiled to bytecode, with
// DEBUG_BYTE_CODE on so that the listing of each generated class is printed.
using com.weldelia.ee.bytecode;
using com.weldelia.ee.bytecode.util;
using com.weldelia.ee.schema;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.flwor;
using net.sf.saxon.expr.parser;
using net.sf.saxon.lib;
using net.sf.saxon.pattern;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;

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

		Configuration configuration = new Configuration();
		configuration.setConfigurationProperty(Feature.DEBUG_BYTE_CODE, true);
		CompilerService compiler = new CompilerService(configuration, HostLanguage.XQUERY);

		// for $i in $items let $j := $i return $j
		VariableReference items = new VariableReference(0, AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);
		java.util.List clauses = new java.util.ArrayList();
		clauses.add(new ForClause(items));
		clauses.add(new LetClause(new VariableReference(1, AnyNodeTest.getInstance(), StaticProperty.EXACTLY_ONE)));
		FLWORExpression flwor = new FLWORExpression(clauses, new VariableReference(2, AnyNodeTest.getInstance(), StaticProperty.EXACTLY_ONE));
		CompiledExpression compiled = compiler.compileToByteCode(flwor, "flwor", Expression.ITERATE_METHOD | Expression.PROCESS_METHOD);
		System.Console.WriteLine("FLWOR expression compiled to " + compiled.getGeneratedClass().getName());

		// let $v := $items return $v[2]
		VariableReference v = new VariableReference(3, AnyNodeTest.getInstance(), StaticProperty.ALLOWS_ZERO_OR_MORE);
		FilterExpression second = new FilterExpression(v, new Literal(Int64Value.makeIntegerValue(2)));
		LetExpression let = new LetExpression(3, items, second, new Evaluator(EvaluationMode.EAGER), 1);
		compiled = compiler.compileToByteCode(let, "let", Expression.ITERATE_METHOD);
		System.Console.WriteLine("let expression compiled to " + compiled.getGeneratedClass().getName());
	}

	private static string describe(int cardinality)
	{
		switch (cardinality)
		{
			case StaticProperty.EXACTLY_ONE: return "exactly one";
			case StaticProperty.ALLOWS_ZERO_OR_ONE: return "zero or one";
			default: return "zero or more";
		}
	}
}
