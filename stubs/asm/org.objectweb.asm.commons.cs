// Stand-in for ASM's package org.objectweb.asm.commons: a method's name and descriptor, and the
// GeneratorAdapter that emits real JVM instructions into its MethodVisitor, as ASM documents them.
using System.Collections.Generic;
using System.Linq;

namespace org.objectweb.asm.commons
{
	public class Method
	{
		private readonly string name;
		private readonly string descriptor;

		public Method(string name, string descriptor)
		{
			this.name = name;
			this.descriptor = descriptor;
		}

		/// <summary>A method from a Java declaration such as "boolean matches()" or "void m (int, java.lang.String[])".</summary>
		public static Method getMethod(string declaration)
		{
			int open = declaration.IndexOf('(');
			string[] head = declaration.Substring(0, open).Trim().Split(' ');
			string arguments = declaration.Substring(open + 1, declaration.IndexOf(')') - open - 1);
			string argumentDescriptors = string.Concat(arguments.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).Select(typeDescriptor));
			return new Method(head[head.Length - 1], "(" + argumentDescriptors + ")" + typeDescriptor(head[0]));
		}

		private static string typeDescriptor(string javaType)
		{
			return javaType.EndsWith("[]") ? "[" + typeDescriptor(javaType.Substring(0, javaType.Length - 2)) : java.lang.Class.descriptor(javaType);
		}

