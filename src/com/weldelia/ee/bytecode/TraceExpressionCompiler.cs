/*
 * Compiles a trace wrapper around an expression. The emitted code reads the controller once into a
 * local and calls the trace listener's enter if the controller is tracing. It then runs the
 * wrapped child and calls leave behind the same kind of test. getTracedExpression finds the child,
 * which is compiled in the mode the wrapper was asked for: iterator, item or push. For iterator
 * and item, the child's result is held in a local around the leave code and loaded again, so it is
 * the result left on the stack.
 */
using system = global::System;
namespace com.weldelia.ee.bytecode {
	
	
	public class TraceExpressionCompiler : global::com.weldelia.ee.bytecode.ToIteratorCompiler {
		
		/// <summary>
		/// Cached handle to the generator's invokeInstanceMethod; null until first used.
		/// </summary>
		internal static global::IKVM.Runtime.MHV<object, global::java.lang.Class, string, global::java.lang.Class[]> invokeInstanceMethodHandle;
		
		/// <summary>
		/// Emits a guarded call to TraceListener.enter on the listener of the controller held in
		/// local controllerVar. The arguments are instrInfo, a map and the current context.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 115, 79, 103, 108, 105, 127, 1, 119, 105, 
                    127, 1, 104, 107, 102, 159, 25, 105})]
		public virtual void enterTrace(global::com.weldelia.ee.bytecode.util.CompilerService compiler, object ga, int controllerVar, global::net.sf.saxon.trace.Traceable instrInfo) {
			object mg = ga;
			// A non-null ga is cast to the generator class, so a wrong type fails here before any
			// code is emitted; null skips the cast.
			if (ga != null) {
				mg = global::IKVM.Runtime.ByteCodeHelper.DynamicCast(mg, getGeneratorClass());
			}
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			// Target of the skip when tracing is off; it is placed after the enter call at the end
			// of this method.
			global::com.weldelia.ee.bytecode.util.LabelInfo notTracing = m_method.newLabel("notTracing1");
			loadLocal(ga, controllerVar);
			invokeInstanceMethod(ga, typeof(global::net.sf.saxon.Controller), "isTracing", new global::java.lang.Class[] {
                    });
			// EQ compares with zero: when isTracing returns false, the code jumps past the
			// listener call. Nothing is pushed before the test, so both paths reach the label with
			// the same stack.
			ifZCmp(ga, global::org.objectweb.asm.commons.GeneratorAdapter.EQ, notTracing.label());
			// Builds enter's operands in order: the listener, instrInfo through allocateStatic,
			// the map, then the context. This matches the three parameter types given for enter.
			loadLocal(ga, controllerVar);
			invokeInstanceMethod(ga, typeof(global::net.sf.saxon.Controller), "getTraceListener", new global::java.lang.Class[] {
                    });
			global::com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, instrInfo);
			// The map is one HashMap created here for each compiled trace point and handed to
			// allocateStatic; it is not created anew by the emitted code.
			global::com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, new global::java.util.HashMap());
			compiler.generateGetContext();
			invokeInstanceMethod(ga, typeof(global::net.sf.saxon.lib.TraceListener), "enter", new global::java.lang.Class[] {
                    typeof(global::net.sf.saxon.trace.Traceable), typeof(global::java.util.Map), typeof(global::net.sf.saxon.expr.XPathContext)});
			m_method.placeLabel(notTracing);
		}
		
		/// <summary>
		/// Returns the expression to compile between the trace calls: the child of a
		/// ComponentTracer or TraceExpression, or the base of any other UnaryExpression. Any other
		/// type throws CannotCompileException. Callers reach this only after the enter code has
		/// been emitted.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 191, 104, 110, 104, 110, 104, 142})]
		private static global::net.sf.saxon.expr.Expression getTracedExpression(global::net.sf.saxon.expr.Expression expression) {
			if (expression is global::net.sf.saxon.expr.instruct.ComponentTracer) {
				return ((global::net.sf.saxon.expr.instruct.ComponentTracer)expression).getChild();
			} else if (expression is global::net.sf.saxon.expr.instruct.TraceExpression) {
				return ((global::net.sf.saxon.expr.instruct.TraceExpression)expression).getChild();
			} else if (expression is global::net.sf.saxon.expr.UnaryExpression) {
				return ((global::net.sf.saxon.expr.UnaryExpression)expression).getBaseExpression();
			} else {
				throw new global::com.weldelia.ee.bytecode.util.CannotCompileException();
			}
		}
		
		/// <summary>
		/// Mirror of enterTrace for leave, which takes only the Traceable. isTracing is tested
		/// again at this point instead of reusing the answer from enterTrace.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 111, 111, 103, 108, 105, 127, 1, 119, 105, 
                    127, 1, 104, 159, 9, 105})]
		public virtual void leaveTrace(global::com.weldelia.ee.bytecode.util.CompilerService compiler, object ga, int controllerVar, global::net.sf.saxon.trace.Traceable instrInfo) {
			object mg = ga;
			if (ga != null) {
				mg = global::IKVM.Runtime.ByteCodeHelper.DynamicCast(mg, getGeneratorClass());
			}
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			global::com.weldelia.ee.bytecode.util.LabelInfo notTracing = m_method.newLabel("notTracing2");
			loadLocal(ga, controllerVar);
			invokeInstanceMethod(ga, typeof(global::net.sf.saxon.Controller), "isTracing", new global::java.lang.Class[] {
                    });
			// Jumps past the leave call when isTracing returns false; both paths reach the label
			// with the same stack.
			ifZCmp(ga, global::org.objectweb.asm.commons.GeneratorAdapter.EQ, notTracing.label());
			loadLocal(ga, controllerVar);
			invokeInstanceMethod(ga, typeof(global::net.sf.saxon.Controller), "getTraceListener", new global::java.lang.Class[] {
                    });
			// The same instrInfo goes through allocateStatic again, so leave gets the listener and
			// that value.
			global::com.weldelia.ee.bytecode.ExpressionCompiler.allocateStatic(compiler, instrInfo);
			invokeInstanceMethod(ga, typeof(global::net.sf.saxon.lib.TraceListener), "leave", new global::java.lang.Class[] {
                    typeof(global::net.sf.saxon.trace.Traceable)});
			m_method.placeLabel(notTracing);
		}
		
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.LineNumberTableAttribute(19)]
		public TraceExpressionCompiler() {
		}
		
		/// <summary>
		/// Emits the trace wrapper in iterator mode. The leave code comes after the child's
		/// iterator is built, not after it is consumed.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    159, 167, 103, 103, 106, 102, 127, 1, 109, 140, 
                    115, 104, 104, 109, 108, 106, 147, 140, 104, 138})]
		public override void compileToIterator(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			object m_generator = compiler.getCurrentGenerator();
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			global::com.weldelia.ee.bytecode.ExpressionCompiler.visitLineNumber(compiler, m_generator, expression);
			compiler.generateGetContext();
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.expr.XPathContext), "getController", new global::java.lang.Class[] {
                    });
			// The controller is read once into a local, so the enter and leave code both use it
			// without going back to the context.
			int controllerVar = m_method.allocateLocal(typeof(global::net.sf.saxon.Controller));
			storeLocal(m_generator, controllerVar);
			this.enterTrace(compiler, m_generator, controllerVar, expression);
			global::net.sf.saxon.expr.Expression tracedChild = getTracedExpression(expression);
			compiler.compileToIterator(tracedChild);
			int iterVar = m_method.allocateLocal(typeof(global::net.sf.saxon.om.SequenceIterator));
			// The iterator is moved into iterVar so the leave code starts without it on the stack;
			// it is loaded back as the result afterwards.
			storeLocal(m_generator, iterVar);
			// The wrapper's line is visited again so the leave code follows a line entry for the
			// wrapper rather than the child's last one.
			global::com.weldelia.ee.bytecode.ExpressionCompiler.visitLineNumber(compiler, m_generator, expression);
			this.leaveTrace(compiler, m_generator, controllerVar, expression);
			loadLocal(m_generator, iterVar);
			// Both slots are released only after the final load, the last point where the emitted
			// code reads either of them.
			m_method.releaseLocal(controllerVar);
			m_method.releaseLocal(iterVar);
		}
		
		/// <summary>
		/// Same shape as compileToIterator, but the child is compiled to a single Item, which is
		/// held in itemVar across the leave code.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    14, 103, 103, 106, 102, 127, 1, 109, 108, 115, 
                    104, 104, 109, 108, 106, 147, 140, 104, 106})]
		public override void compileToItem(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			object m_generator = compiler.getCurrentGenerator();
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			global::com.weldelia.ee.bytecode.ExpressionCompiler.visitLineNumber(compiler, m_generator, expression);
			compiler.generateGetContext();
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.expr.XPathContext), "getController", new global::java.lang.Class[] {
                    });
			int controllerVar = m_method.allocateLocal(typeof(global::net.sf.saxon.Controller));
			storeLocal(m_generator, controllerVar);
			this.enterTrace(compiler, m_generator, controllerVar, expression);
			global::net.sf.saxon.expr.Expression tracedChild = getTracedExpression(expression);
			compiler.compileToItem(tracedChild);
			int itemVar = m_method.allocateLocal(typeof(global::net.sf.saxon.om.Item));
			storeLocal(m_generator, itemVar);
			global::com.weldelia.ee.bytecode.ExpressionCompiler.visitLineNumber(compiler, m_generator, expression);
			this.leaveTrace(compiler, m_generator, controllerVar, expression);
			loadLocal(m_generator, itemVar);
			m_method.releaseLocal(itemVar);
			m_method.releaseLocal(controllerVar);
		}
		
		/// <summary>
		/// Push mode leaves no value on the stack, so no result local is needed. The child writes
		/// to the current outputter between the enter and leave code, and only controllerVar is
		/// allocated and released.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		[global::IKVM.Attributes.ThrowsAttribute(new string[] {
                    "com.weldelia.ee.bytecode.util.CannotCompileException"})]
		[global::IKVM.Attributes.LineNumberTableAttribute(new byte[] {
                    39, 103, 103, 106, 102, 127, 1, 109, 140, 115, 
                    104, 104, 106, 147, 106})]
		public override void compileToPush(global::com.weldelia.ee.bytecode.util.CompilerService compiler, global::net.sf.saxon.expr.Expression expression) {
			object m_generator = compiler.getCurrentGenerator();
			global::com.weldelia.ee.bytecode.util.GeneratedMethodInfo m_method = compiler.getCurrentMethod();
			global::com.weldelia.ee.bytecode.ExpressionCompiler.visitLineNumber(compiler, m_generator, expression);
			compiler.generateGetContext();
			invokeInstanceMethod(m_generator, typeof(global::net.sf.saxon.expr.XPathContext), "getController", new global::java.lang.Class[] {
                    });
			int controllerVar = m_method.allocateLocal(typeof(global::net.sf.saxon.Controller));
			storeLocal(m_generator, controllerVar);
			this.enterTrace(compiler, m_generator, controllerVar, expression);
			global::net.sf.saxon.expr.Expression tracedChild = getTracedExpression(expression);
			compiler.compileToPush(tracedChild);
			global::com.weldelia.ee.bytecode.ExpressionCompiler.visitLineNumber(compiler, m_generator, expression);
			this.leaveTrace(compiler, m_generator, controllerVar, expression);
			m_method.releaseLocal(controllerVar);
		}
		
		/// <summary>
		/// Emits a call to instance method c of class b, with parameter types d; it binds on first
		/// use and is cached.
		/// </summary>
		internal static void invokeInstanceMethod(object a, global::java.lang.Class b, string c, global::java.lang.Class[] d) {
			if (invokeInstanceMethodHandle == null) {
				invokeInstanceMethodHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, global::java.lang.Class, string, global::java.lang.Class[]>>(5, "com.weldelia.ee.bytecode.util.Generator", "invokeInstanceMethod", "(Ljava.lang.Class;Ljava.lang.String;[Ljava.lang.Class;)V", getCallerID());
			}
			invokeInstanceMethodHandle(a, b, c, d);
		}
		
		/// <summary>
		/// Lazily creates the CallerIDImpl that identifies this class to the lookups.
		/// </summary>
		internal static global::ikvm.@internal.CallerID getCallerID() {
			if (callerId == null) {
				callerId = new global::com.weldelia.ee.bytecode.TraceExpressionCompiler.CallerIDImpl();
			}
			return callerId;
		}
		
		/// <summary>
		/// Emits a store of the top stack value into local slot b.
		/// </summary>
		internal static void storeLocal(object a, int b) {
			if (storeLocalHandle == null) {
				storeLocalHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "storeLocal", "(I)V", getCallerID());
			}
			storeLocalHandle(a, b);
		}
		
		/// <summary>
		/// Emits a load of local slot b.
		/// </summary>
		internal static void loadLocal(object a, int b) {
			if (loadLocalHandle == null) {
				loadLocalHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, int>>(5, "com.weldelia.ee.bytecode.util.Generator", "loadLocal", "(I)V", getCallerID());
			}
			loadLocalHandle(a, b);
		}
		
		/// <summary>
		/// Resolves the Generator class by name on first use and caches it; enterTrace and
		/// leaveTrace use it to cast ga.
		/// </summary>
		internal static global::java.lang.Class getGeneratorClass() {
			if (generatorClass == null) {
				generatorClass = global::IKVM.Runtime.ByteCodeHelper.DynamicClassLiteral("com.weldelia.ee.bytecode.util.Generator", getCallerID());
			}
			return generatorClass;
		}
		
		/// <summary>
		/// Emits a comparison of the top int against zero using mode b, jumping to c. c is the ASM
		/// Label, which is why callers pass LabelInfo.label().
		/// </summary>
		internal static void ifZCmp(object a, int b, object c) {
			if (ifZCmpHandle == null) {
				ifZCmpHandle = global::IKVM.Runtime.ByteCodeHelper.DynamicBinderMemberLookup<global::IKVM.Runtime.MHV<object, int, object>>(5, "com.weldelia.ee.bytecode.util.Generator", "ifZCmp", "(ILorg.objectweb.asm.Label;)V", getCallerID());
			}
			ifZCmpHandle(a, b, c);
		}
		
		/// <summary>
		/// Cached handles and class; each stays null until its helper first runs.
		/// </summary>
		internal static global::IKVM.Runtime.MHV<object, int> storeLocalHandle;
		
		internal static global::IKVM.Runtime.MHV<object, int> loadLocalHandle;
		
		internal static global::java.lang.Class generatorClass;
		
		internal static global::IKVM.Runtime.MHV<object, int, object> ifZCmpHandle;
		
		[global::System.Runtime.CompilerServices.SpecialName]
		private static global::ikvm.@internal.CallerID callerId;
		
		/// <summary>
		/// Empty subclass whose only job is to mark the lookups as coming from
		/// TraceExpressionCompiler.
		/// </summary>
		private sealed class CallerIDImpl : global::ikvm.@internal.CallerID {
			
			internal CallerIDImpl() {
			}
		}
	}
}
