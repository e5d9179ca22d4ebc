/*
 * Generates bytecode for a Saxon FixedElement instruction by filling in the hooks that
 * ElementCreatorCompiler calls. The element name is pushed as a static value. Each active
 * namespace binding becomes a call to Outputter.namespace. The expression is tagged with an
 * annotation that names the element. Calls on the bytecode generator go through dynamic handles to
 * Generator's push and invokeInstanceMethod, which are bound on first use, cached in static fields
 * and resolved under one shared caller identity.
 */
using System;
using System.Runtime.CompilerServices;
using com.weldelia.ee.bytecode.util;
using IKVM.Attributes;
using IKVM.Runtime;
using ikvm.@internal;

#pragma warning disable 109


namespace com.weldelia.ee.bytecode
{
	public class FixedElementCompiler : ElementCreatorCompiler
	{
		[LineNumberTable(17)]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public FixedElementCompiler() : base()
		{
		}

		[LineNumberTable(new byte[] { 159, 172, 115 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		[Throws(new string[] { "com.weldelia.ee.bytecode.util.CannotCompileException" })]
		protected internal override void pushNodeName(CompilerService compiler, net.sf.saxon.expr.Expression expression)
		{
			// The cast means callers must pass a FixedElement; any other expression fails with an
			// invalid cast.
			ExpressionCompiler.allocateStatic(compiler, ((net.sf.saxon.expr.instruct.FixedElement)expression).getElementName());
		}

		[LineNumberTable(new byte[] { 159, 178, 108, 135, 102, 126, 102, 112, 112, 107, 127, 27, 133 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal override void outputNamespaceNodes(CompilerService compiler, net.sf.saxon.expr.Expression expression)
		{
			net.sf.saxon.om.NamespaceMap namespaceMap = ((net.sf.saxon.expr.instruct.FixedElement)expression).getActiveNamespaces();
			object generator = compiler.getCurrentGenerator();
			// When there is no namespace map, no namespace calls are emitted at all.
			if (namespaceMap != null)
			{
				java.util.Iterator iterator = namespaceMap.iterator();
				while (iterator.hasNext())
				{
					net.sf.saxon.om.NamespaceBinding namespaceBinding = (net.sf.saxon.om.NamespaceBinding)iterator.next();
					// For each binding, the outputter is loaded first, then the prefix, the URI
					// and an int, so the stack holds the receiver followed by arguments in the
					// (String, String, int) order invoked below; reordering these pushes would
					// break the call.
					compiler.generateGetOutputter();
					FixedElementCompiler.generatorPush(generator, namespaceBinding.getPrefix());
					FixedElementCompiler.generatorPush(generator, namespaceBinding.getURI());
					FixedElementCompiler.generatorPush(generator, 0);
					FixedElementCompiler.generatorInvokeInstanceMethod(generator, ikvm.@internal.ClassLiteral<net.sf.saxon.@event.Outputter>.Value, "namespace", new java.lang.Class[]
					{
						ikvm.@internal.ClassLiteral<java.lang.String>.Value,
						ikvm.@internal.ClassLiteral<java.lang.String>.Value,
						java.lang.Integer.TYPE
					});
				}
			}
		}

		[LineNumberTable(new byte[] { 2, 118, 52, 167 })]
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void identifyExpression(CompilerService compiler, net.sf.saxon.expr.Expression expression, string evalMode)
		{
			// The annotation is "FixedElement-" followed by the display name; for example, an
			// element displayed as p:item gives "FixedElement-p:item".
			ExpressionCompiler.visitAnnotation(compiler, new java.lang.StringBuilder().append("FixedElement-").append(((net.sf.saxon.expr.instruct.FixedElement)expression).getElementName().getDisplayName()).toString());
		}

		internal static void generatorPush(object generator, string value)
		{
			// The handle to Generator.push(String) is looked up once and reused by later calls.
			if (pushStringHandle == null)
			{
				pushStringHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, string>>(5, "com.weldelia.ee.bytecode.util.Generator", "push", "(Ljava.lang.String;)V", getCallerId());
			}
			pushStringHandle(generator, value);
		}

		internal static MHV<object, string> pushStringHandle;

		internal static CallerID getCallerId()
		{
			// One CallerIdImpl is created lazily and shared by all three handle lookups.
			if (callerId == null)
			{
				callerId = new CallerIdImpl();
			}
			return callerId;
		}

		[SpecialName]
		private static CallerID callerId;

		internal static void generatorPush(object generator, int value)
		{
			if (pushIntHandle == null)
			{
				// The same lazy binding is used here, but it targets the int overload of push.
				pushIntHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "push", "(I)V", getCallerId());
			}
			pushIntHandle(generator, value);
		}

		internal static MHV<object, int> pushIntHandle;

		internal static void generatorInvokeInstanceMethod(object generator, java.lang.Class owner, string methodName, java.lang.Class[] parameterTypes)
		{
			if (invokeInstanceMethodHandle == null)
			{
				// Binds Generator.invokeInstanceMethod taking an owner class, a method name and
				// parameter types, then caches the handle like the push handles.
				invokeInstanceMethodHandle = ByteCodeHelper.DynamicBinderMemberLookup<MHV<object, java.lang.Class, string, java.lang.Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeInstanceMethod", "(Ljava.lang.Class;Ljava.lang.String;[Ljava.lang.Class;)V", getCallerId());
			}
			invokeInstanceMethodHandle(generator, owner, methodName, parameterTypes);
		}

		internal static MHV<object, java.lang.Class, string, java.lang.Class[]> invokeInstanceMethodHandle;

		/// <summary>
		/// Supplies the caller identity that the dynamic member lookups are resolved against.
		/// </summary>
		private sealed class CallerIdImpl : CallerID
		{
			internal CallerIdImpl() : base()
			{
			}
		}
	}
}
