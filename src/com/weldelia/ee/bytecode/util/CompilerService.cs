using System.Collections.Generic;
using ikvm.@internal;
using net.sf.saxon;
using net.sf.saxon.@event;
using net.sf.saxon.expr;
using net.sf.saxon.expr.flwor;
using net.sf.saxon.expr.instruct;
using net.sf.saxon.expr.sort;
using net.sf.saxon.lib;
using net.sf.saxon.om;
using net.sf.saxon.s9api;
using net.sf.saxon.trans;
using org.objectweb.asm;
using AsmMethod = org.objectweb.asm.commons.Method;
using Class = java.lang.Class;
using Type = org.objectweb.asm.Type;

namespace com.weldelia.ee.bytecode.util
{
	/// <summary>
	/// Compiles expressions of the host to JVM bytecode, one service per Configuration. It keeps
	/// the compiler of each kind of expression, and the classes and methods being generated, the
	/// innermost on top. An expression that no compiler handles is evaluated by the host at run
	/// time: the generated code loads the expression and calls the host's own evaluation method.
	/// </summary>
	public class CompilerService
	{
		private const string STATICS = "statics";
		private const string STATICS_DESCRIPTOR = "[Ljava/lang/Object;";
		private static int uniqueNumber;

		private readonly Configuration configuration;
		private readonly HostLanguage hostLanguage;
		private readonly java.lang.ClassLoader classLoader = new java.lang.ClassLoader();
		private readonly Dictionary<System.Type, ExpressionCompiler> compilers = new Dictionary<System.Type, ExpressionCompiler>();
		private readonly Dictionary<Expression, Class> compiledClasses = new Dictionary<Expression, Class>();
		private readonly Stack<ClassInfo> classes = new Stack<ClassInfo>();
		private readonly Stack<GeneratedMethodInfo> methods = new Stack<GeneratedMethodInfo>();
		private int generatedClasses;

		public CompilerService(Configuration configuration, HostLanguage hostLanguage)
		{
			this.configuration = configuration;
			this.hostLanguage = hostLanguage;
			TraceExpressionCompiler traceCompiler = new TraceExpressionCompiler();
			compilers[typeof(FLWORExpression)] = new FLWORExpressionCompiler();
			compilers[typeof(DocumentSorter)] = new DocumentSorterCompiler();
			compilers[typeof(TraceExpression)] = traceCompiler;
			compilers[typeof(ComponentTracer)] = traceCompiler;
			compilers[typeof(Copy)] = new CopyCompiler();
			compilers[typeof(FixedElement)] = new FixedElementCompiler();
			compilers[typeof(FilterExpression)] = new FilterExpressionCompiler();
			compilers[typeof(LetExpression)] = new LetExpressionCompiler();
		}

		public virtual Configuration getConfiguration()
		{
			return configuration;
		}

		public virtual HostLanguage getHostLanguage()
		{
			return hostLanguage;
		}

		public virtual bool isDebugByteCode()
		{
			return true.Equals(configuration.getConfigurationProperty(Feature.DEBUG_BYTE_CODE));
		}

		public virtual int getFlags()
		{
			return ClassWriter.COMPUTE_FRAMES;
		}

		public static int getUniqueNumber()
		{
			return System.Threading.Interlocked.Increment(ref uniqueNumber);
		}

		/// <summary>
		/// Refuses another class once the configured number of classes has been generated.
		/// </summary>
		public virtual void checkMaxClassesLimit()
		{
			object limit = configuration.getConfigurationProperty(Feature.MAX_COMPILED_CLASSES);
			if (limit != null && generatedClasses >= (int)limit)
			{
				throw new CannotCompileException("The limit of " + limit + " generated classes has been reached");
			}
		}

		/// <summary>
		/// The class that receives the generated class's events. The writer itself records the
		/// listing, annotations included.
		/// </summary>
		public virtual ClassVisitor makeAnnotatedTraceClassVisitor(ClassWriter classWriter, string className)
		{
			return classWriter;
		}

