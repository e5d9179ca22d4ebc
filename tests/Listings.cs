using System.Collections.Generic;
using System.Text;
using com.weldelia.ee.bytecode;
using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.s9api;
using org.objectweb.asm;
using Xunit;
using Class = java.lang.Class;

/// <summary>
/// A compiler service that keeps the listing of each class it generates, as the host would keep
/// the class bytes; and the checks that read a listing.
/// </summary>
public class ListingCompilerService : CompilerService
{
	public readonly List<string> listings = new List<string>();
	private ClassWriter directClass;

	public ListingCompilerService(HostLanguage hostLanguage = HostLanguage.XQUERY, Configuration configuration = null) : base(configuration ?? new Configuration(), hostLanguage)
	{
	}

	public override Class makeClass(ClassWriter classWriter, string className)
	{
		listings.Add(Encoding.UTF8.GetString(classWriter.toByteArray()));
		return base.makeClass(classWriter, className);
	}

	/// <summary>The listing of all classes generated for the expression with the given evaluation methods.</summary>
	public static string compile(Expression expression, int methods, HostLanguage hostLanguage = HostLanguage.XQUERY)
	{
		ListingCompilerService compiler = new ListingCompilerService(hostLanguage);
		Assert.NotNull(compiler.compileToByteCode(expression, "test", methods));
		return string.Join("\n", compiler.listings);
	}

	/// <summary>Starts a method of a class being generated, for compilers that the service does not call itself.</summary>
	public Generator beginMethod()
	{
		directClass = new ClassWriter(0);
		directClass.visit(Opcodes.V1_5, Opcodes.ACC_PUBLIC, "gen_direct", null, "java/lang/Object", new string[0]);
		pushNewClassInfo("gen_direct", ClassLiteral<object>.Value, directClass);
		Generator generator = new Generator(Opcodes.ACC_PUBLIC, org.objectweb.asm.commons.Method.getMethod("void direct()"), true, directClass);
		pushNewMethodInfo(generator, true, generator.newLocal(ClassLiteral<XPathContext>.Value), generator.newLocal(ClassLiteral<net.sf.saxon.@event.Outputter>.Value));
		return generator;
	}

	/// <summary>The listing of the method begun, ended now.</summary>
	public string endMethod(Generator generator)
	{
		generator.returnValue();
		generator.endMethod();
		popCurrentMethodInfo();
		makeClass(directClass, "gen_direct");
		return string.Join("\n", listings);
	}
}

public static class Listing
{
	public static VariableReference variable(net.sf.saxon.type.ItemType type, int cardinality, int slot = 0)
	{
		return new VariableReference(slot, type, cardinality);
	}

	/// <summary>Asserts that the fragments stand in the listing in this order.</summary>
	public static void inOrder(string listing, params string[] fragments)
	{
		int at = 0;
		foreach (string fragment in fragments)
		{
			int found = listing.IndexOf(fragment, at, System.StringComparison.Ordinal);
			Assert.True(found >= 0, "\"" + fragment + "\" not found in order in\n" + listing);
			at = found + fragment.Length;
		}
	}

	/// <summary>The listing of the named method alone.</summary>
	public static string method(string listing, string name)
	{
		int start = listing.IndexOf("  method " + name + " ", System.StringComparison.Ordinal);
		Assert.True(start >= 0, "no method " + name + " in\n" + listing);
		int end = listing.IndexOf("  method ", start + 1, System.StringComparison.Ordinal);
		return end < 0 ? listing.Substring(start) : listing.Substring(start, end - start);
	}

	public static int count(string listing, string fragment)
	{
		int n = 0;
		for (int at = listing.IndexOf(fragment, System.StringComparison.Ordinal); at >= 0; at = listing.IndexOf(fragment, at + 1, System.StringComparison.Ordinal))
		{
			n++;
		}
		return n;
	}
}
