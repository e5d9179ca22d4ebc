/*
 * Compiles an expression that runs in push mode into bytecode that still gives a pull-style
 * result. The emitted code asks the controller of the dynamic context for a sequence outputter and
 * keeps it in a new local. It then sets that outputter's pipeline host language, wraps it in a
 * ComplexContentOutputter, and makes that the push target while the expression is compiled.
 * compilePushToSequenceCollector does this shared work and leaves the collector on the operand
 * stack; compileToIterator then emits a call to iterate, and compileToItem a call to getFirstItem.
 * Each instruction is emitted through static helpers that bind to a generator method on first use
 * and cache the handle.
 */
using system = global::System;
namespace com.weldelia.ee.bytecode {
	
	
	public class ToPushCompiler : global::com.weldelia.ee.bytecode.ToIteratorCompiler {
		
		/// <summary>
		/// Cached handle to the generator's invokeInstanceMethod; stays null until the
		/// invokeInstanceMethod helper below first runs.
		/// </summary>
		internal static global::IKVM.Runtime.MHV<object, global::java.lang.Class, string, global::java.lang.Class[]> invokeInstanceMethodHandle;
		
		/// <summary>
		/// Emits the push-into-collector code and returns the generator, so the caller can add its
		/// final call. The emitted code ends with the closed collector on the operand stack as its
		/// one result.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 179, 103, 103, 102, 126, 126, 109, 108, 108, 
                    126, 108, 127, 7, 111, 102, 108, 127, 0, 103, 
                    103, 102, 108, 126, 108})]
		public static object compilePushToSequenceCollector(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			object m_generator = compiler.getCurrentGenerator();
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			// These three emits must stay in this order: the context is pushed, getController
			// replaces it with the controller, and allocateSequenceOutputter is then called on
			// that controller.
			compiler.generateGetContext();
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.expr.XPathContext), "getController", new global::java.lang.Class[] {
                    });
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.Controller), "allocateSequenceOutputter", new global::java.lang.Class[] {
                    });
			// The outputter is kept in a local because it is needed three more times: for the host
			// language, as the wrapped Receiver, and for close.
			int collectorVar = m_method.allocateLocal(typeof(global::net.sf.saxon.@event.SequenceCollector));
			// The store pops the outputter, so it is loaded straight back to be the receiver of
			// getPipelineConfiguration.
			storeLocal(m_generator, collectorVar);
			loadLocal(m_generator, collectorVar);
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.@event.SequenceCollector), "getPipelineConfiguration", new global::java.lang.Class[] {
                    });
			// Puts the compiler's host language after the pipeline configuration, so
			// setHostLanguage gets its receiver and its one HostLanguage argument in that order.
			global::com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, compiler.getHostLanguage());
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.@event.PipelineConfiguration), "setHostLanguage", new global::java.lang.Class[] {
                    typeof(global::net.sf.saxon.s9api.HostLanguage)});
			// new, dup, load, constructor call: dup keeps one reference to the new
			// ComplexContentOutputter after the constructor consumes the other, and the collector
			// is passed as the Receiver it wraps.
			newInstance(m_generator, typeof(global::net.sf.saxon.@event.ComplexContentOutputter));
			dup(m_generator);
			loadLocal(m_generator, collectorVar);
			invokeConstructor(m_generator, typeof(global::net.sf.saxon.@event.ComplexContentOutputter), new global::java.lang.Class[] {
                    typeof(global::net.sf.saxon.@event.Receiver)});
			// compileToPush is bracketed by pushNewOutputterInfo and popOutputterInfo, so the
			// expression is compiled with the new outputter information in place; the two calls
			// must stay paired.
			compiler.pushNewOutputterInfo(m_generator);
			compiler.compileToPush(expression);
			compiler.popOutputterInfo();
			// close is emitted after all of the expression's push code; the second load then
			// leaves the collector as this method's result.
			loadLocal(m_generator, collectorVar);
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.@event.SequenceCollector), "close", new global::java.lang.Class[] {
                    });
			loadLocal(m_generator, collectorVar);
			return m_generator;
		}
		
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTableAttribute(16)]
		public ToPushCompiler() {
		}
		
		/// <summary>
		/// Emits the push phase and then SequenceCollector.iterate on the collector it leaves, so
		/// the generated code ends with an iterator over the collected items.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 174, 104, 124})]
		public override void compileToIterator(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			object m_generator = compilePushToSequenceCollector(compiler, expression);
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.@event.SequenceCollector), "iterate", new global::java.lang.Class[] {
                    });
		}
		
		/// <summary>
		/// Same push phase as compileToIterator, but ends with getFirstItem on the collector, so
		/// the result is a single item rather than an iterator.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    16, 104, 156})]
		public override void compileToItem(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			object m_generator = compilePushToSequenceCollector(compiler, expression);
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.@event.SequenceCollector), "getFirstItem", new global::java.lang.Class[] {
                    });
		}
		
		/// <summary>
		/// Emits a call to instance method c of class b, with parameter types d, on generator a.
		/// The Generator handle is looked up by name and descriptor on the first call and reused
		/// after that.
		/// </summary>
		internal static void invokeInstanceMethod(object a, global::java.lang.Class b, string c, global::java.lang.Class[] d) {
			if (invokeInstanceMethodHandle == null) {
				invokeInstanceMethodHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, global::java.lang.Class, string, global::java.lang.Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeInstanceMethod", "(Ljava.lang.Class;Ljava.lang.String;[Ljava.lang.Class;)V", getCallerID());
			}
			invokeInstanceMethodHandle(a, b, c, d);
		}
		
		/// <summary>
		/// Lazily creates the one CallerIDImpl that identifies this class to the member lookups
		/// made by every helper here.
		/// </summary>
		internal static global::ikvm.@internal.CallerID getCallerID() {
			if (callerId == null) {
				callerId = new global::com.weldelia.ee.bytecode.ToPushCompiler.CallerIDImpl();
			}
			return callerId;
		}
		
		/// <summary>
		/// Emits a store of the top stack value into local slot b; it binds on first use in the
		/// same way as invokeInstanceMethod.
		/// </summary>
		internal static void storeLocal(object a, int b) {
			if (storeLocalHandle == null) {
				storeLocalHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "storeLocal", "(I)V", getCallerID());
			}
			storeLocalHandle(a, b);
		}
		
		/// <summary>
		/// Emits a load of local slot b onto the stack; binding follows the same lazy pattern.
		/// </summary>
		internal static void loadLocal(object a, int b) {
			if (loadLocalHandle == null) {
				loadLocalHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "loadLocal", "(I)V", getCallerID());
			}
			loadLocalHandle(a, b);
		}
		
		/// <summary>
		/// Emits creation of an uninitialised instance of class b; the constructor call must follow
		/// later.
		/// </summary>
		internal static void newInstance(object a, global::java.lang.Class b) {
			if (newInstanceHandle == null) {
				newInstanceHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, global::java.lang.Class>>(5, "com.weldelia.ee.bytecode.util.Generator", "newInstance", "(Ljava.lang.Class;)V", getCallerID());
			}
			newInstanceHandle(a, b);
		}
		
		/// <summary>
		/// Emits a duplicate of the top stack value.
		/// </summary>
		internal static void dup(object a) {
			if (dupHandle == null) {
				dupHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object>>(5, "com.weldelia.ee.bytecode.util.Generator", "dup", "()V", getCallerID());
			}
			dupHandle(a);
		}
		
		/// <summary>
		/// Emits a constructor call on class b, choosing the constructor by parameter types c.
		/// </summary>
		internal static void invokeConstructor(object a, global::java.lang.Class b, global::java.lang.Class[] c) {
			if (invokeConstructorHandle == null) {
				invokeConstructorHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, global::java.lang.Class, global::java.lang.Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeConstructor", "(Ljava.lang.Class;[Ljava.lang.Class;)V", getCallerID());
			}
			invokeConstructorHandle(a, b, c);
		}
		
		/// <summary>
		/// Cached handles, one per helper; each stays null until its helper first runs.
		/// </summary>
		internal static global::IKVM.Runtime.MHV<object, global::java.lang.Class, global::java.lang.Class[]> invokeConstructorHandle;
		
		internal static global::IKVM.Runtime.MHV<object, int> storeLocalHandle;
		
		internal static global::IKVM.Runtime.MHV<object, int> loadLocalHandle;
		
		internal static global::IKVM.Runtime.MHV<object, global::java.lang.Class> newInstanceHandle;
		
		internal static global::IKVM.Runtime.MHV<object> dupHandle;
		
		[global::System.Runtime.CompilerServices.SpecialName]
		private static global::ikvm.@internal.CallerID callerId;
		
		/// <summary>
		/// Empty subclass whose only job is to mark the lookups as coming from ToPushCompiler.
		/// </summary>
		private sealed class CallerIDImpl : global::ikvm.@internal.CallerID {
			
			internal CallerIDImpl() {
			}
		}
	}
}
