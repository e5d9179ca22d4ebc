/*
 * Checks, through xUnit, which selector paths are refused, what cardinality a field's path is
 * given, and how a field keeps its base type, list flag and ascending flag.
 */
using com.weldelia.ee.schema;
using net.sf.saxon.expr;
using net.sf.saxon.expr.parser;
using net.sf.saxon.type;
using Xunit;

public class SchemaTests
{
	/// <summary>
	/// Builds a field from the path and asks for its cardinality against a fixed context of any
	/// item type, so the cases differ only by path.
	/// </summary>
	private static int cardinality(string xpath)
	{
		return new IdentityField(xpath).getCardinality(new ExpressionVisitor(), new ContextItemStaticInfo(AnyItemType.getInstance(), false));
	}

	[Fact]
	public void KeyIsOfCategoryKey()
	{
		Assert.Equal("key", new Key().getConstraintCategory());
	}

	/// <summary>
	/// Each path must make the constructor throw SchemaException, the empty one included, while a
	/// leading .// is accepted by the field cases below.
	/// </summary>
	[Theory]
	[InlineData("")]
	[InlineData("a[1]")]
	[InlineData("count(a)")]
	[InlineData("..")]
	[InlineData("@id/a")]
	[InlineData("a//b")]
	public void PathOutsideTheGrammarIsRefused(string xpath)
	{
		Assert.Throws<SchemaException>(() => new IdentitySelector(xpath));
	}

	/// <summary>
	/// An attribute step gives zero or one, the context item exactly one, and any child step,
	/// descendant step or union gives zero or more.
	/// </summary>
	[Theory]
	[InlineData("@id", StaticProperty.ALLOWS_ZERO_OR_ONE)]
	[InlineData("item/code", StaticProperty.ALLOWS_ZERO_OR_MORE)]
	[InlineData(".//code", StaticProperty.ALLOWS_ZERO_OR_MORE)]
	[InlineData(".", StaticProperty.EXACTLY_ONE)]
	[InlineData("./@id", StaticProperty.ALLOWS_ZERO_OR_ONE)]
	[InlineData("@a | attribute::b", StaticProperty.ALLOWS_ZERO_OR_MORE)]
	[InlineData("child::p:*/*", StaticProperty.ALLOWS_ZERO_OR_MORE)]
	public void FieldCardinalityFollowsThePath(string xpath, int expected)
	{
		Assert.Equal(expected, cardinality(xpath));
	}

	[Fact]
	public void BaseTypeAndListFlagAreSetTogether()
	{
		IdentityField field = new IdentityField("@id");
		field.setBuiltInBaseType(BuiltInAtomicType.INTEGER, true);
		Assert.Same(BuiltInAtomicType.INTEGER, field.getBuiltInBaseType());
		Assert.True(field.isListValued());
	}

	/// <summary>
	/// A new field starts not ascending.
	/// </summary>
	[Fact]
	public void FieldIsAscendingOnlyOnceSetSo()
	{
		IdentityField field = new IdentityField("code");
		Assert.False(field.isAscending());
		field.setAscending(true);
		Assert.True(field.isAscending());
	}
}