		/// <summary>
		/// Starts a class: it becomes the current one, with a table of static values of its own.
		/// </summary>
		public virtual void pushNewClassInfo(string className, Class superclass, ClassWriter classWriter)
		{
			classWriter.visitField(Opcodes.ACC_PUBLIC | Opcodes.ACC_STATIC, STATICS, STATICS_DESCRIPTOR, null, null);
			classes.Push(new ClassInfo(className));
		}

		/// <summary>
		/// Has the generated class defined by the host's class loader, gives it its table of static
		/// values, and ends it.
		/// </summary>
		public virtual Class makeClass(ClassWriter classWriter, string className)
		{
			ClassInfo classInfo = classes.Pop();
			byte[] bytes = classWriter.toByteArray();
			generatedClasses++;
			Class generated = classLoader.defineClass(className, bytes, 0, bytes.Length);
			generated.getField(STATICS).set(null, classInfo.statics.ToArray());
			return generated;
		}

		/// <summary>
		/// Emits code that loads the object from the current class's table of static values, cast
		/// to its class.
		/// </summary>
		internal virtual void generateLoadStatic(object value)
		{
			ClassInfo classInfo = classes.Peek();
			int index = classInfo.statics.FindIndex(s => ReferenceEquals(s, value));
			if (index < 0)
			{
				index = classInfo.statics.Count;
				classInfo.statics.Add(value);
			}
			Generator generator = getCurrentGenerator();
			generator.getStatic(Type.getObjectType(classInfo.name), STATICS, Type.getType(STATICS_DESCRIPTOR));
			generator.push(index);
			generator.arrayLoad(Type.getType(ClassLiteral<object>.Value));
			generator.checkCast(Type.getType(value.GetType()));
		}

		/// <param name="hasOutputter">whether the method pushes its result to an outputter held in outputterVar</param>
		public virtual void pushNewMethodInfo(Generator generator, bool hasOutputter, int contextVar, int outputterVar)
		{
			methods.Push(new GeneratedMethodInfo(generator, contextVar, hasOutputter ? outputterVar : -1));
		}

		/// <summary>
		/// Stores what the new method's code left on the stack: the context, and above it the
		/// outputter if it has one.
		/// </summary>
		public virtual void initNewMethod(Generator generator, bool hasOutputter)
		{
			if (hasOutputter)
			{
				generator.storeLocal(getCurrentMethod().getOutputterVar());
			}
			generator.storeLocal(getCurrentMethod().getContextVar());
		}

		public virtual void popCurrentMethodInfo()
		{
			methods.Pop();
		}

		public virtual GeneratedMethodInfo getCurrentMethod()
		{
			return methods.Peek();
		}

		public virtual Generator getCurrentGenerator()
		{
			return getCurrentMethod().getGenerator();
		}

		public virtual void generateGetContext()
		{
			getCurrentGenerator().loadLocal(getCurrentMethod().getContextVar());
		}

		public virtual void generateGetOutputter()
		{
			getCurrentGenerator().loadLocal(getCurrentMethod().getOutputterVar());
		}

		/// <summary>
		/// The outputter on top of the stack becomes the current one, until popOutputterInfo.
		/// </summary>
		public virtual void pushNewOutputterInfo(object generator)
		{
			GeneratedMethodInfo method = getCurrentMethod();
			int outputterVar = method.allocateLocal(ClassLiteral<Outputter>.Value);
			((Generator)generator).storeLocal(outputterVar);
			method.pushOutputterInfo(outputterVar);
		}

		public virtual void popOutputterInfo()
		{
			GeneratedMethodInfo method = getCurrentMethod();
			method.releaseLocal(method.popOutputterInfo());
		}

		/// <summary>
		/// The class generated earlier for the expression, or null.
		/// </summary>
		public virtual Class getCompiledClass(Expression expression)
		{
			return compiledClasses.TryGetValue(expression, out Class clazz) ? clazz : null;
		}

		public virtual void setCompiledClass(Expression expression, Class clazz)
		{
			compiledClasses[expression] = clazz;
		}

