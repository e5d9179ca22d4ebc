using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using net.sf.saxon;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.type;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// Compiles the creation of attributes.
	/// </summary>
	public class FixedAttributeCompiler
	{
		/// <summary>
		/// Validates an attribute about to be written. The stack holds the outputter, the name,
		/// the type and the value, and does so afterwards. Under strict or lax validation the
		/// type is replaced by the one that the configuration finds for the attribute, whose
		/// NodeName is in the local nameVar; otherwise nothing is emitted.
		/// </summary>
		public static void generateAttributeValidationPushCode(CompilerService compiler, ValidatingInstruction instruction, SchemaType schemaType, int nameVar)
		{
			int validation = instruction.getValidationAction();
			if (validation != Validation.STRICT && validation != Validation.LAX)
			{
				return;
			}
			Generator generator = compiler.getCurrentGenerator();
			GeneratedMethodInfo method = compiler.getCurrentMethod();
			int valueVar = method.allocateLocal(ClassLiteral<java.lang.CharSequence>.Value);
			generator.storeLocal(valueVar);
			generator.pop();
			compiler.generateGetContext();
			generator.invokeInstanceMethod(ClassLiteral<XPathContext>.Value, "getConfiguration");
			generator.loadLocal(nameVar);
			generator.invokeInstanceMethod(ClassLiteral<NodeName>.Value, "getStructuredQName");
			generator.loadLocal(valueVar);
			generator.push(validation);
			generator.invokeInstanceMethod(ClassLiteral<Configuration>.Value, "validateAttribute", ClassLiteral<StructuredQName>.Value, ClassLiteral<java.lang.CharSequence>.Value, java.lang.Integer.TYPE);
			generator.loadLocal(valueVar);
			method.releaseLocal(valueVar);
		}
	}
}
