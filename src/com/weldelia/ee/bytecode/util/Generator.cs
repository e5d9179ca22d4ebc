using ikvm.@internal;
using java.lang;
using java.lang.reflect;
using org.objectweb.asm;
using org.objectweb.asm.commons;
using AsmMethod = org.objectweb.asm.commons.Method;
using Type = org.objectweb.asm.Type;

namespace com.weldelia.ee.bytecode.util
{
	/// <summary>
	/// Generates the code of one method. Beside ASM's instructions it offers members that name
	/// classes by their Class: a member named by class and name is found by Java reflection, and
	/// its owner, descriptor and kind of call come from what is found, so that generated code only
	/// names members that exist.
	/// </summary>
	public class Generator : GeneratorAdapter
	{
		private readonly bool showMessages;

		/// <param name="showMessages">whether showMessage may emit code into this method</param>
		public Generator(int access, AsmMethod method, bool showMessages, ClassVisitor classVisitor)
			: base(access, method, null, null, classVisitor)
		{
			this.showMessages = showMessages;
			visitCode();
		}

		public virtual int newLocal(Class clazz)
		{
			return newLocal(Type.getType(clazz));
		}

		public virtual void invokeInstanceMethod(Class owner, string name, params Class[] parameterTypes)
		{
			invoke(owner.getMethod(name, parameterTypes));
		}

		public virtual void invokeStaticMethod(Class owner, string name, params Class[] parameterTypes)
		{
			invoke(owner.getMethod(name, parameterTypes));
		}

		private void invoke(java.lang.reflect.Method method)
		{
			Type owner = Type.getType(method.getDeclaringClass());
			AsmMethod asmMethod = new AsmMethod(method.getName(), Type.getMethodDescriptor(method));
			if (Modifier.isStatic(method.getModifiers()))
			{
				invokeStatic(owner, asmMethod);
			}
			else if (method.getDeclaringClass().isInterface())
			{
				invokeInterface(owner, asmMethod);
			}
			else
			{
				invokeVirtual(owner, asmMethod);
			}
		}

		/// <summary>
		/// Calls the constructor with the given parameter types on the new object below the
		/// arguments.
		/// </summary>
		public virtual void invokeConstructor(Class clazz, params Class[] parameterTypes)
		{
			Constructor constructor = clazz.getConstructor(parameterTypes);
			invokeConstructor(Type.getType(clazz), new AsmMethod("<init>", Type.getConstructorDescriptor(constructor)));
		}

		/// <summary>
		/// Leaves a new instance made by the no-argument constructor.
		/// </summary>
		public virtual void invokeDefaultConstructor(Class clazz)
		{
			newInstance(clazz);
			dup();
			invokeConstructor(clazz);
		}

		public virtual void newInstance(Class clazz)
		{
			newInstance(Type.getType(clazz));
		}

		public virtual void checkClass(Class clazz)
		{
			checkCast(Type.getType(clazz));
		}

		public virtual void ifInstance(Class clazz, LabelInfo label)
		{
			instanceOf(Type.getType(clazz));
			ifZCmp(NE, label.label());
		}

		public virtual void ifNotInstance(Class clazz, LabelInfo label)
		{
			instanceOf(Type.getType(clazz));
			ifZCmp(EQ, label.label());
		}

		public virtual void ifTrue(LabelInfo label)
		{
			ifZCmp(NE, label.label());
		}

		public virtual void ifFalse(LabelInfo label)
		{
			ifZCmp(EQ, label.label());
		}

		/// <summary>
		/// Jumps if the two references on the stack are the same object.
		/// </summary>
		public virtual void ifSameObject(LabelInfo label)
		{
			ifCmp(Type.getType(ClassLiteral<object>.Value), EQ, label.label());
		}

		public virtual void goTo(LabelInfo label)
		{
			goTo(label.label());
		}

		/// <summary>
		/// Loads the static field of the owner; the field is found by name, and its type is the
		/// one expected.
		/// </summary>
		public virtual void getStaticField(Class owner, string name, Class type)
		{
			Field field = owner.getField(name);
			getStatic(Type.getType(field.getDeclaringClass()), name, Type.getType(field.getType()));
		}

		public virtual void pushNull()
		{
			push((string)null);
		}

		/// <summary>
		/// Joins the given number of strings on top of the stack into one, in stack order.
		/// </summary>
		public virtual void concatenateStrings(int count)
		{
			for (int i = 1; i < count; i++)
			{
				invokeInstanceMethod(ClassLiteral<java.lang.String>.Value, "concat", ClassLiteral<java.lang.String>.Value);
			}
		}

		/// <summary>
		/// When the configuration debugs bytecode, code that prints the message at run time.
		/// </summary>
		public virtual void showMessage(CompilerService compiler, string message)
		{
			if (showMessages && compiler.isDebugByteCode())
			{
				getStaticField(typeof(java.lang.System), "err", ClassLiteral<java.io.PrintStream>.Value);
				push(message);
				invokeInstanceMethod(ClassLiteral<java.io.PrintStream>.Value, "println", ClassLiteral<java.lang.String>.Value);
			}
		}
	}
}