		/// <summary>
		/// Emits code that throws an XPathException with the message, error code and location.
		/// </summary>
		public virtual void generateDynamicError(string message, string errorCode, Location location, bool isTypeError)
		{
			Generator generator = getCurrentGenerator();
			generator.newInstance(ClassLiteral<XPathException>.Value);
			generator.dup();
			generator.push(message);
			generator.invokeConstructor(ClassLiteral<XPathException>.Value, ClassLiteral<string>.Value);
			generator.dup();
			generator.push(errorCode);
			generator.invokeInstanceMethod(ClassLiteral<XPathException>.Value, "setErrorCode", ClassLiteral<string>.Value);
			generator.dup();
			ExpressionCompiler.allocateStatic(this, location);
			generator.invokeInstanceMethod(ClassLiteral<XPathException>.Value, "setLocation", ClassLiteral<Location>.Value);
			generator.dup();
			generator.push(isTypeError);
			generator.invokeInstanceMethod(ClassLiteral<XPathException>.Value, "setIsTypeError", java.lang.Boolean.TYPE);
			generator.throwException();
		}

		private ExpressionCompiler getCompiler(Expression expression)
		{
			return compilers.TryGetValue(expression.GetType(), out ExpressionCompiler compiler) ? compiler : null;
		}

		/// <summary>
		/// Code that leaves an iterator over the expression's value.
		/// </summary>
		public virtual void compileToIterator(Expression expression)
		{
			ExpressionCompiler compiler = getCompiler(expression);
			if (compiler == null)
			{
				evaluateByHost(expression, "iterate");
			}
			else
			{
				compiler.compileToIterator(this, expression);
			}
		}

		/// <summary>
		/// Code that leaves the expression's first item, or null.
		/// </summary>
		public virtual void compileToItem(Expression expression)
		{
			ExpressionCompiler compiler = getCompiler(expression);
			if (compiler == null)
			{
				evaluateByHost(expression, "evaluateItem");
			}
			else
			{
				compiler.compileToItem(this, expression);
			}
		}

		/// <summary>
		/// Code that appends the expression's value to the current outputter.
		/// </summary>
		public virtual void compileToPush(Expression expression)
		{
			ExpressionCompiler compiler = getCompiler(expression);
			if (compiler == null)
			{
				evaluateByHost(expression, "process");
			}
			else
			{
				compiler.compileToPush(this, expression);
			}
		}

		/// <summary>
		/// Code that leaves the expression's effective boolean value.
		/// </summary>
		public virtual void compileToBoolean(Expression expression)
		{
			ExpressionCompiler compiler = getCompiler(expression);
			if (compiler == null)
			{
				evaluateByHost(expression, "effectiveBooleanValue");
			}
			else
			{
				compiler.compileToBoolean(this, expression);
			}
		}

		/// <summary>
		/// Code that leaves the expression's value as a sequence: its iterator, materialized.
		/// </summary>
		public virtual void compileToSequence(Expression expression)
		{
			compileToIterator(expression);
			getCurrentGenerator().invokeInstanceMethod(ClassLiteral<SequenceIterator>.Value, "materialize");
		}

		private void evaluateByHost(Expression expression, string methodName)
		{
			ExpressionCompiler.allocateStatic(this, expression);
			if (methodName == "process")
			{
				generateGetOutputter();
				generateGetContext();
				getCurrentGenerator().invokeInstanceMethod(ClassLiteral<Expression>.Value, methodName, ClassLiteral<Outputter>.Value, ClassLiteral<XPathContext>.Value);
			}
			else
			{
				generateGetContext();
				getCurrentGenerator().invokeInstanceMethod(ClassLiteral<Expression>.Value, methodName, ClassLiteral<XPathContext>.Value);
			}
		}

