/*
 * Generates bytecode that evaluates an element constructor in push mode: the code starts an
 * element on an outputter, writes its namespaces and content, and ends it. When types are not
 * preserved, the generated code first asks the configuration for an element validator and, if that
 * differs from the current receiver, writes through a new ComplexContentOutputter over it.
 * Subclasses supply the element name and identification code, and may emit namespace nodes.
 * addTypeStripper is a separate helper that pushes an outputter which drops type annotations when
 * the current one uses them.
 */
using System;
using System.Runtime.CompilerServices;
using com.weldelia.ee.bytecode;
using com.weldelia.ee.bytecode.util;
using com.weldelia.ee.validate;
using net.sf.saxon.expr;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.@event;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.type;
using net.sf.saxon.value;
using Label = org.objectweb.asm.Label;
using Type = org.objectweb.asm.Type;
using IKVM.Attributes;
using IKVM.Runtime;
using javaasm=org.objectweb.asm;

namespace com.weldelia.ee.bytecode
{
	public abstract class ElementCreatorCompiler : ToPushCompiler
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(27)]
		public ElementCreatorCompiler()
		{
		}

		/// <summary>
		/// Emits code that leaves one outputter on the stack on both branches and registers it with
		/// pushNewOutputterInfo: when the current outputter reports usesTypeAnnotations, it is
		/// wrapped as ComplexContentOutputter(TreeReceiver(SkipValidator(outputter))); otherwise
		/// the current outputter itself is reused.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LineNumberTable(new byte[]
		{
			160, 66, 103, 135, 108, 108, 134, 127, 3, 139,
			111, 134, 111, 134, 111, 102, 102, 127, 2, 127,
			2, 127, 2, 107, 167, 102, 135, 105
		})]
		protected internal static void addTypeStripper(CompilerService compiler)
		{
			Generator currentGenerator = compiler.getCurrentGenerator();
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			LabelInfo labelInfo = currentMethod.newLabel("noStripNeeded");
			LabelInfo toResume = currentMethod.newLabel("returnReceiver");
			compiler.generateGetOutputter();
			currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<Outputter>.Value, "usesTypeAnnotations", new java.lang.Class[0]);
			currentGenerator.ifFalse(labelInfo);
			// Each new is followed by dup so the constructors, run innermost first, each consume
			// one reference plus the inner object, leaving only the outermost
			// ComplexContentOutputter.
			currentGenerator.newInstance(ikvm.@internal.ClassLiteral<ComplexContentOutputter>.Value);
			currentGenerator.dup();
			currentGenerator.newInstance(ikvm.@internal.ClassLiteral<TreeReceiver>.Value);
			currentGenerator.dup();
			currentGenerator.newInstance(ikvm.@internal.ClassLiteral<SkipValidator>.Value);
			currentGenerator.dup();
			compiler.generateGetOutputter();
			currentGenerator.invokeConstructor(ikvm.@internal.ClassLiteral<SkipValidator>.Value, new java.lang.Class[] { ikvm.@internal.ClassLiteral<Receiver>.Value });
			currentGenerator.invokeConstructor(ikvm.@internal.ClassLiteral<TreeReceiver>.Value, new java.lang.Class[] { ikvm.@internal.ClassLiteral<Receiver>.Value });
			currentGenerator.invokeConstructor(ikvm.@internal.ClassLiteral<ComplexContentOutputter>.Value, new java.lang.Class[] { ikvm.@internal.ClassLiteral<Receiver>.Value });
			currentGenerator.goTo(toResume);
			currentMethod.placeLabel(labelInfo);
			compiler.generateGetOutputter();
			currentMethod.placeLabel(toResume);
			compiler.pushNewOutputterInfo(currentGenerator);
		}

		/// <summary>
		/// Emits the element in order: optional validation setup, system ID, startElement,
		/// namespaces, content and endElement, all addressed to the outputter local so content
		/// writes go to the same pipeline that started the element.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[]
		{
			"com.weldelia.ee.bytecode.util.CannotCompileException"
		})]
		[LineNumberTable(new byte[]
		{
			159, 174, 103, 103, 109, 107, 106, 103, 105, 103,
			103, 131, 109, 102, 140, 109, 102, 140, 235, 71,
			102, 127, 3, 102, 111, 102, 108, 127, 2, 102,
			104, 109, 102, 108, 127, 3, 127, 11, 108, 159,
			27, 109, 140, 108, 108, 141, 108, 111, 102, 108,
			127, 2, 140, 136, 108, 204, 232, 70, 109, 107,
			140, 127, 3, 113, 127, 6, 108, 112, 127, 11,
			232, 69, 104, 136, 110, 110, 104, 170, 108, 101,
			138, 172, 104, 104, 108, 159, 35, 104, 104, 105,
			136, 134, 108, 159, 3, 106
		})]
		public override void compileToPush(CompilerService compiler, net.sf.saxon.expr.Expression expression)
		{
			Generator currentGenerator = compiler.getCurrentGenerator();
			GeneratedMethodInfo currentMethod = compiler.getCurrentMethod();
			identifyExpression(compiler, expression, "push");
			ExpressionCompiler.visitAnnotation(compiler, "ElementCreator-push");
			ExpressionCompiler.visitLineNumber(compiler, currentGenerator, expression);
			ElementCreator elementCreator = (ElementCreator) expression;
			// Only validation action PRESERVE annotates the element as AnyType, and every other action
			// gives Untyped.
			net.sf.saxon.type.SchemaType schemaType = ((elementCreator.getValidationAction() != Validation.PRESERVE) ? Untyped.getInstance() : AnyType.getInstance());
			// -1 marks that the node name has not been evaluated into a local; the validation
			// branch sets it so the name is computed only once.
			int nameVar = -1;
			int outputter = currentMethod.allocateLocal(ikvm.@internal.ClassLiteral<Outputter>.Value);
			compiler.generateGetOutputter();
			currentGenerator.storeLocal(outputter);
			int receiverVar = currentMethod.allocateLocal(ikvm.@internal.ClassLiteral<Receiver>.Value);
			compiler.generateGetOutputter();
			currentGenerator.storeLocal(receiverVar);
			if (!elementCreator.isPreservingTypes())
			{
				// Operand stack built for getElementValidator: configuration, current outputter as
				// the downstream receiver, a fresh copy of the static validation options, then the
				// location.
				compiler.generateGetContext();
				currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<XPathContext>.Value, "getConfiguration", new java.lang.Class[0]);
				compiler.generateGetOutputter();
				currentGenerator.newInstance(ikvm.@internal.ClassLiteral<ParseOptions>.Value);
				currentGenerator.dup();
				ExpressionCompiler.allocateStatic(compiler, elementCreator.getValidationOptions());
				currentGenerator.invokeConstructor(ikvm.@internal.ClassLiteral<ParseOptions>.Value, new java.lang.Class[] { ikvm.@internal.ClassLiteral<ParseOptions>.Value });
				// The duplicate of the options is consumed by setTopLevelElement, which receives
				// the structured name of the element being built; the name itself is also kept in
				// nameVar for startElement.
				currentGenerator.dup();
				pushNodeName(compiler, elementCreator);
				nameVar = currentMethod.allocateLocal(ikvm.@internal.ClassLiteral<NodeName>.Value);
				currentGenerator.dup();
				currentGenerator.storeLocal(nameVar);
				currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<NodeName>.Value, "getStructuredQName", new java.lang.Class[0]);
				currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<ParseOptions>.Value, "setTopLevelElement", new java.lang.Class[] { ikvm.@internal.ClassLiteral<StructuredQName>.Value });
				ExpressionCompiler.allocateStatic(compiler, expression.getLocation());
				currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<net.sf.saxon.Configuration>.Value, "getElementValidator", new java.lang.Class[] { ikvm.@internal.ClassLiteral<Receiver>.Value, ikvm.@internal.ClassLiteral<ParseOptions>.Value, ikvm.@internal.ClassLiteral<net.sf.saxon.s9api.Location>.Value });
				int validatorVar = currentMethod.allocateLocal(ikvm.@internal.ClassLiteral<Receiver>.Value);
				currentGenerator.storeLocal(validatorVar);
				currentGenerator.loadLocal(validatorVar);
				currentGenerator.loadLocal(receiverVar);
				LabelInfo labelInfo = currentMethod.newLabel("sameReceiver");
				// If the configuration returned the current receiver unchanged, no validation
				// stage was added and the outputter local stays as it was; otherwise the validator
				// is wrapped in a ComplexContentOutputter that becomes the element's outputter.
				currentGenerator.ifSameObject(labelInfo);
				currentGenerator.newInstance(ikvm.@internal.ClassLiteral<ComplexContentOutputter>.Value);
				currentGenerator.dup();
				currentGenerator.loadLocal(validatorVar);
				currentGenerator.invokeConstructor(ikvm.@internal.ClassLiteral<ComplexContentOutputter>.Value, new java.lang.Class[] { ikvm.@internal.ClassLiteral<Receiver>.Value });
				currentGenerator.storeLocal(outputter);
				currentMethod.placeLabel(labelInfo);
				// From here on, receiverVar holds the receiver at the head of the pipeline, whether that
				// is the validator or the original outputter.
				currentGenerator.loadLocal(validatorVar);
				currentGenerator.storeLocal(receiverVar);
				currentMethod.releaseLocal(validatorVar);
			}
			LabelInfo labelInfo2 = currentMethod.newLabel("nonNullSystemId");
			// Only when a static base URI is known does the code test the receiver at run time,
			// and it sets that URI only if the receiver has no system ID yet, so an existing one
			// is not overwritten.
			if (elementCreator.getStaticBaseURIString() != null)
			{
				currentGenerator.loadLocal(receiverVar);
				currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<Receiver>.Value, "getSystemId", new java.lang.Class[0]);
				currentGenerator.ifNonNull(labelInfo2.label());
				ExpressionCompiler.visitAnnotation(compiler, $"ElementCreator-setting system ID to {elementCreator.getStaticBaseURIString()}");
				currentGenerator.loadLocal(receiverVar);
				currentGenerator.push(elementCreator.getStaticBaseURIString());
				currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<Receiver>.Value, "setSystemId", new java.lang.Class[] { ikvm.@internal.ClassLiteral<java.lang.String>.Value });
				currentMethod.placeLabel(labelInfo2);
			}
			Expression contentExpression = elementCreator.getContentExpression();
			net.sf.saxon.s9api.Location location = expression.getLocation();
			// Properties are bit flags: 128 when namespaces are not bequeathed to children, plus 1
			// << 16 when they are not inherited from the parent; a creator that does neither gets
			// 65664, one that does both gets 0.
			int properties = elementCreator.isBequeathNamespacesToChildren() ? 0 : 128;
			if (!elementCreator.isInheritNamespacesFromParent())
			{
				properties |= 1 << 16;
			}
			currentGenerator.loadLocal(outputter);
			// Reuses the name stored by the validation branch instead of evaluating pushNodeName a
			// second time.
			if (nameVar == -1)
			{
				pushNodeName(compiler, expression);
			}
			else
			{
				currentGenerator.loadLocal(nameVar);
			}
			ExpressionCompiler.allocateStatic(compiler, schemaType);
			ExpressionCompiler.allocateStatic(compiler, location);
			currentGenerator.push(properties);
			currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<Outputter>.Value, "startElement", new java.lang.Class[] { ikvm.@internal.ClassLiteral<NodeName>.Value, ikvm.@internal.ClassLiteral<net.sf.saxon.type.SchemaType>.Value, ikvm.@internal.ClassLiteral<net.sf.saxon.s9api.Location>.Value, java.lang.Integer.TYPE });
			// Registering the outputter local makes code compiled for the namespace nodes and
			// content write to it; it is popped before endElement so the enclosing outputter info
			// is restored.
			currentMethod.pushOutputterInfo(outputter);
			outputNamespaceNodes(compiler, expression);
			// An empty-sequence literal as content generates no code, giving an element with no
			// children.
			if (!net.sf.saxon.expr.Literal.isEmptySequence(contentExpression))
			{
				compiler.compileToPush(contentExpression);
			}
			currentMethod.popOutputterInfo();
			currentGenerator.loadLocal(outputter);
			currentGenerator.invokeInstanceMethod(ikvm.@internal.ClassLiteral<Outputter>.Value, "endElement", new java.lang.Class[0]);
			currentMethod.releaseLocal(nameVar);
		}

		/// <summary>
		/// Invoked with the expression and the mode string "push" before any other code for the
		/// element is generated.
		/// </summary>
		public abstract void identifyExpression(CompilerService cs, net.sf.saxon.expr.Expression e, string str);

		/// <summary>
		/// Must emit code that leaves the element's NodeName on the operand stack; compileToPush
		/// either stores it in a local or passes it straight to startElement.
		/// </summary>
		[Throws(new string[]
		{
			"com.weldelia.ee.bytecode.util.CannotCompileException"
		})]
		protected internal abstract void pushNodeName(CompilerService cs, net.sf.saxon.expr.Expression e);

		/// <summary>
		/// Called after startElement and before the content; the default emits nothing.
		/// </summary>
		protected internal virtual void outputNamespaceNodes(CompilerService compiler, net.sf.saxon.expr.Expression expression)
		{
		}
	}
}
