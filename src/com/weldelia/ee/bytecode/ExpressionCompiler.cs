using com.weldelia.ee.bytecode.util;
using net.sf.saxon.expr;
using org.objectweb.asm;

namespace com.weldelia.ee.bytecode
{
	/// <summary>
	/// Compiles one kind of expression to bytecode, in four evaluation shapes: leaving an
	/// iterator, leaving an item (or null), pushing to the current outputter, or leaving a
	/// boolean.
	/// </summary>
	public abstract class ExpressionCompiler
	{
		public abstract void compileToIterator(CompilerService compiler, Expression expression);

		public abstract void compileToItem(CompilerService compiler, Expression expression);

		public abstract void compileToPush(CompilerService compiler, Expression expression);

		public abstract void compileToBoolean(CompilerService compiler, Expression expression);

		/// <summary>
		/// When the configuration debugs bytecode, puts the text into the code, as a constant
		/// loaded and dropped.
		/// </summary>
		public static void visitAnnotation(CompilerService compiler, string text)
		{
			if (compiler.isDebugByteCode())
			{
				Generator generator = compiler.getCurrentGenerator();
				generator.push(text);
				generator.pop();
			}
		}

		/// <summary>
		/// Adds the object to the current class's table of static values, and emits code that
		/// loads it from there, cast to its class.
		/// </summary>
		public static void allocateStatic(CompilerService compiler, object value)
		{
			compiler.generateLoadStatic(value);
		}

		/// <summary>
		/// Marks the code that follows with the expression's line number, where it has one.
		/// </summary>
		public static void visitLineNumber(CompilerService compiler, object generator, Expression expression)
		{
			int line = expression.getLocation().getLineNumber();
			if (line > 0)
			{
				Label start = new Label();
				((Generator)generator).mark(start);
				((Generator)generator).visitLineNumber(line, start);
			}
		}

		/// <summary>
		/// When debugging, prints the message and the listing of the generated class to
		/// System.err.
		/// </summary>
		public static void verify(ClassWriter classWriter, string message, bool debug)
		{
			if (debug)
			{
				java.lang.System.err.println(message);
				java.lang.System.err.println(System.Text.Encoding.UTF8.GetString(classWriter.toByteArray()));
			}
		}
	}
}