		/// <summary>
		/// Generates a class gen_name_n with one method for each evaluation method requested
		/// (a sum of Expression.EVALUATE_METHOD, ITERATE_METHOD, PROCESS_METHOD and
		/// EFFECTIVE_BOOLEAN_VALUE), each taking the context (and for process the outputter).
		/// </summary>
		/// <returns>the expression with its generated class, or null where a part cannot be compiled</returns>
		public virtual CompiledExpression compileToByteCode(Expression expression, string name, int evaluationMethods)
		{
			int classDepth = classes.Count;
			int methodDepth = methods.Count;
			try
			{
				checkMaxClassesLimit();
				string className = "gen_" + name + "_" + getUniqueNumber();
				ClassWriter classWriter = new ClassWriter(getFlags());
				ClassVisitor classVisitor = makeAnnotatedTraceClassVisitor(classWriter, className);
				classVisitor.visit(Opcodes.V1_5, Opcodes.ACC_PUBLIC, className, null, "java/lang/Object", new string[0]);
				pushNewClassInfo(className, ClassLiteral<object>.Value, classWriter);
				AsmMethod constructor = AsmMethod.getMethod("void <init> ()");
				Generator generator = new Generator(Opcodes.ACC_PUBLIC, constructor, false, classVisitor);
				generator.loadThis();
				generator.invokeConstructor(Type.getType(ClassLiteral<object>.Value), constructor);
				generator.returnValue();
				generator.endMethod();
				foreach (int method in new[] { Expression.EVALUATE_METHOD, Expression.ITERATE_METHOD, Expression.PROCESS_METHOD, Expression.EFFECTIVE_BOOLEAN_VALUE })
				{
					if ((evaluationMethods & method) != 0)
					{
						generateEvaluationMethod(classVisitor, expression, method);
					}
				}
				classVisitor.visitEnd();
				ExpressionCompiler.verify(classWriter, "Expression " + expression, isDebugByteCode());
				return new CompiledExpression(expression, makeClass(classWriter, className));
			}
			catch (CannotCompileException)
			{
				while (methods.Count > methodDepth)
				{
					methods.Pop();
				}
				while (classes.Count > classDepth)
				{
					classes.Pop();
				}
				return null;
			}
		}

		private void generateEvaluationMethod(ClassVisitor classVisitor, Expression expression, int method)
		{
			bool push = method == Expression.PROCESS_METHOD;
			Type context = Type.getType(ClassLiteral<XPathContext>.Value);
			AsmMethod signature =
				method == Expression.EVALUATE_METHOD ? new AsmMethod("evaluateItem", Type.getMethodDescriptor(Type.getType(ClassLiteral<Item>.Value), context)) :
				method == Expression.ITERATE_METHOD ? new AsmMethod("iterate", Type.getMethodDescriptor(Type.getType(ClassLiteral<SequenceIterator>.Value), context)) :
				push ? new AsmMethod("process", Type.getMethodDescriptor(Type.VOID_TYPE, Type.getType(ClassLiteral<Outputter>.Value), context)) :
				new AsmMethod("effectiveBooleanValue", Type.getMethodDescriptor(Type.BOOLEAN_TYPE, context));
			Generator generator = new Generator(Opcodes.ACC_PUBLIC, signature, true, classVisitor);
			int contextVar = generator.newLocal(ClassLiteral<XPathContext>.Value);
			int outputterVar = push ? generator.newLocal(ClassLiteral<Outputter>.Value) : -1;
			pushNewMethodInfo(generator, push, contextVar, outputterVar);
			generator.loadArg(push ? 1 : 0);
			if (push)
			{
				generator.loadArg(0);
			}
			initNewMethod(generator, push);
			ExpressionCompiler.visitLineNumber(this, generator, expression);
			switch (method)
			{
				case Expression.EVALUATE_METHOD:
					compileToItem(expression);
					break;
				case Expression.ITERATE_METHOD:
					compileToIterator(expression);
					break;
				case Expression.PROCESS_METHOD:
					compileToPush(expression);
					break;
				default:
					compileToBoolean(expression);
					break;
			}
			generator.returnValue();
			generator.endMethod();
			popCurrentMethodInfo();
		}

		/// <summary>
		/// A class being generated: its name and its table of static values.
		/// </summary>
		private sealed class ClassInfo
		{
			internal readonly string name;
			internal readonly List<object> statics = new List<object>();

			internal ClassInfo(string name)
			{
				this.name = name;
			}
		}
	}
}