		public string getName() { return name; }
		public string getDescriptor() { return descriptor; }
		public Type getReturnType() { return Type.getReturnType(descriptor); }
		public Type[] getArgumentTypes() { return Type.getArgumentTypes(descriptor); }
	}

	/// <summary>Generates the cases of a switch.</summary>
	public interface TableSwitchGenerator
	{
		void generateCase(int key, Label end);
		void generateDefault();
	}

	public class GeneratorAdapter : MethodVisitor
	{
		public const int EQ = Opcodes.IFEQ, NE = Opcodes.IFNE, LT = Opcodes.IFLT, GE = Opcodes.IFGE, GT = Opcodes.IFGT, LE = Opcodes.IFLE;
		public const int ADD = Opcodes.IADD, SUB = Opcodes.ISUB;

		private readonly Type returnType;
		private readonly Type[] argumentTypes;
		private readonly int firstArgument;
		private readonly Dictionary<int, Type> localTypes = new Dictionary<int, Type>();
		private int nextLocal;

		public GeneratorAdapter(int access, Method method, string signature, Type[] exceptions, ClassVisitor classVisitor)
			: base(classVisitor.visitMethod(access, method.getName(), method.getDescriptor(), signature, exceptions?.Select(e => e.getInternalName()).ToArray()))
		{
			returnType = method.getReturnType();
			argumentTypes = method.getArgumentTypes();
			firstArgument = (access & Opcodes.ACC_STATIC) != 0 ? 0 : 1;
			nextLocal = firstArgument + argumentTypes.Sum(t => t.getSize());
		}

		public virtual void push(bool value) { push(value ? 1 : 0); }

		public virtual void push(int value)
		{
			if (value >= -1 && value <= 5)
			{
				visitInsn(Opcodes.ICONST_0 + value);
			}
			else if (value >= sbyte.MinValue && value <= sbyte.MaxValue)
			{
				visitIntInsn(Opcodes.BIPUSH, value);
			}
			else if (value >= short.MinValue && value <= short.MaxValue)
			{
				visitIntInsn(Opcodes.SIPUSH, value);
			}
			else
			{
				visitLdcInsn(value);
			}
		}

		public virtual void push(long value)
		{
			if (value == 0 || value == 1)
			{
				visitInsn(Opcodes.LCONST_0 + (int)value);
			}
			else
			{
				visitLdcInsn(value);
			}
		}

		public virtual void push(string value)
		{
			if (value == null)
			{
				visitInsn(Opcodes.ACONST_NULL);
			}
			else
			{
				visitLdcInsn(value);
			}
		}

		/// <summary>
		/// Emits ALOAD 0 even in a static method, while ASM's GeneratorAdapter throws
		/// IllegalStateException there.
		/// </summary>
		public virtual void loadThis() { visitVarInsn(Opcodes.ILOAD + 4, 0); }

		public virtual void loadArg(int arg)
		{
			int index = firstArgument + argumentTypes.Take(arg).Sum(t => t.getSize());
			visitVarInsn(argumentTypes[arg].getOpcode(Opcodes.ILOAD), index);
		}

		public virtual int newLocal(Type type)
		{
			int local = nextLocal;
			localTypes[local] = type;
			nextLocal += type.getSize();
			return local;
		}

		public virtual Type getLocalType(int local) { return localTypes[local]; }
		public virtual void loadLocal(int local) { visitVarInsn(getLocalType(local).getOpcode(Opcodes.ILOAD), local); }
		public virtual void storeLocal(int local) { visitVarInsn(getLocalType(local).getOpcode(Opcodes.ISTORE), local); }
		public virtual void arrayLoad(Type type) { visitInsn(type.getOpcode(Opcodes.IALOAD)); }

		public virtual void pop() { visitInsn(Opcodes.POP); }
		public virtual void pop2() { visitInsn(Opcodes.POP2); }
		public virtual void dup() { visitInsn(Opcodes.DUP); }
		public virtual void dup2() { visitInsn(Opcodes.DUP2); }
		public virtual void dupX1() { visitInsn(Opcodes.DUP_X1); }
		public virtual void swap() { visitInsn(Opcodes.SWAP); }

		public virtual void math(int op, Type type) { visitInsn(type.getOpcode(op)); }

		public virtual void not()
		{
			push(true);
			visitInsn(Opcodes.IXOR);
		}

		/// <summary>Converts between int, long, float and double.</summary>
		public virtual void cast(Type from, Type to)
		{
			// Only the descriptors I, J, F and D are looked up. ASM's GeneratorAdapter also emits
			// I2B, I2C and I2S when the target is byte, char or short.
			int f = "IJFD".IndexOf(from.getDescriptor()[0]);
			int t = "IJFD".IndexOf(to.getDescriptor()[0]);
			if (f != t)
			{
				visitInsn(Opcodes.I2L + 3 * f + (t < f ? t : t - 1));
			}
		}

		public virtual Label newLabel() { return new Label(); }
		public virtual void mark(Label label) { visitLabel(label); }
		public virtual void goTo(Label label) { visitJumpInsn(Opcodes.GOTO, label); }
		public virtual void ifNull(Label label) { visitJumpInsn(Opcodes.IFNULL, label); }
		public virtual void ifNonNull(Label label) { visitJumpInsn(Opcodes.IFNONNULL, label); }
		public virtual void ifZCmp(int mode, Label label) { visitJumpInsn(mode, label); }

		/// <summary>Compares the two values of the given type on the stack and jumps if the comparison (EQ, NE, ...) holds.</summary>
		public virtual void ifCmp(Type type, int mode, Label label)
		{
			switch (type.getDescriptor()[0])
			{
				case 'J':
					visitInsn(Opcodes.LCMP);
					break;
				case 'D':
					visitInsn(mode == GE || mode == GT ? Opcodes.DCMPL : Opcodes.DCMPG);
					break;
				case 'F':
					visitInsn(mode == GE || mode == GT ? Opcodes.FCMPL : Opcodes.FCMPG);
					break;
				case 'L':
				case '[':
					// Any mode other than EQ becomes IF_ACMPNE here. ASM's GeneratorAdapter
					// accepts only EQ and NE for object and array types and throws
					// IllegalArgumentException for the rest.
					visitJumpInsn(mode == EQ ? Opcodes.IF_ACMPEQ : Opcodes.IF_ACMPNE, label);
					return;
				default:
					visitJumpInsn(mode - EQ + Opcodes.IF_ICMPEQ, label);
					return;
			}
			visitJumpInsn(mode, label);
		}

		public virtual void newInstance(Type type) { visitTypeInsn(Opcodes.NEW, type.getInternalName()); }
		public virtual void checkCast(Type type) { visitTypeInsn(Opcodes.CHECKCAST, type.getInternalName()); }
		public virtual void instanceOf(Type type) { visitTypeInsn(Opcodes.INSTANCEOF, type.getInternalName()); }

		public virtual void getField(Type owner, string name, Type type) { visitFieldInsn(Opcodes.GETFIELD, owner.getInternalName(), name, type.getDescriptor()); }
		public virtual void getStatic(Type owner, string name, Type type) { visitFieldInsn(Opcodes.GETSTATIC, owner.getInternalName(), name, type.getDescriptor()); }

		public virtual void invokeConstructor(Type type, Method method) { invoke(Opcodes.INVOKESPECIAL, type, method); }
		public virtual void invokeVirtual(Type owner, Method method) { invoke(Opcodes.INVOKEVIRTUAL, owner, method); }
		public virtual void invokeStatic(Type owner, Method method) { invoke(Opcodes.INVOKESTATIC, owner, method); }
		public virtual void invokeInterface(Type owner, Method method) { invoke(Opcodes.INVOKEINTERFACE, owner, method); }

		private void invoke(int opcode, Type owner, Method method)
		{
			visitMethodInsn(opcode, owner.getInternalName(), method.getName(), method.getDescriptor(), opcode == Opcodes.INVOKEINTERFACE);
		}

		public virtual void throwException() { visitInsn(Opcodes.ATHROW); }
		public virtual void returnValue() { visitInsn(returnType.getOpcode(Opcodes.IRETURN)); }

		/// <summary>
		/// A TABLESWITCH over the keys (in ascending order): each key's case, then the default; keys
		/// missing between the first and the last go to the default.
		/// </summary>
		public virtual void tableSwitch(int[] keys, TableSwitchGenerator generator, bool useTable)
		{
			Label defaultLabel = newLabel();
			Label end = newLabel();
			// useTable is ignored, so a TABLESWITCH is always emitted. ASM's GeneratorAdapter
			// emits a LOOKUPSWITCH when useTable is false, and it throws IllegalArgumentException
			// when the keys are not in ascending order, which this stub does not check.
			if (keys.Length > 0)
			{
				int min = keys[0];
				Label[] labels = Enumerable.Repeat(defaultLabel, keys[keys.Length - 1] - min + 1).ToArray();
				foreach (int key in keys)
				{
					labels[key - min] = newLabel();
				}
				visitTableSwitchInsn(min, keys[keys.Length - 1], defaultLabel, labels);
				foreach (int key in keys)
				{
					mark(labels[key - min]);
					generator.generateCase(key, end);
				}
			}
			mark(defaultLabel);
			generator.generateDefault();
			mark(end);
		}

		public virtual void endMethod()
		{
			visitMaxs(0, 0);
			visitEnd();
		}
	}
}
