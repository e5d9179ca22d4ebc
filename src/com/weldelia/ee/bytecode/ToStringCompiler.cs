/*
 * Base for compilers whose item result is built from a string. compileToItem is sealed: it
 * compiles the expression to a CharSequence and wraps that in a StringValue through
 * makeStringValue. When the expression's cardinality allows an empty result, the emitted code
 * branches so that an empty value gives a null item instead of a StringValue. Otherwise the empty
 * case is passed to compileToPrimitive as OnEmpty.foi. Instructions are emitted through helpers
 * that bind to generator methods on first use.
 */
using system = global::System;
namespace com.weldelia.ee.bytecode {
	
	
	public abstract class ToStringCompiler : global::com.weldelia.ee.bytecode.ToItemCompiler {
		
		/// <summary>
		/// Cached handle to the generator's invokeStaticMethod; null until first used.
		/// </summary>
		internal static global::IKVM.Runtime.MHV<object, global::java.lang.Class, string, global::java.lang.Class[]> invokeStaticMethodHandle;
		
		/// <summary>
		/// Both branches leave exactly one reference on the stack. For example, with a zero-or-one
		/// cardinality, a present value goes through makeStringValue and then jumps to exit. An
		/// empty value makes the UnwindAndJump policy send control to returnNull, where null is
		/// pushed, and both paths meet at exit.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 177, 103, 135, 112, 108, 108, 115, 127, 11, 
                    107, 103, 102, 103, 98, 114, 191, 11})]
		protected internal void compileItemFromString(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			object m_generator = compiler.getCurrentGenerator();
			if (global::net.sf.saxon.value.Cardinality.allowsZero(expression.getCardinality())) {
				// New labels are made for each call, so every compiled expression gets its own
				// returnNull and exit pair.
				global::com.weldelia.ee.bytecode.util.LabelInfo returnNull = m_method.newLabel("returnNull");
				global::com.weldelia.ee.bytecode.util.LabelInfo exit = m_method.newLabel("exit");
				compileToPrimitive(compiler, expression, typeof(global::java.lang.CharSequence), new global::com.weldelia.ee.bytecode.util.OnEmpty.UnwindAndJump(returnNull));
				invokeStaticMethod(m_generator, typeof(global::net.sf.saxon.value.StringValue), "makeStringValue", new global::java.lang.Class[] {
                        typeof(global::java.lang.CharSequence)});
				// Without this jump the string path would fall through into pushNull and leave two
				// values on the stack.
				goTo(m_generator, exit);
				m_method.placeLabel(returnNull);
				pushNull(m_generator);
				m_method.placeLabel(exit);
			} else {
				// The cardinality rules out an empty result here, so no labels and no null branch
				// are emitted.
				compileToPrimitive(compiler, expression, typeof(global::java.lang.CharSequence), global::com.weldelia.ee.bytecode.util.OnEmpty.foi);
				invokeStaticMethod(m_generator, typeof(global::net.sf.saxon.value.StringValue), "makeStringValue", new global::java.lang.Class[] {
                        typeof(global::java.lang.CharSequence)});
			}
		}
		
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTableAttribute(10)]
		public ToStringCompiler() {
		}
		
		/// <summary>
		/// Sealed, so subclasses cannot replace this string-wrapping item path.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 165, 106})]
		public sealed override void compileToItem(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			compileItemFromString(compiler, expression);
		}
		
		/// <summary>
		/// Emits a call to static method c of class b, with parameter types d; the Generator handle
		/// is bound on first use and cached.
		/// </summary>
		internal static void invokeStaticMethod(object a, global::java.lang.Class b, string c, global::java.lang.Class[] d) {
			if (invokeStaticMethodHandle == null) {
				invokeStaticMethodHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, global::java.lang.Class, string, global::java.lang.Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeStaticMethod", "(Ljava.lang.Class;Ljava.lang.String;[Ljava.lang.Class;)V", getCallerID());
			}
			invokeStaticMethodHandle(a, b, c, d);
		}
		
		/// <summary>
		/// Lazily creates the CallerIDImpl that identifies this class to the member lookups.
		/// </summary>
		internal static global::ikvm.@internal.CallerID getCallerID() {
			if (callerId == null) {
				callerId = new global::com.weldelia.ee.bytecode.ToStringCompiler.CallerIDImpl();
			}
			return callerId;
		}
		
		/// <summary>
		/// Emits an unconditional jump to label b.
		/// </summary>
		internal static void goTo(object a, global::com.weldelia.ee.bytecode.util.LabelInfo b) {
			if (goToHandle == null) {
				goToHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, global::com.weldelia.ee.bytecode.util.LabelInfo>>(5, "com.weldelia.ee.bytecode.util.Generator", "goTo", "(Lcom.weldelia.ee.bytecode.util.LabelInfo;)V", getCallerID());
			}
			goToHandle(a, b);
		}
		
		/// <summary>
		/// Emits a push of the null reference.
		/// </summary>
		internal static void pushNull(object a) {
			if (pushNullHandle == null) {
				pushNullHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "pushNull", "()V", getCallerID());
			}
			pushNullHandle(a);
		}
		
		[global::System.Runtime.CompilerServices.SpecialName]
		private static global::ikvm.@internal.CallerID callerId;
		
		/// <summary>
		/// Cached handles for goTo and pushNull; each stays null until its helper first runs.
		/// </summary>
		internal static global::IKVM.Runtime.MHV<object, global::com.weldelia.ee.bytecode.util.LabelInfo> goToHandle;
		
		internal static global::IKVM.Runtime.MHV<object> pushNullHandle;
		
		/// <summary>
		/// Empty subclass whose only job is to mark the lookups as coming from ToStringCompiler.
		/// </summary>
		private sealed class CallerIDImpl : global::ikvm.@internal.CallerID {
			
			internal CallerIDImpl() {
			}
		}
	}
}
