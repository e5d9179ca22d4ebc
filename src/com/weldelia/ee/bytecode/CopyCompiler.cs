/*
 * Generates bytecode that makes a shallow copy of the context item. compileToPush first stores the
 * context item in a local. It then chooses one emitter per item kind from the instruction's static
 * item type. When the static type cannot decide, it falls back to a run-time NodeInfo test and a
 * table switch on getNodeKind. Each emitter pushes the current outputter and then the call
 * arguments in parameter order before invoking the matching Outputter event. Document and element
 * copies bracket their content with pushNewOutputterInfo and popOutputterInfo when types are not
 * preserved. Every Generator operation goes through a static helper that looks up a handle on
 * first use and caches it.
 */
using com.weldelia.ee.bytecode.util;
using ikvm.@internal;
using IKVM.Attributes;
using IKVM.Runtime;
using Class = java.lang.Class;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// Push compiler for the Copy instruction. It keeps no per-instance state; the instance methods
	/// need this only to hand it to SwitchGenerator and to the document and element emitters.
	/// </summary>
	public class CopyCompiler : ToPushCompiler
	{
		/// <summary>
		/// Handle for Generator.invokeInstanceMethod. Like every handle field below, it starts null
		/// and is filled by its helper method on the first call, then reused by all later calls.
		/// </summary>
		internal static MHV<object, Class, string, Class[]> invokeInstanceMethodHandle;
		/// <summary>
		/// One CallerIdentity shared by every handle and class lookup in this class, created on
		/// first use by getCallerID.
		/// </summary>
		private static CallerID callerId;
		internal static MHV<object, int> storeLocalHandle;
		internal static MHV<object, int> loadLocalHandle;
		internal static MHV<object, Class, LabelInfo> ifInstanceHandle;
		internal static MHV<object, LabelInfo> goToHandle;
		internal static MHV<object, Class> checkClassHandle;
		/// <summary>
		/// The nested SwitchGenerator class, resolved by name in getSwitchGeneratorClass and
		/// checked by compileToPush just before a SwitchGenerator is built.
		/// </summary>
		internal static Class switchGeneratorClass;
		/// <summary>
		/// Constructor handle for SwitchGenerator. Its type parameters follow the constructor's
		/// seven arguments in order, with the Generator typed as object, and the last one is the
		/// new instance it returns.
		/// </summary>
		internal static MH<CopyCompiler, com.weldelia.ee.bytecode.util.CompilerService, net.sf.saxon.expr.instruct.Copy, int, object, java.util.List, LabelInfo, object> switchGeneratorConstructor;
		/// <summary>
		/// Handle for Generator.tableSwitch, which takes the key array, the case generator and a
		/// boolean flag.
		/// </summary>
		internal static MHV<object, int[], object, bool> tableSwitchHandle;
		internal static MHV<object, Class> newInstanceHandle;
		internal static MHV<object> dupHandle;
		internal static MHV<object, Class, Class[]> invokeConstructorHandle;
		/// <summary>
		/// Unlike the other handles, this one returns a value: the slot index that
		/// Generator.newLocal creates.
		/// </summary>
		internal static MH<object, Class, int> newLocalHandle;
		internal static MHV<object> swapHandle;
		internal static MHV<object> dupX1Handle;
		internal static MHV<object, object> ifNonNullHandle;
		internal static MHV<object, int> pushIntHandle;
		internal static MHV<object, Class, string, Class[]> invokeStaticMethodHandle;
		internal static MHV<object, LabelInfo> ifSameObjectHandle;
		internal static MHV<object, LabelInfo> ifTrueHandle;
		internal static MHV<object> pop2Handle;
		internal static MHV<object, object> ifNullHandle;
		internal static MHV<object, string> pushStringHandle;
		internal static MHV<object, int> concatenateStringsHandle;
		internal static MHV<object> throwExceptionHandle;
		internal static MHV<object> popHandle;
		internal static MHV<object, Class, string, Class> getStaticFieldHandle;
		internal static MHV<object, LabelInfo> ifFalseHandle;

		public CopyCompiler()
		{
		}

		/// <summary>
		/// Emits outputter.processingInstruction(name, value, location, 0) for a
		/// processing-instruction context item. The name comes from getDisplayName and the value
		/// from getStringValueCS. The item is loaded twice because the emitted code keeps no spare
		/// copy on the operand stack, and each argument must be pushed in the exact order of the
		/// parameter list given to invokeInstanceMethod.
		/// </summary>
		private static void compileCopyProcessingInstruction(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			com.weldelia.ee.bytecode.util.GeneratedMethodInfo methodInfo = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - PI");
			compiler.generateGetOutputter();
			CopyCompiler.loadLocal(gen, selectedItemVar);
			// selectedItemVar was allocated with type Item in compileToPush, so the item is cast
			// to NodeInfo before any NodeInfo method is invoked on it.
			CopyCompiler.checkClass(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getDisplayName", new Class[0]);
			CopyCompiler.loadLocal(gen, selectedItemVar);
			CopyCompiler.checkClass(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getStringValueCS", new Class[0]);
			// allocateStatic supplies the Location argument and push(gen, 0) supplies the trailing
			// int, matching the last two entries of the parameter list below.
			ExpressionCompiler.allocateStatic(compiler, expression.getLocation());
			CopyCompiler.push(gen, 0);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.@event.Outputter>.Value, "processingInstruction", new Class[] { ClassLiteral<string>.Value, ClassLiteral<java.lang.CharSequence>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE });
		}

		/// <summary>
		/// Emits outputter.comment(value, location, 0) for a comment node, where value is the
		/// node's getStringValueCS. The stack holds outputter, value, location and the int, in that
		/// order, when the call is made.
		/// </summary>
		private static void compileCopyComment(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Comment");
			compiler.generateGetOutputter();
			CopyCompiler.loadLocal(gen, selectedItemVar);
			CopyCompiler.checkClass(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getStringValueCS", new Class[0]);
			ExpressionCompiler.allocateStatic(compiler, expression.getLocation());
			CopyCompiler.push(gen, 0);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.@event.Outputter>.Value, "comment", new Class[] { ClassLiteral<java.lang.CharSequence>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE });
		}

		/// <summary>
		/// Emits the copy of an attribute node. The emitted code first builds a NodeName with
		/// NameOfNode.makeName and keeps it in a fresh local, leaving the outputter and the name on
		/// the stack. The schema type and the value then follow, chosen by the instruction's schema
		/// type and by preservingTypes. Every path that does not end in an error calls
		/// Outputter.attribute(NodeName, SimpleType, CharSequence, Location, int).
		/// </summary>
		private static void compileCopyAttribute(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.ValidatingInstruction expression, int selectedItemVar, bool preservingTypes)
		{
			object gen = compiler.getCurrentGenerator();
			com.weldelia.ee.bytecode.util.GeneratedMethodInfo methodInfo = compiler.getCurrentMethod();
			// Local slot for the NodeName. It is stored once and later passed to
			// FixedAttributeCompiler.generateAttributeValidationPushCode on the path without a
			// schema type.
			int num1 = methodInfo.allocateLocal(ClassLiteral<net.sf.saxon.om.NodeName>.Value);
			ExpressionCompiler.visitAnnotation(compiler, "Copy_Attribute");
			compiler.generateGetOutputter();
			object obj = gen;
			int num2 = selectedItemVar;
			CopyCompiler.loadLocal(obj, num2);
			object obj1 = gen;
			Class value = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
			CopyCompiler.checkClass(obj1, value);
			object obj2 = gen;
			Class value1 = ClassLiteral<net.sf.saxon.om.NameOfNode>.Value;
			Class[] valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NodeInfo>.Value };
			CopyCompiler.invokeStaticMethod(obj2, value1, "makeName", valueArray);
			object obj3 = gen;
			num2 = num1;
			// The name is stored and then reloaded: the slot keeps a copy for later readers, and
			// the reloaded copy becomes the first attribute() argument, just above the outputter.
			CopyCompiler.storeLocal(obj3, num2);
			object obj4 = gen;
			num2 = num1;
			CopyCompiler.loadLocal(obj4, num2);
			// A non-null schema type means validating against that type. A simple type that is not
			// namespace-sensitive is checked at run time. A namespace-sensitive simple type goes
			// to compiler.generateDynamicError with XTTE1545, and a complex type goes there with
			// XTTE1535; no attribute() call is emitted on those two paths.
			net.sf.saxon.type.SchemaType type = expression.getSchemaType();
			if (type != null)
			{
				if (type.isSimpleType())
				{
					ExpressionCompiler.visitAnnotation(compiler, "Copy_Attribute_withType");
					if (((net.sf.saxon.type.SimpleType)type).isNamespaceSensitive())
					{
						compiler.generateDynamicError("Cannot create a parentless attribute whose type is namespace-sensitive (such as xs:QName)", "XTTE1545", ((net.sf.saxon.expr.Expression)expression).getLocation(), true);
					}
					else
					{
						// Arguments for SimpleType.validateContent, in order: the type as
						// receiver, the node's string value, the DummyNamespaceResolver instance
						// and the configuration's conversion rules. The call leaves either a
						// ValidationFailure or null.
						ExpressionCompiler.allocateStatic(compiler, type);
						object obj5 = gen;
						num2 = selectedItemVar;
						CopyCompiler.loadLocal(obj5, num2);
						object obj6 = gen;
						Class value2 = ClassLiteral<net.sf.saxon.om.Item>.Value;
						CopyCompiler.invokeInstanceMethod(obj6, value2, "getStringValueCS", new Class[0]);
						ExpressionCompiler.allocateStatic(compiler, net.sf.saxon.expr.instruct.DummyNamespaceResolver.getInstance());
						ExpressionCompiler.allocateStatic(compiler, compiler.getConfiguration().getConversionRules());
						object obj7 = gen;
						Class @class = ClassLiteral<net.sf.saxon.type.SimpleType>.Value;
						valueArray = new Class[] { ClassLiteral<java.lang.CharSequence>.Value, ClassLiteral<net.sf.saxon.om.NamespaceResolver>.Value, ClassLiteral<net.sf.saxon.lib.ConversionRules>.Value };
						CopyCompiler.invokeInstanceMethod(obj7, @class, "validateContent", valueArray);
						// At this point the stack holds outputter, name and result. The dup lets
						// ifNull consume one copy while both branches keep the other: the null
						// path pops it at validationOk, and the failure path turns it into the
						// exception.
						LabelInfo labelInfo = methodInfo.newLabel("validationOk");
						CopyCompiler.dup(gen);
						object obj8 = gen;
						object obj9 = labelInfo.label();
						CopyCompiler.ifNull(obj8, obj9);
						// Failure path trace, starting from [r]. Two dups give [r, r, r].
						// getMessage turns the top r into msg. The prefix is pushed and swapped,
						// giving [r, r, prefix, msg]. concatenateStrings(2) joins them, and
						// setMessage consumes one r plus the string. makeException turns the last
						// r into the exception that is thrown. For example, a message "bad"
						// becomes "Attribute being copied does not match the required type. bad".
						CopyCompiler.dup(gen);
						CopyCompiler.dup(gen);
						object obj10 = gen;
						Class value3 = ClassLiteral<net.sf.saxon.type.ValidationFailure>.Value;
						CopyCompiler.invokeInstanceMethod(obj10, value3, "getMessage", new Class[0]);
						object obj11 = gen;
						CopyCompiler.push(obj11, "Attribute being copied does not match the required type. ");
						// The swap puts the prefix below the message, so the concatenated text
						// reads prefix first, then the original message.
						CopyCompiler.swap(gen);
						object obj12 = gen;
						int num3 = 2;
						CopyCompiler.concatenateStrings(obj12, num3);
						object obj13 = gen;
						Class class1 = ClassLiteral<net.sf.saxon.type.ValidationFailure>.Value;
						valueArray = new Class[] { ClassLiteral<string>.Value };
						CopyCompiler.invokeInstanceMethod(obj13, class1, "setMessage", valueArray);
						object obj14 = gen;
						Class value4 = ClassLiteral<net.sf.saxon.type.ValidationFailure>.Value;
						CopyCompiler.invokeInstanceMethod(obj14, value4, "makeException", new Class[0]);
						CopyCompiler.throwException(gen);
						// Only a null result reaches this label. pop discards it, so only the
						// outputter and the name stay under the attribute() arguments.
						methodInfo.placeLabel(labelInfo);
						CopyCompiler.pop(gen);
						// The type is pushed again because the copy pushed for validateContent was
						// consumed as that call's receiver.
						ExpressionCompiler.allocateStatic(compiler, type);
						object obj15 = gen;
						num2 = selectedItemVar;
						CopyCompiler.loadLocal(obj15, num2);
						object obj16 = gen;
						Class value5 = ClassLiteral<net.sf.saxon.om.Item>.Value;
						CopyCompiler.invokeInstanceMethod(obj16, value5, "getStringValueCS", new Class[0]);
						ExpressionCompiler.allocateStatic(compiler, ((net.sf.saxon.expr.Expression)expression).getLocation());
						object obj17 = gen;
						num2 = 0;
						CopyCompiler.push(obj17, num2);
						object obj18 = gen;
						Class class2 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
						valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NodeName>.Value, ClassLiteral<net.sf.saxon.type.SimpleType>.Value, ClassLiteral<java.lang.CharSequence>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE };
						CopyCompiler.invokeInstanceMethod(obj18, class2, "attribute", valueArray);
					}
				}
				else
				{
					compiler.generateDynamicError("Cannot validate an attribute against a complex type", "XTTE1535", ((net.sf.saxon.expr.Expression)expression).getLocation(), true);
				}
			}
			else
			{
				// Without a schema type, preservingTypes carries over the node's own type
				// annotation; otherwise the attribute is annotated with
				// BuiltInAtomicType.UNTYPED_ATOMIC.
				if (preservingTypes)
				{
					object obj19 = gen;
					num2 = selectedItemVar;
					CopyCompiler.loadLocal(obj19, num2);
					object obj20 = gen;
					Class value6 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
					CopyCompiler.checkClass(obj20, value6);
					object obj21 = gen;
					Class value7 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
					CopyCompiler.invokeInstanceMethod(obj21, value7, "getSchemaType", new Class[0]);
					// The annotation is duplicated so that one copy survives both tests and
					// becomes the SimpleType argument at notSensitive. The first test calls
					// annotation.equals(UNTYPED_ATOMIC) and, when it is true, jumps straight to
					// notSensitive. An untypedAtomic annotation is therefore never cast to
					// SimpleType or asked isNamespaceSensitive.
					CopyCompiler.dup(gen);
					LabelInfo labelInfo1 = methodInfo.newLabel("notSensitive");
					object obj22 = gen;
					Class class3 = ClassLiteral<net.sf.saxon.type.BuiltInAtomicType>.Value;
					Class value8 = ClassLiteral<net.sf.saxon.type.BuiltInAtomicType>.Value;
					CopyCompiler.getStaticField(obj22, class3, "UNTYPED_ATOMIC", value8);
					object obj23 = gen;
					Class value9 = ClassLiteral<object>.Value;
					CopyCompiler.invokeInstanceMethod(obj23, value9, "equals", new Class[] { ClassLiteral<object>.Value });
					object obj24 = gen;
					CopyCompiler.ifTrue(obj24, labelInfo1);
					// Only annotations other than UNTYPED_ATOMIC reach this point. A second dup
					// feeds the cast and isNamespaceSensitive, and a false result jumps to
					// notSensitive, skipping the error.
					CopyCompiler.dup(gen);
					object obj25 = gen;
					CopyCompiler.checkClass(obj25, ClassLiteral<net.sf.saxon.type.SimpleType>.Value);
					object obj26 = gen;
					Class value10 = ClassLiteral<net.sf.saxon.type.SimpleType>.Value;
					CopyCompiler.invokeInstanceMethod(obj26, value10, "isNamespaceSensitive", new Class[0]);
					object obj27 = gen;
					CopyCompiler.ifFalse(obj27, labelInfo1);
					string message = "Cannot preserve type annotation when copying an attribute with namespace-sensitive content";
					// The error code depends on the package's language: XTTE0950 when isXSLT() is
					// true, and XQTY0086 otherwise.
					string errorCode = ((net.sf.saxon.expr.instruct.Instruction)expression).getPackageData().isXSLT() ? "XTTE0950" : "XQTY0086";
					compiler.generateDynamicError(message, errorCode, ((net.sf.saxon.expr.Expression)expression).getLocation(), true);
					methodInfo.placeLabel(labelInfo1);
					object obj29 = gen;
					// All paths that survive meet here with outputter, name and annotation on the
					// stack. The cast gives the annotation the SimpleType static type that
					// attribute() is declared with.
					CopyCompiler.checkClass(obj29, ClassLiteral<net.sf.saxon.type.SimpleType>.Value);
				}
				else
				{
					object obj30 = gen;
					Class value11 = ClassLiteral<net.sf.saxon.type.BuiltInAtomicType>.Value;
					Class value12 = ClassLiteral<net.sf.saxon.type.BuiltInAtomicType>.Value;
					CopyCompiler.getStaticField(obj30, value11, "UNTYPED_ATOMIC", value12);
				}
				// Shared tail for both branches without a schema type. It pushes the node's string
				// value, hands the name slot num1 to
				// FixedAttributeCompiler.generateAttributeValidationPushCode, then pushes the
				// location and 0 before calling attribute().
				object obj31 = gen;
				num2 = selectedItemVar;
				CopyCompiler.loadLocal(obj31, num2);
				object obj32 = gen;
				Class value13 = ClassLiteral<net.sf.saxon.om.Item>.Value;
				CopyCompiler.invokeInstanceMethod(obj32, value13, "getStringValueCS", new Class[0]);
				FixedAttributeCompiler.generateAttributeValidationPushCode(compiler, expression, null, num1);
				ExpressionCompiler.allocateStatic(compiler, ((net.sf.saxon.expr.Expression)expression).getLocation());
				object obj33 = gen;
				num2 = 0;
				CopyCompiler.push(obj33, num2);
				object obj34 = gen;
				Class class4 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NodeName>.Value, ClassLiteral<net.sf.saxon.type.SimpleType>.Value, ClassLiteral<java.lang.CharSequence>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE };
				CopyCompiler.invokeInstanceMethod(obj34, class4, "attribute", valueArray);
			}
		}

		/// <summary>
		/// Emits the copy of an element node: the start tag from the node's name, namespace output,
		/// the compiled content expression, and endElement. When types are not preserved, an
		/// element validator is put in place before the start tag. The popOutputterInfo after
		/// endElement depends on the same isPreservingTypes() test, so the outputter-info push and
		/// pop stay paired.
		/// </summary>
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		private void compileCopyElement(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.Copy expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			com.weldelia.ee.bytecode.util.GeneratedMethodInfo methodInfo = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Element");
			net.sf.saxon.expr.Expression contentExpression = expression.getContentExpression();
			net.sf.saxon.s9api.Location location = expression.getLocation();
			// Bit flags passed to startElement. 128 is set when namespaces are not bequeathed to
			// children, 65536 when they are not inherited from the parent, and 524288 is always
			// set. With both settings false the value is 128 | 65536 | 524288 = 589952; with both
			// true it is 524288.
			int num = 0;
			if (!expression.isBequeathNamespacesToChildren())
			{
				num = num | 128;
			}
			if (!expression.isInheritNamespacesFromParent())
			{
				num = num | 65536;
			}
			num = num | 524288;
			object obj = gen;
			Class value = ClassLiteral<net.sf.saxon.om.NodeName>.Value;
			// Name slot from gen.newLocal, stored once from NameOfNode.makeName. It is read later
			// for setTopLevelElement when types are not preserved, for startElement, and for the
			// namespace binding when namespaces are not copied.
			int num1 = CopyCompiler.newLocal(obj, value);
			object obj1 = gen;
			int num2 = selectedItemVar;
			CopyCompiler.loadLocal(obj1, num2);
			object obj2 = gen;
			Class value1 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
			CopyCompiler.checkClass(obj2, value1);
			object obj3 = gen;
			Class value2 = ClassLiteral<net.sf.saxon.om.NameOfNode>.Value;
			Class[] valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NodeInfo>.Value };
			CopyCompiler.invokeStaticMethod(obj3, value2, "makeName", valueArray);
			object obj4 = gen;
			num2 = num1;
			CopyCompiler.storeLocal(obj4, num2);
			object obj5 = gen;
			Class value3 = ClassLiteral<net.sf.saxon.@event.Receiver>.Value;
			// Slot num3 starts as the current outputter. It is replaced by a
			// ComplexContentOutputter wrapper only when a validator distinct from the outputter is
			// built.
			int num3 = CopyCompiler.newLocal(obj5, value3);
			compiler.generateGetOutputter();
			object obj6 = gen;
			num2 = num3;
			CopyCompiler.storeLocal(obj6, num2);
			if (!expression.isPreservingTypes())
			{
				// Stack trace up to getElementValidator. First come the configuration and the
				// outputter. Next is a new ParseOptions built with the ParseOptions(ParseOptions)
				// constructor from the instruction's validation options. A further dup lets
				// setTopLevelElement(name.getStructuredQName()) run on it while one reference
				// stays as an argument. Once the location is pushed, the configuration's
				// getElementValidator(outputter, options, location) leaves the validator.
				compiler.generateGetContext();
				object obj7 = gen;
				Class @class = ClassLiteral<net.sf.saxon.expr.XPathContext>.Value;
				CopyCompiler.invokeInstanceMethod(obj7, @class, "getConfiguration", new Class[0]);
				compiler.generateGetOutputter();
				object obj8 = gen;
				Class value4 = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				CopyCompiler.newInstance(obj8, value4);
				CopyCompiler.dup(gen);
				ExpressionCompiler.allocateStatic(compiler, expression.getValidationOptions());
				object obj9 = gen;
				Class class1 = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value };
				CopyCompiler.invokeConstructor(obj9, class1, valueArray);
				CopyCompiler.dup(gen);
				object obj10 = gen;
				num2 = num1;
				CopyCompiler.loadLocal(obj10, num2);
				object obj11 = gen;
				Class value5 = ClassLiteral<net.sf.saxon.om.NodeName>.Value;
				CopyCompiler.invokeInstanceMethod(obj11, value5, "getStructuredQName", new Class[0]);
				object obj12 = gen;
				Class value6 = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.StructuredQName>.Value };
				CopyCompiler.invokeInstanceMethod(obj12, value6, "setTopLevelElement", valueArray);
				ExpressionCompiler.allocateStatic(compiler, location);
				object obj13 = gen;
				Class value7 = ClassLiteral<net.sf.saxon.Configuration>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.@event.Receiver>.Value, ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value };
				CopyCompiler.invokeInstanceMethod(obj13, value7, "getElementValidator", valueArray);
				// The validator goes into its own local so it can be compared with the outputter
				// and, if it differs, wrapped.
				int num4 = methodInfo.allocateLocal(ClassLiteral<net.sf.saxon.@event.Receiver>.Value);
				object obj14 = gen;
				num2 = num4;
				CopyCompiler.storeLocal(obj14, num2);
				object obj15 = gen;
				num2 = num4;
				CopyCompiler.loadLocal(obj15, num2);
				object obj16 = gen;
				num2 = num3;
				CopyCompiler.loadLocal(obj16, num2);
				// If the validator is the very object held in num3, slot num3 keeps the outputter.
				// Otherwise the emitted code stores new ComplexContentOutputter(validator) into
				// num3.
				LabelInfo labelInfo = methodInfo.newLabel("sameReceiver");
				object obj17 = gen;
				CopyCompiler.ifSameObject(obj17, labelInfo);
				object obj18 = gen;
				Class value8 = ClassLiteral<net.sf.saxon.@event.ComplexContentOutputter>.Value;
				CopyCompiler.newInstance(obj18, value8);
				CopyCompiler.dup(gen);
				object obj19 = gen;
				num2 = num4;
				CopyCompiler.loadLocal(obj19, num2);
				object obj20 = gen;
				Class class2 = ClassLiteral<net.sf.saxon.@event.ComplexContentOutputter>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.@event.Receiver>.Value };
				CopyCompiler.invokeConstructor(obj20, class2, valueArray);
				object obj21 = gen;
				num2 = num3;
				CopyCompiler.storeLocal(obj21, num2);
				// Both paths meet here. The receiver in num3 is loaded and pushNewOutputterInfo is
				// called with it on top of the stack. popOutputterInfo after endElement undoes
				// this.
				methodInfo.placeLabel(labelInfo);
				object obj22 = gen;
				num2 = num3;
				CopyCompiler.loadLocal(obj22, num2);
				compiler.pushNewOutputterInfo(gen);
			}
			// Base URI step: when outputter.getSystemId() is null, the emitted code sets it to the
			// node's getBaseURI(); otherwise it jumps to nonNullSystemId and keeps the existing
			// value. It runs after any validator has been pushed.
			LabelInfo labelInfo1 = methodInfo.newLabel("nonNullSystemId");
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Element - Base URI");
			compiler.generateGetOutputter();
			object obj23 = gen;
			Class class3 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			CopyCompiler.invokeInstanceMethod(obj23, class3, "getSystemId", new Class[0]);
			object obj24 = gen;
			object obj25 = labelInfo1.label();
			CopyCompiler.ifNonNull(obj24, obj25);
			compiler.generateGetOutputter();
			object obj26 = gen;
			num2 = selectedItemVar;
			CopyCompiler.loadLocal(obj26, num2);
			object obj27 = gen;
			Class class4 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
			CopyCompiler.checkClass(obj27, class4);
			object obj28 = gen;
			Class value9 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
			CopyCompiler.invokeInstanceMethod(obj28, value9, "getBaseURI", new Class[0]);
			object obj29 = gen;
			Class value10 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			valueArray = new Class[] { ClassLiteral<string>.Value };
			CopyCompiler.invokeInstanceMethod(obj29, value10, "setSystemId", valueArray);
			methodInfo.placeLabel(labelInfo1);
			// startElement takes its arguments in this order: the outputter, the name from slot
			// num1, the schema type, the location, and the flag word computed in num.
			compiler.generateGetOutputter();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Element - NameOfNode");
			object obj30 = gen;
			num2 = num1;
			CopyCompiler.loadLocal(obj30, num2);
			// The new element is annotated AnyType when getValidationAction() returns PRESERVE, and
			// Untyped otherwise.
			java.lang.Enum @enum = expression.getValidationAction() != net.sf.saxon.lib.Validation.PRESERVE ? net.sf.saxon.type.Untyped.getInstance() : net.sf.saxon.type.AnyType.getInstance();
			ExpressionCompiler.allocateStatic(compiler, @enum);
			ExpressionCompiler.allocateStatic(compiler, location);
			object obj32 = gen;
			num2 = num;
			CopyCompiler.push(obj32, num2);
			object obj33 = gen;
			Class value11 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NodeName>.Value, ClassLiteral<net.sf.saxon.type.SchemaType>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE };
			CopyCompiler.invokeInstanceMethod(obj33, value11, "startElement", valueArray);
			// With copy-namespaces on, all of the node's getAllNamespaces() go to namespaces(set,
			// 0). Otherwise only the binding of the element's own name is considered.
			if (expression.isCopyNamespaces())
			{
				compiler.generateGetOutputter();
				object obj34 = gen;
				num2 = selectedItemVar;
				CopyCompiler.loadLocal(obj34, num2);
				object obj35 = gen;
				Class value12 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
				CopyCompiler.invokeInstanceMethod(obj35, value12, "getAllNamespaces", new Class[0]);
				object obj36 = gen;
				num2 = 0;
				CopyCompiler.push(obj36, num2);
				object obj37 = gen;
				Class class5 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NamespaceBindingSet>.Value, java.lang.Integer.TYPE };
				CopyCompiler.invokeInstanceMethod(obj37, class5, "namespaces", valueArray);
			}
			else
			{
				compiler.generateGetOutputter();
				LabelInfo labelInfo2 = methodInfo.newLabel("defaultUndecl");
				LabelInfo labelInfo3 = methodInfo.newLabel("fi");
				object obj38 = gen;
				num2 = num1;
				CopyCompiler.loadLocal(obj38, num2);
				object obj39 = gen;
				Class value13 = ClassLiteral<net.sf.saxon.om.NodeName>.Value;
				CopyCompiler.invokeInstanceMethod(obj39, value13, "getNamespaceBinding", new Class[0]);
				// The stack is outputter, binding. The dup keeps the binding for namespaces()
				// after isDefaultUndeclaration consumes one copy. A default undeclaration jumps to
				// defaultUndecl, where pop2 discards both outputter and binding and nothing is
				// output. Any other binding is passed as the NamespaceBindingSet with flag 0, and
				// goTo then skips the pop2.
				CopyCompiler.dup(gen);
				object obj40 = gen;
				Class value14 = ClassLiteral<net.sf.saxon.om.NamespaceBinding>.Value;
				CopyCompiler.invokeInstanceMethod(obj40, value14, "isDefaultUndeclaration", new Class[0]);
				object obj41 = gen;
				CopyCompiler.ifTrue(obj41, labelInfo2);
				object obj42 = gen;
				num2 = 0;
				CopyCompiler.push(obj42, num2);
				object obj43 = gen;
				Class class6 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
				valueArray = new Class[] { ClassLiteral<net.sf.saxon.om.NamespaceBindingSet>.Value, java.lang.Integer.TYPE };
				CopyCompiler.invokeInstanceMethod(obj43, class6, "namespaces", valueArray);
				object obj44 = gen;
				CopyCompiler.goTo(obj44, labelInfo3);
				methodInfo.placeLabel(labelInfo2);
				CopyCompiler.pop2(gen);
				methodInfo.placeLabel(labelInfo3);
			}
			// The content is compiled after startElement and the namespace step, so its events
			// fall inside the new element, and before endElement closes it.
			compiler.compileToPush(contentExpression);
			compiler.generateGetOutputter();
			object obj45 = gen;
			Class class7 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			CopyCompiler.invokeInstanceMethod(obj45, class7, "endElement", new Class[0]);
			if (!expression.isPreservingTypes())
			{
				compiler.popOutputterInfo();
			}
			methodInfo.releaseLocal(num1);
		}

		/// <summary>
		/// Emits the copy of a document node. The sequence is optional document validation, then
		/// the base URI, startDocument, the node's unparsed entities, the compiled content and
		/// endDocument. As in compileCopyElement, pushNewOutputterInfo and popOutputterInfo both
		/// depend on isPreservingTypes() being false. Unlike the element path, the
		/// ComplexContentOutputter wrapper is built around the document validator with no identity
		/// test.
		/// </summary>
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		private void compileCopyDocument(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.Copy expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			com.weldelia.ee.bytecode.util.GeneratedMethodInfo methodInfo = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Document");
			if (!expression.isPreservingTypes())
			{
				// The emitted code builds ParseOptions from the instruction's validation options
				// with the copying constructor and stores it in the new slot num. It then sets
				// NoElementsSpaceStrippingRule on it before any validator sees it.
				object obj = gen;
				Class value = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				CopyCompiler.newInstance(obj, value);
				CopyCompiler.dup(gen);
				ExpressionCompiler.allocateStatic(compiler, expression.getValidationOptions());
				object obj1 = gen;
				Class @class = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				Class[] valueArray = new Class[] { ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value };
				CopyCompiler.invokeConstructor(obj1, @class, valueArray);
				object obj2 = gen;
				Class value1 = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				int num = CopyCompiler.newLocal(obj2, value1);
				object obj3 = gen;
				int num1 = num;
				CopyCompiler.storeLocal(obj3, num1);
				object obj4 = gen;
				int num2 = num;
				CopyCompiler.loadLocal(obj4, num2);
				ExpressionCompiler.allocateStatic(compiler, net.sf.saxon.om.NoElementsSpaceStrippingRule.getInstance());
				object obj5 = gen;
				Class value2 = ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value;
				Class[] classArray = new Class[] { ClassLiteral<net.sf.saxon.om.SpaceStrippingRule>.Value };
				CopyCompiler.invokeInstanceMethod(obj5, value2, "setSpaceStrippingRule", classArray);
				// Trace: the context is pushed and duplicated to [ctx, ctx]. getConfiguration
				// turns the top into config, and swap gives [config, ctx]. Loading the options
				// gives [config, ctx, options] for config.prepareValidationReporting(ctx,
				// options). The context serves both as the source of the receiver and as an
				// argument, so it is duplicated rather than fetched twice.
				compiler.generateGetContext();
				CopyCompiler.dup(gen);
				object obj6 = gen;
				Class class1 = ClassLiteral<net.sf.saxon.expr.XPathContext>.Value;
				CopyCompiler.invokeInstanceMethod(obj6, class1, "getConfiguration", new Class[0]);
				CopyCompiler.swap(gen);
				object obj7 = gen;
				int num3 = num;
				CopyCompiler.loadLocal(obj7, num3);
				object obj8 = gen;
				Class value3 = ClassLiteral<net.sf.saxon.Configuration>.Value;
				Class[] valueArray1 = new Class[] { ClassLiteral<net.sf.saxon.expr.XPathContext>.Value, ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value };
				CopyCompiler.invokeInstanceMethod(obj8, value3, "prepareValidationReporting", valueArray1);
				// getDocumentValidator(Receiver, String, ParseOptions, Location) is called on the
				// configuration with the outputter, the node's base URI, the options from slot num
				// and the location. It leaves the validator on the stack.
				compiler.generateGetContext();
				object obj9 = gen;
				Class value4 = ClassLiteral<net.sf.saxon.expr.XPathContext>.Value;
				CopyCompiler.invokeInstanceMethod(obj9, value4, "getConfiguration", new Class[0]);
				compiler.generateGetOutputter();
				object obj10 = gen;
				num3 = selectedItemVar;
				CopyCompiler.loadLocal(obj10, num3);
				object obj11 = gen;
				Class value5 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
				CopyCompiler.invokeInstanceMethod(obj11, value5, "getBaseURI", new Class[0]);
				object obj12 = gen;
				num3 = num;
				CopyCompiler.loadLocal(obj12, num3);
				ExpressionCompiler.allocateStatic(compiler, expression.getLocation());
				object obj13 = gen;
				Class class2 = ClassLiteral<net.sf.saxon.Configuration>.Value;
				Class[] valueArray2 = new Class[] { ClassLiteral<net.sf.saxon.@event.Receiver>.Value, ClassLiteral<string>.Value, ClassLiteral<net.sf.saxon.lib.ParseOptions>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value };
				CopyCompiler.invokeInstanceMethod(obj13, class2, "getDocumentValidator", valueArray2);
				// Wrapping trace: [v] becomes [v, cco] after newInstance. dupX1 gives [cco, v,
				// cco], and swap gives [cco, cco, v]. The constructor consumes [cco, v], leaving
				// one initialised wrapper for pushNewOutputterInfo.
				object obj14 = gen;
				Class value6 = ClassLiteral<net.sf.saxon.@event.ComplexContentOutputter>.Value;
				CopyCompiler.newInstance(obj14, value6);
				CopyCompiler.dupX1(gen);
				CopyCompiler.swap(gen);
				object obj15 = gen;
				Class class3 = ClassLiteral<net.sf.saxon.@event.ComplexContentOutputter>.Value;
				Class[] valueArray3 = new Class[] { ClassLiteral<net.sf.saxon.@event.Receiver>.Value };
				CopyCompiler.invokeConstructor(obj15, class3, valueArray3);
				compiler.pushNewOutputterInfo(gen);
			}
			// Same base URI step as in the element copy, applied to the outputter that is now
			// current. setSystemId(node.getBaseURI()) runs only when getSystemId() returns null.
			LabelInfo labelInfo = methodInfo.newLabel("baseUriOk");
			compiler.generateGetOutputter();
			object obj16 = gen;
			Class class4 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			CopyCompiler.invokeInstanceMethod(obj16, class4, "getSystemId", new Class[0]);
			object obj17 = gen;
			object obj18 = labelInfo.label();
			CopyCompiler.ifNonNull(obj17, obj18);
			compiler.generateGetOutputter();
			object obj19 = gen;
			int num4 = selectedItemVar;
			CopyCompiler.loadLocal(obj19, num4);
			object obj21 = gen;
			Class value8 = ClassLiteral<net.sf.saxon.om.NodeInfo>.Value;
			CopyCompiler.invokeInstanceMethod(obj21, value8, "getBaseURI", new Class[0]);
			object obj22 = gen;
			Class value9 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			Class[] valueArray4 = new Class[] { ClassLiteral<string>.Value };
			CopyCompiler.invokeInstanceMethod(obj22, value9, "setSystemId", valueArray4);
			methodInfo.placeLabel(labelInfo);
			// startDocument gets flag 0. Unparsed entities are copied after it and before the
			// content, so they precede every content event.
			compiler.generateGetOutputter();
			object obj23 = gen;
			num4 = 0;
			CopyCompiler.push(obj23, num4);
			object obj24 = gen;
			Class class5 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			Class[] classArray1 = new Class[] { java.lang.Integer.TYPE };
			CopyCompiler.invokeInstanceMethod(obj24, class5, "startDocument", classArray1);
			this.compileCopyUnparsedEntities(compiler, selectedItemVar);
			compiler.compileToPush(expression.getContentExpression());
			compiler.generateGetOutputter();
			object obj25 = gen;
			Class value10 = ClassLiteral<net.sf.saxon.@event.Outputter>.Value;
			CopyCompiler.invokeInstanceMethod(obj25, value10, "endDocument", new Class[0]);
			if (!expression.isPreservingTypes())
			{
				compiler.popOutputterInfo();
			}
		}

		/// <summary>
		/// Emits outputter.characters(node.getStringValueCS(), location, 0) for a text context
		/// node. It is protected internal and is also called directly by SwitchGenerator for node
		/// kind 3.
		/// </summary>
		protected internal static void compileCopyText(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			com.weldelia.ee.bytecode.util.GeneratedMethodInfo methodInfo = compiler.getCurrentMethod();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Text");
			compiler.generateGetOutputter();
			CopyCompiler.loadLocal(gen, selectedItemVar);
			CopyCompiler.checkClass(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getStringValueCS", new Class[0]);
			methodInfo.newLabel("nonEmptyFi");
			ExpressionCompiler.allocateStatic(compiler, expression.getLocation());
			CopyCompiler.push(gen, 0);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.@event.Outputter>.Value, "characters", new Class[] { ClassLiteral<java.lang.CharSequence>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE });
		}

		/// <summary>
		/// Emits outputter.namespace(first, second, 0) from a namespace node, where first is its
		/// getLocalPart and second is its getStringValue. Trace: [out, node] → dup → [out, node,
		/// node] → getLocalPart → [out, node, local] → swap → [out, local, node] → getStringValue →
		/// [out, local, value], then 0 is pushed.
		/// </summary>
		protected internal static void compileCopyNamespace(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			ExpressionCompiler.visitAnnotation(compiler, "Copy - Namespace");
			compiler.generateGetOutputter();
			CopyCompiler.loadLocal(gen, selectedItemVar);
			CopyCompiler.checkClass(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value);
			CopyCompiler.dup(gen);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getLocalPart", new Class[0]);
			CopyCompiler.swap(gen);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getStringValue", new Class[0]);
			CopyCompiler.push(gen, 0);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.@event.Outputter>.Value, "namespace", new Class[] { ClassLiteral<string>.Value, ClassLiteral<string>.Value, java.lang.Integer.TYPE });
		}

		/// <summary>
		/// Emits outputter.append(item, location, 524288) for an atomic value or function item. The
		/// Item-typed local is passed without a cast because append takes an Item, and the flag is
		/// the same 524288 that compileCopyElement always sets.
		/// </summary>
		private static void compileCopyNonNode(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			ExpressionCompiler.visitAnnotation(compiler, "Copy_NonNode");
			compiler.generateGetOutputter();
			CopyCompiler.loadLocal(gen, selectedItemVar);
			ExpressionCompiler.allocateStatic(compiler, expression.getLocation());
			CopyCompiler.push(gen, 524288);
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.@event.Outputter>.Value, "append", new Class[] { ClassLiteral<net.sf.saxon.om.Item>.Value, ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE });
		}

		/// <summary>
		/// Emits the static call Copy.copyUnparsedEntities(NodeInfo, Outputter), pushing the item
		/// first and the outputter second to match the parameter order. Only compileCopyDocument
		/// calls it.
		/// </summary>
		private void compileCopyUnparsedEntities(com.weldelia.ee.bytecode.util.CompilerService compiler, int selectedItemVar)
		{
			object gen = compiler.getCurrentGenerator();
			CopyCompiler.loadLocal(gen, selectedItemVar);
			compiler.generateGetOutputter();
			CopyCompiler.invokeStaticMethod(gen, ClassLiteral<net.sf.saxon.expr.instruct.Copy>.Value, "copyUnparsedEntities", new Class[] { ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, ClassLiteral<net.sf.saxon.@event.Outputter>.Value });
		}

		/// <summary>
		/// Entry point for a Copy expression. It stores the context item in a new Item local, then
		/// tests the static item type in this order: document, element, attribute, text, comment,
		/// processing-instruction and namespace node kinds, then atomic types and function types.
		/// The first match selects a single emitter with no run-time test. Only when none matches
		/// is a run-time dispatch emitted. Every path ends at copyEnd, after which the item local
		/// is released.
		/// </summary>
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		public override void compileToPush(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression)
		{
			net.sf.saxon.Configuration configuration = compiler.getConfiguration();
			net.sf.saxon.type.TypeHierarchy typeHierarchy = configuration.getTypeHierarchy();
			object gen = compiler.getCurrentGenerator();
			com.weldelia.ee.bytecode.util.GeneratedMethodInfo methodInfo = compiler.getCurrentMethod();
			// Records the expression's line number before any code for it is emitted.
			ExpressionCompiler.visitLineNumber(compiler, gen, expression);
			net.sf.saxon.expr.instruct.Copy copyInstruction = (net.sf.saxon.expr.instruct.Copy)expression;
			net.sf.saxon.type.ItemType itemType = copyInstruction.getItemType();
			// The emitted code fetches the context item once; every emitter then reads it from
			// selectedItemVar instead of asking the context again.
			compiler.generateGetContext();
			CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.expr.XPathContext>.Value, "getContextItem", new Class[0]);
			int selectedItemVar = methodInfo.allocateLocal(ClassLiteral<net.sf.saxon.om.Item>.Value);
			CopyCompiler.storeLocal(gen, selectedItemVar);
			// copyEnd is the common exit. The non-node branch of the run-time test and
			// SwitchGenerator.generateDefault jump to it, and it is placed after the whole
			// dispatch.
			LabelInfo copyEnd = methodInfo.newLabel("copyEnd");
			// Order matters: a type that is a subtype of several tests is handled by the first
			// one. For example, a static type of element() matches ELEMENT, and only
			// compileCopyElement's code is emitted.
			if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.DOCUMENT))
			{
				this.compileCopyDocument(compiler, copyInstruction, selectedItemVar);
			}
			else
			{
				if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.ELEMENT))
				{
					this.compileCopyElement(compiler, copyInstruction, selectedItemVar);
				}
				else
				{
					if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.ATTRIBUTE))
					{
						CopyCompiler.compileCopyAttribute(compiler, copyInstruction, selectedItemVar, copyInstruction.isPreservingTypes());
					}
					else
					{
						if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.TEXT))
						{
							CopyCompiler.compileCopyText(compiler, copyInstruction, selectedItemVar);
						}
						else
						{
							if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.COMMENT))
							{
								CopyCompiler.compileCopyComment(compiler, copyInstruction, selectedItemVar);
							}
							else
							{
								if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.PROCESSING_INSTRUCTION))
								{
									CopyCompiler.compileCopyProcessingInstruction(compiler, copyInstruction, selectedItemVar);
								}
								else
								{
									if (typeHierarchy.isSubType(itemType, net.sf.saxon.pattern.NodeKindTest.NAMESPACE))
									{
										CopyCompiler.compileCopyNamespace(compiler, copyInstruction, selectedItemVar);
									}
									else
									{
										if (typeHierarchy.isSubType(itemType, net.sf.saxon.type.BuiltInAtomicType.ANY_ATOMIC))
										{
											CopyCompiler.compileCopyNonNode(compiler, copyInstruction, selectedItemVar);
										}
										else
										{
											if (typeHierarchy.isSubType(itemType, net.sf.saxon.type.AnyFunctionType.getInstance()))
											{
												CopyCompiler.compileCopyNonNode(compiler, copyInstruction, selectedItemVar);
											}
											else
											{
												// Reached only when the static type is a subtype of
												// neither BuiltInAtomicType.ANY_ATOMIC nor AnyFunctionType.
												// If either relationship differs from Affinity.DISJOINT,
												// a run-time NodeInfo instanceof test is emitted.
												// Non-nodes are appended by compileCopyNonNode and
												// jump to copyEnd, and nodes continue at copyNode.
												// When both are DISJOINT, no test is emitted and the item
												// is cast to NodeInfo directly below.
												if (typeHierarchy.relationship(itemType, net.sf.saxon.type.BuiltInAtomicType.ANY_ATOMIC) != net.sf.saxon.type.Affinity.DISJOINT || typeHierarchy.relationship(itemType, net.sf.saxon.type.AnyFunctionType.getInstance()) != net.sf.saxon.type.Affinity.DISJOINT)
												{
													// At run time a NodeInfo jumps to copyNode. Anything
													// else is appended by compileCopyNonNode and then
													// jumps past the switch to copyEnd.
													LabelInfo copyNode = methodInfo.newLabel("copyNode");
													CopyCompiler.loadLocal(gen, selectedItemVar);
													CopyCompiler.ifInstance(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, copyNode);
													CopyCompiler.compileCopyNonNode(compiler, copyInstruction, selectedItemVar);
													CopyCompiler.goTo(gen, copyEnd);
													methodInfo.placeLabel(copyNode);
												}
												// From here on the item is a node, and its
												// getNodeKind() result is the switch key.
												CopyCompiler.loadLocal(gen, selectedItemVar);
												CopyCompiler.checkClass(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value);
												CopyCompiler.invokeInstanceMethod(gen, ClassLiteral<net.sf.saxon.om.NodeInfo>.Value, "getNodeKind", new Class[0]);
												// Switch keys, one for each case in
												// SwitchGenerator.generateCase: 1 element, 2
												// attribute, 3 text, 7 processing instruction, 8
												// comment, 9 document, 13 namespace. Any other kind
												// value goes to generateDefault.
												java.util.ArrayList arrayLists = new java.util.ArrayList();
												int[] numArray = new int[] { 1, 2, 3, 7, 8, 9, 13 };
												ByteCodeHelper.DynamicNewCheckOnly(CopyCompiler.getSwitchGeneratorClass());
												// The SwitchGenerator receives arrayLists.
												// generateCase adds each CannotCompileException to
												// that list instead of letting it escape from inside
												// tableSwitch.
												object switchGenerator = CopyCompiler.newSwitchGenerator(this, compiler, copyInstruction, selectedItemVar, gen, arrayLists, copyEnd);
												CopyCompiler.tableSwitch(gen, numArray, switchGenerator, true);
												// Checked only after tableSwitch returns. When
												// several cases failed, only the first exception in
												// the list is thrown.
												if (!arrayLists.isEmpty())
												{
													throw (com.weldelia.ee.bytecode.util.CannotCompileException)arrayLists.get(0);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Branches that return early from the dispatch jump here. The item local is released
			// only after this point, so no emitted code reads it after release.
			methodInfo.placeLabel(copyEnd);
			methodInfo.releaseLocal(selectedItemVar);
		}

		/// <summary>
		/// Static pass-through used by SwitchGenerator.generateCase to reach the private document
		/// emitter. The emitter is an instance method, so the CopyCompiler is passed in and the
		/// call is made on it.
		/// </summary>
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		internal static void accessCompileCopyDocument(CopyCompiler copyCompiler, com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.Copy copyInstruction, int num1)
		{
			copyCompiler.compileCopyDocument(compiler, copyInstruction, num1);
		}

		/// <summary>
		/// Same kind of pass-through for the private element emitter, called for node kind 1.
		/// </summary>
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		internal static void accessCompileCopyElement(CopyCompiler copyCompiler, com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.Copy copyInstruction, int num1)
		{
			copyCompiler.compileCopyElement(compiler, copyInstruction, num1);
		}

		/// <summary>
		/// Pass-through to compileCopyAttribute for node kind 2. The caller supplies
		/// preservingTypes from the instruction.
		/// </summary>
		internal static void accessCompileCopyAttribute(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.ValidatingInstruction expression, int selectedItemVar, bool preservingTypes)
		{
			CopyCompiler.compileCopyAttribute(compiler, expression, selectedItemVar, preservingTypes);
		}

		/// <summary>
		/// Pass-through to compileCopyComment for node kind 8.
		/// </summary>
		internal static void accessCompileCopyComment(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			CopyCompiler.compileCopyComment(compiler, expression, selectedItemVar);
		}

		/// <summary>
		/// Pass-through to compileCopyProcessingInstruction for node kind 7.
		/// </summary>
		internal static void accessCompileCopyProcessingInstruction(com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.Expression expression, int selectedItemVar)
		{
			CopyCompiler.compileCopyProcessingInstruction(compiler, expression, selectedItemVar);
		}

		/// <summary>
		/// Calls Generator.invokeInstanceMethod(Class, String, Class[]) on gen. The first call
		/// looks the method up by name and descriptor through
		/// ByteCodeHelper.DynamicBinderMemberLookup, using this class's CallerID, and caches the
		/// handle. The helpers below follow the same pattern, each with its own field.
		/// </summary>
		internal static void invokeInstanceMethod(object a, Class b, string c, Class[] d)
		{
			if (CopyCompiler.invokeInstanceMethodHandle == null)
			{
				CopyCompiler.invokeInstanceMethodHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class, string, Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeInstanceMethod", "(Ljava.lang.Class;Ljava.lang.String;[Ljava.lang.Class;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.invokeInstanceMethodHandle.Invoke(a, b, c, d);
		}

		/// <summary>
		/// Creates the shared CallerIdentity on the first request and returns that same instance
		/// from then on.
		/// </summary>
		internal static CallerID getCallerID()
		{
			if (CopyCompiler.callerId == null)
			{
				CopyCompiler.callerId = new CopyCompiler.CallerIdentity();
			}
			return CopyCompiler.callerId;
		}

		internal static void storeLocal(object a, int b)
		{
			if (CopyCompiler.storeLocalHandle == null)
			{
				CopyCompiler.storeLocalHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "storeLocal", "(I)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.storeLocalHandle.Invoke(a, b);
		}

		internal static void loadLocal(object a, int b)
		{
			if (CopyCompiler.loadLocalHandle == null)
			{
				CopyCompiler.loadLocalHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "loadLocal", "(I)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.loadLocalHandle.Invoke(a, b);
		}

		internal static void ifInstance(object a, Class b, LabelInfo c)
		{
			if (CopyCompiler.ifInstanceHandle == null)
			{
				CopyCompiler.ifInstanceHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class, LabelInfo>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifInstance", "(Ljava.lang.Class;Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.ifInstanceHandle.Invoke(a, b, c);
		}

		internal static void goTo(object a, LabelInfo b)
		{
			if (CopyCompiler.goToHandle == null)
			{
				CopyCompiler.goToHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, LabelInfo>>(5, "com.weldelia.ee.bytecode.util.Generator", "goTo", "(Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.goToHandle.Invoke(a, b);
		}

		internal static void checkClass(object a, Class b)
		{
			if (CopyCompiler.checkClassHandle == null)
			{
				CopyCompiler.checkClassHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class>>(5, "com.weldelia.ee.bytecode.util.Generator", "checkClass", "(Ljava.lang.Class;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.checkClassHandle.Invoke(a, b);
		}

		/// <summary>
		/// Resolves the nested SwitchGenerator class by name once and caches it in
		/// switchGeneratorClass.
		/// </summary>
		internal static Class getSwitchGeneratorClass()
		{
			if (CopyCompiler.switchGeneratorClass == null)
			{
				CopyCompiler.switchGeneratorClass = ByteCodeHelper.DynamicClassLiteral("com.weldelia.ee.bytecode.CopyCompiler$SwitchGenerator", CopyCompiler.getCallerID());
			}
			return CopyCompiler.switchGeneratorClass;
		}

		/// <summary>
		/// Builds a SwitchGenerator through a cached constructor handle. The arguments are passed
		/// in the constructor's declared order, with the generator given as object.
		/// </summary>
		internal static object newSwitchGenerator(CopyCompiler copyCompiler, com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.Copy copyInstruction, int num1, object obj1, java.util.List l, LabelInfo labelInfo)
		{
			if (CopyCompiler.switchGeneratorConstructor == null)
			{
				CopyCompiler.switchGeneratorConstructor = ByteCodeHelper.DynamicBinderMemberLookup<MH<CopyCompiler, com.weldelia.ee.bytecode.util.CompilerService, net.sf.saxon.expr.instruct.Copy, int, object, java.util.List, LabelInfo, object>>(8, "com.weldelia.ee.bytecode.CopyCompiler$SwitchGenerator", "<init>", "(Lcom.weldelia.ee.bytecode.CopyCompiler;Lcom.weldelia.ee.bytecode.util.CompilerService;Lnet.sf.saxon.expr.instruct.Copy;ILcom.weldelia.ee.bytecode.util.Generator;Ljava.util.List;Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", CopyCompiler.getCallerID());
			}
			return CopyCompiler.switchGeneratorConstructor.Invoke(copyCompiler, compiler, copyInstruction, num1, obj1, l, labelInfo);
		}

		/// <summary>
		/// The key array and the TableSwitchGenerator go to Generator.tableSwitch, which calls back
		/// into SwitchGenerator for each key and for the default.
		/// </summary>
		internal static void tableSwitch(object a, int[] b, object c, bool d)
		{
			if (CopyCompiler.tableSwitchHandle == null)
			{
				CopyCompiler.tableSwitchHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, int[], object, bool>>(5, "com.weldelia.ee.bytecode.util.Generator", "tableSwitch", "([ILorg.objectweb.asm.commons.TableSwitchGenerator;Z)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.tableSwitchHandle.Invoke(a, b, c, d);
		}

		internal static void newInstance(object a, Class b)
		{
			if (CopyCompiler.newInstanceHandle == null)
			{
				CopyCompiler.newInstanceHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class>>(5, "com.weldelia.ee.bytecode.util.Generator", "newInstance", "(Ljava.lang.Class;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.newInstanceHandle.Invoke(a, b);
		}

		internal static void dup(object a)
		{
			if (CopyCompiler.dupHandle == null)
			{
				CopyCompiler.dupHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "dup", "()V", CopyCompiler.getCallerID());
			}
			CopyCompiler.dupHandle.Invoke(a);
		}

		internal static void invokeConstructor(object a, Class b, Class[] c)
		{
			if (CopyCompiler.invokeConstructorHandle == null)
			{
				CopyCompiler.invokeConstructorHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class, Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeConstructor", "(Ljava.lang.Class;[Ljava.lang.Class;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.invokeConstructorHandle.Invoke(a, b, c);
		}

		/// <summary>
		/// Returns the slot index of the new local, which callers store, load and later pass to
		/// releaseLocal.
		/// </summary>
		internal static int newLocal(object a, Class b)
		{
			if (CopyCompiler.newLocalHandle == null)
			{
				CopyCompiler.newLocalHandle = ByteCodeHelper.DynamicBinderMemberLookup<MH<object, Class, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "newLocal", "(Ljava.lang.Class;)I", CopyCompiler.getCallerID());
			}
			return CopyCompiler.newLocalHandle.Invoke(a, b);
		}

		internal static void swap(object a)
		{
			if (CopyCompiler.swapHandle == null)
			{
				CopyCompiler.swapHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "swap", "()V", CopyCompiler.getCallerID());
			}
			CopyCompiler.swapHandle.Invoke(a);
		}

		/// <summary>
		/// Used by the document copy to place a second reference to the new wrapper beneath the
		/// validator, so that one reference is left after the constructor call.
		/// </summary>
		internal static void dupX1(object a)
		{
			if (CopyCompiler.dupX1Handle == null)
			{
				CopyCompiler.dupX1Handle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "dupX1", "()V", CopyCompiler.getCallerID());
			}
			CopyCompiler.dupX1Handle.Invoke(a);
		}

		/// <summary>
		/// Unlike the branch helpers that take LabelInfo, ifNonNull and ifNull take an ASM Label
		/// according to their descriptors, which is why callers pass labelInfo.label().
		/// </summary>
		internal static void ifNonNull(object a, object b)
		{
			if (CopyCompiler.ifNonNullHandle == null)
			{
				CopyCompiler.ifNonNullHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, object>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifNonNull", "(Lorg.objectweb.asm.Label;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.ifNonNullHandle.Invoke(a, b);
		}

		/// <summary>
		/// The int overload of push. The string overload below resolves a separate Generator.push
		/// with a String descriptor and caches it in its own field.
		/// </summary>
		internal static void push(object a, int b)
		{
			if (CopyCompiler.pushIntHandle == null)
			{
				CopyCompiler.pushIntHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "push", "(I)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.pushIntHandle.Invoke(a, b);
		}

		internal static void invokeStaticMethod(object a, Class b, string c, Class[] d)
		{
			if (CopyCompiler.invokeStaticMethodHandle == null)
			{
				CopyCompiler.invokeStaticMethodHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class, string, Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeStaticMethod", "(Ljava.lang.Class;Ljava.lang.String;[Ljava.lang.Class;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.invokeStaticMethodHandle.Invoke(a, b, c, d);
		}

		/// <summary>
		/// Compares the two references on top of the stack by identity; the element copy uses it to
		/// tell whether the validator is the outputter itself.
		/// </summary>
		internal static void ifSameObject(object a, LabelInfo b)
		{
			if (CopyCompiler.ifSameObjectHandle == null)
			{
				CopyCompiler.ifSameObjectHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, LabelInfo>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifSameObject", "(Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.ifSameObjectHandle.Invoke(a, b);
		}

		internal static void ifTrue(object a, LabelInfo b)
		{
			if (CopyCompiler.ifTrueHandle == null)
			{
				CopyCompiler.ifTrueHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, LabelInfo>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifTrue", "(Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.ifTrueHandle.Invoke(a, b);
		}

		/// <summary>
		/// Used where two values have to be dropped together, as with the outputter and the binding
		/// after a default undeclaration.
		/// </summary>
		internal static void pop2(object a)
		{
			if (CopyCompiler.pop2Handle == null)
			{
				CopyCompiler.pop2Handle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "pop2", "()V", CopyCompiler.getCallerID());
			}
			CopyCompiler.pop2Handle.Invoke(a);
		}

		internal static void ifNull(object a, object b)
		{
			if (CopyCompiler.ifNullHandle == null)
			{
				CopyCompiler.ifNullHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, object>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifNull", "(Lorg.objectweb.asm.Label;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.ifNullHandle.Invoke(a, b);
		}

		internal static void push(object a, string b)
		{
			if (CopyCompiler.pushStringHandle == null)
			{
				CopyCompiler.pushStringHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, string>>(5, "com.weldelia.ee.bytecode.util.Generator", "push", "(Ljava.lang.String;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.pushStringHandle.Invoke(a, b);
		}

		/// <summary>
		/// The int argument is how many stack values are joined; the attribute failure path passes
		/// 2 for prefix and message.
		/// </summary>
		internal static void concatenateStrings(object a, int b)
		{
			if (CopyCompiler.concatenateStringsHandle == null)
			{
				CopyCompiler.concatenateStringsHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "concatenateStrings", "(I)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.concatenateStringsHandle.Invoke(a, b);
		}

		internal static void throwException(object a)
		{
			if (CopyCompiler.throwExceptionHandle == null)
			{
				CopyCompiler.throwExceptionHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "throwException", "()V", CopyCompiler.getCallerID());
			}
			CopyCompiler.throwExceptionHandle.Invoke(a);
		}

		internal static void pop(object a)
		{
			if (CopyCompiler.popHandle == null)
			{
				CopyCompiler.popHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "pop", "()V", CopyCompiler.getCallerID());
			}
			CopyCompiler.popHandle.Invoke(a);
		}

		internal static void getStaticField(object a, Class b, string c, Class d)
		{
			if (CopyCompiler.getStaticFieldHandle == null)
			{
				CopyCompiler.getStaticFieldHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, Class, string, Class>>(5, "com.weldelia.ee.bytecode.util.Generator", "getStaticField", "(Ljava.lang.Class;Ljava.lang.String;Ljava.lang.Class;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.getStaticFieldHandle.Invoke(a, b, c, d);
		}

		internal static void ifFalse(object a, LabelInfo b)
		{
			if (CopyCompiler.ifFalseHandle == null)
			{
				CopyCompiler.ifFalseHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, LabelInfo>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifFalse", "(Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", CopyCompiler.getCallerID());
			}
			CopyCompiler.ifFalseHandle.Invoke(a, b);
		}

		/// <summary>
		/// Generates the cases of the run-time switch over the node kind of the context item:
		/// each case compiles the copy of its kind and ends at the switch's end. A
		/// CannotCompileException goes into the list, for compileToPush to raise once the switch
		/// is generated.
		/// </summary>
		private sealed class SwitchGenerator : org.objectweb.asm.commons.TableSwitchGenerator
		{
			/// <summary>
			/// State captured from compileToPush, so that each case is emitted against the same
			/// compiler, instruction, item local and generator.
			/// </summary>
			private readonly CopyCompiler copyCompiler;
			private readonly com.weldelia.ee.bytecode.util.CompilerService compiler;
			private readonly net.sf.saxon.expr.instruct.Copy copyInstruction;
			private readonly int selectedItemVar;
			private readonly com.weldelia.ee.bytecode.util.Generator generator;
			/// <summary>
			/// The same list object that compileToPush checks after tableSwitch returns.
			/// </summary>
			private readonly java.util.List errors;
			/// <summary>
			/// The outer exit label, used only by generateDefault.
			/// </summary>
			private readonly LabelInfo copyEnd;

			/// <summary>
			/// Stores its arguments in readonly fields and has no other effect.
			/// </summary>
			internal SwitchGenerator(CopyCompiler copyCompiler, com.weldelia.ee.bytecode.util.CompilerService compiler, net.sf.saxon.expr.instruct.Copy copyInstruction, int selectedItemVar, com.weldelia.ee.bytecode.util.Generator generator, java.util.List errors, LabelInfo copyEnd)
			{
				this.copyCompiler = copyCompiler;
				this.compiler = compiler;
				this.copyInstruction = copyInstruction;
				this.selectedItemVar = selectedItemVar;
				this.generator = generator;
				this.errors = errors;
				this.copyEnd = copyEnd;
			}

			/// <summary>
			/// Emits the case for one key from compileToPush's key array. Every case ends with a
			/// jump to end, even after a failure, so no case falls through into the next.
			/// </summary>
			public void generateCase(int key, org.objectweb.asm.Label end)
			{
				try
				{
					switch (key)
					{
						case 1:
							// The element and document emitters are instance methods, which is why
							// copyCompiler is passed along.
							CopyCompiler.accessCompileCopyElement(copyCompiler, compiler, copyInstruction, selectedItemVar);
							break;
						case 2:
							// Attribute items take the same preservingTypes setting as the static
							// attribute path in compileToPush.
							CopyCompiler.accessCompileCopyAttribute(compiler, copyInstruction, selectedItemVar, copyInstruction.isPreservingTypes());
							break;
						case 3:
							CopyCompiler.compileCopyText(compiler, copyInstruction, selectedItemVar);
							break;
						case 7:
							CopyCompiler.accessCompileCopyProcessingInstruction(compiler, copyInstruction, selectedItemVar);
							break;
						case 8:
							CopyCompiler.accessCompileCopyComment(compiler, copyInstruction, selectedItemVar);
							break;
						case 9:
							CopyCompiler.accessCompileCopyDocument(copyCompiler, compiler, copyInstruction, selectedItemVar);
							break;
						case 13:
							CopyCompiler.compileCopyNamespace(compiler, copyInstruction, selectedItemVar);
							break;
					}
				}
				catch (com.weldelia.ee.bytecode.util.CannotCompileException e)
				{
					// The exception is kept rather than rethrown, and any code already emitted for
					// the case stays in place; compileToPush throws the first stored exception
					// once the switch is finished.
					errors.add(e);
				}
				generator.goTo(end);
			}

			/// <summary>
			/// Every node kind has its case, so nothing is copied here.
			/// </summary>
			public void generateDefault()
			{
				// copyEnd is placed by compileToPush after the whole dispatch, so a kind without a
				// case produces no output events.
				generator.goTo(copyEnd);
			}
		}

		/// <summary>
		/// CallerID subclass with no members; getCallerID creates a single instance and uses it for
		/// every handle and class lookup in CopyCompiler.
		/// </summary>
		private sealed class CallerIdentity : CallerID
		{
			internal CallerIdentity()
			{
			}
		}
	}
}
