// Stand-in for ASM's core package org.objectweb.asm. It writes no class-file format: the
// ClassWriter records the class as a text listing (a header line for the class, a line per
// field and method, then one line per instruction in ASM's textual form), and toByteArray()
// returns that listing in UTF-8.
using System.Collections.Generic;
using System.Linq;

namespace org.objectweb.asm
{
	/// <summary>
	/// Holds nothing in this stub, while ASM's Label records the bytecode offset it gets bound to;
	/// no offsets exist in this listing.
	/// </summary>
	public class Label
	{
	}

	/// <summary>A JVM type, known by its descriptor.</summary>
	public sealed class Type
	{
		public static readonly Type VOID_TYPE = new Type("V");
		public static readonly Type BOOLEAN_TYPE = new Type("Z");
		public static readonly Type INT_TYPE = new Type("I");
		public static readonly Type LONG_TYPE = new Type("J");

		private readonly string descriptor;

		private Type(string descriptor) { this.descriptor = descriptor; }

		public static Type getType(string descriptor) { return new Type(descriptor); }
		public static Type getType(java.lang.Class clazz) { return new Type(java.lang.Class.descriptor(clazz.getName())); }
		public static Type getObjectType(string internalName) { return new Type(internalName.StartsWith("[") ? internalName : "L" + internalName + ";"); }

		public static string getMethodDescriptor(Type returnType, params Type[] argumentTypes)
		{
			return "(" + string.Concat(argumentTypes.Select(t => t.descriptor)) + ")" + returnType.descriptor;
		}

		public static string getMethodDescriptor(java.lang.reflect.Method method)
		{
			return getMethodDescriptor(getType(method.getReturnType()), method.getParameterTypes().Select(getType).ToArray());
		}

		public static string getConstructorDescriptor(java.lang.reflect.Constructor constructor)
		{
			return getMethodDescriptor(VOID_TYPE, constructor.getParameterTypes().Select(getType).ToArray());
		}

		public static Type[] getArgumentTypes(string methodDescriptor)
		{
			List<Type> types = new List<Type>();
			for (int i = 1; methodDescriptor[i] != ')';)
			{
				int start = i;
				while (methodDescriptor[i] == '[')
				{
					i++;
				}
				i = methodDescriptor[i] == 'L' ? methodDescriptor.IndexOf(';', i) + 1 : i + 1;
				types.Add(new Type(methodDescriptor.Substring(start, i - start)));
			}
			return types.ToArray();
		}

		public static Type getReturnType(string methodDescriptor)
		{
			return new Type(methodDescriptor.Substring(methodDescriptor.IndexOf(')') + 1));
		}

		public string getDescriptor() { return descriptor; }
		public string getInternalName() { return descriptor[0] == 'L' ? descriptor.Substring(1, descriptor.Length - 2) : descriptor; }
		public int getSize() { return descriptor == "V" ? 0 : descriptor == "J" || descriptor == "D" ? 2 : 1; }

		/// <summary>
		/// The opcode for this type of the int instruction given: loads, stores, array loads and
		/// stores, arithmetic and returns.
		/// </summary>
		public int getOpcode(int opcode)
		{
			bool array = opcode == Opcodes.IALOAD || opcode == Opcodes.IASTORE;
			switch (descriptor[0])
			{
				case 'Z': case 'B': return opcode + (array ? 5 : 0);
				case 'C': return opcode + (array ? 6 : 0);
				case 'S': return opcode + (array ? 7 : 0);
				case 'I': return opcode;
				case 'J': return opcode + 1;
				case 'F': return opcode + 2;
				case 'D': return opcode + 3;
				// Void adds 5 to any instruction here, with no check; ASM's Type throws
				// UnsupportedOperationException for void except with IRETURN, where adding 5 gives
				// RETURN.
				case 'V': return opcode + 5;
				default: return opcode + 4;
			}
		}

		public override bool Equals(object other) { return other is Type t && t.descriptor == descriptor; }
		public override int GetHashCode() { return descriptor.GetHashCode(); }
		public override string ToString() { return descriptor; }
	}

	/// <summary>JVM opcodes and access flags, as far as the stand-in names them.</summary>
	public static class Opcodes
	{
		public const int V1_5 = 49, ACC_PUBLIC = 1, ACC_STATIC = 8;
		public const int ACONST_NULL = 1, ICONST_0 = 3, LCONST_0 = 9, BIPUSH = 16, SIPUSH = 17, LDC = 18;
		public const int ILOAD = 21, IALOAD = 46, ISTORE = 54, IASTORE = 79;
		public const int POP = 87, POP2 = 88, DUP = 89, DUP_X1 = 90, DUP2 = 92, SWAP = 95, IADD = 96, ISUB = 100, IXOR = 130, I2L = 133;
		public const int LCMP = 148, FCMPL = 149, FCMPG = 150, DCMPL = 151, DCMPG = 152;
		public const int IFEQ = 153, IFNE = 154, IFLT = 155, IFGE = 156, IFGT = 157, IFLE = 158, IF_ICMPEQ = 159, IF_ACMPEQ = 165, IF_ACMPNE = 166;
		public const int GOTO = 167, TABLESWITCH = 170, IRETURN = 172, RETURN = 177;
		public const int GETSTATIC = 178, GETFIELD = 180, INVOKEVIRTUAL = 182, INVOKESPECIAL = 183, INVOKESTATIC = 184, INVOKEINTERFACE = 185;
		public const int NEW = 187, ATHROW = 191, CHECKCAST = 192, INSTANCEOF = 193, IFNULL = 198, IFNONNULL = 199;

		private static readonly string[] names = (
			"NOP ACONST_NULL ICONST_M1 ICONST_0 ICONST_1 ICONST_2 ICONST_3 ICONST_4 ICONST_5 LCONST_0 LCONST_1 FCONST_0 FCONST_1 FCONST_2 DCONST_0 DCONST_1 " +
			"BIPUSH SIPUSH LDC LDC_W LDC2_W ILOAD LLOAD FLOAD DLOAD ALOAD " + string.Concat(Enumerable.Repeat("_ ", 20)) +
			"IALOAD LALOAD FALOAD DALOAD AALOAD BALOAD CALOAD SALOAD ISTORE LSTORE FSTORE DSTORE ASTORE " + string.Concat(Enumerable.Repeat("_ ", 20)) +
			"IASTORE LASTORE FASTORE DASTORE AASTORE BASTORE CASTORE SASTORE POP POP2 DUP DUP_X1 DUP_X2 DUP2 DUP2_X1 DUP2_X2 SWAP " +
			"IADD LADD FADD DADD ISUB LSUB FSUB DSUB IMUL LMUL FMUL DMUL IDIV LDIV FDIV DDIV IREM LREM FREM DREM INEG LNEG FNEG DNEG " +
			"ISHL LSHL ISHR LSHR IUSHR LUSHR IAND LAND IOR LOR IXOR LXOR IINC I2L I2F I2D L2I L2F L2D F2I F2L F2D D2I D2L D2F I2B I2C I2S " +
			"LCMP FCMPL FCMPG DCMPL DCMPG IFEQ IFNE IFLT IFGE IFGT IFLE IF_ICMPEQ IF_ICMPNE IF_ICMPLT IF_ICMPGE IF_ICMPGT IF_ICMPLE IF_ACMPEQ IF_ACMPNE " +
			"GOTO JSR RET TABLESWITCH LOOKUPSWITCH IRETURN LRETURN FRETURN DRETURN ARETURN RETURN GETSTATIC PUTSTATIC GETFIELD PUTFIELD " +
			"INVOKEVIRTUAL INVOKESPECIAL INVOKESTATIC INVOKEINTERFACE INVOKEDYNAMIC NEW NEWARRAY ANEWARRAY ARRAYLENGTH ATHROW CHECKCAST INSTANCEOF " +
			"MONITORENTER MONITOREXIT WIDE MULTIANEWARRAY IFNULL IFNONNULL").Split(' ');

		internal static string name(int opcode) { return names[opcode]; }
	}

	/// <summary>Visits the code of a method; by default each event is handed on to the next visitor.</summary>
	public abstract class MethodVisitor
	{
		protected MethodVisitor mv;

		protected MethodVisitor(MethodVisitor methodVisitor) { mv = methodVisitor; }

		public virtual void visitCode() { mv?.visitCode(); }
		public virtual void visitInsn(int opcode) { mv?.visitInsn(opcode); }
		public virtual void visitIntInsn(int opcode, int operand) { mv?.visitIntInsn(opcode, operand); }
		public virtual void visitVarInsn(int opcode, int var) { mv?.visitVarInsn(opcode, var); }
		public virtual void visitTypeInsn(int opcode, string type) { mv?.visitTypeInsn(opcode, type); }
		public virtual void visitFieldInsn(int opcode, string owner, string name, string descriptor) { mv?.visitFieldInsn(opcode, owner, name, descriptor); }
		public virtual void visitMethodInsn(int opcode, string owner, string name, string descriptor, bool isInterface) { mv?.visitMethodInsn(opcode, owner, name, descriptor, isInterface); }
		public virtual void visitJumpInsn(int opcode, Label label) { mv?.visitJumpInsn(opcode, label); }
		public virtual void visitLabel(Label label) { mv?.visitLabel(label); }
		public virtual void visitLdcInsn(object value) { mv?.visitLdcInsn(value); }
		public virtual void visitTableSwitchInsn(int min, int max, Label dflt, params Label[] labels) { mv?.visitTableSwitchInsn(min, max, dflt, labels); }
		public virtual void visitLineNumber(int line, Label start) { mv?.visitLineNumber(line, start); }
		public virtual void visitMaxs(int maxStack, int maxLocals) { mv?.visitMaxs(maxStack, maxLocals); }
		public virtual void visitEnd() { mv?.visitEnd(); }
	}

	/// <summary>Visits a class; by default each event is handed on to the next visitor.</summary>
	public abstract class ClassVisitor
	{
		protected ClassVisitor cv;

		protected ClassVisitor(ClassVisitor classVisitor) { cv = classVisitor; }

		public virtual void visit(int version, int access, string name, string signature, string superName, string[] interfaces) { cv?.visit(version, access, name, signature, superName, interfaces); }
		public virtual void visitSource(string source, string debug) { cv?.visitSource(source, debug); }
		public virtual void visitField(int access, string name, string descriptor, string signature, object value) { cv?.visitField(access, name, descriptor, signature, value); }
		public virtual MethodVisitor visitMethod(int access, string name, string descriptor, string signature, string[] exceptions) { return cv?.visitMethod(access, name, descriptor, signature, exceptions); }
		public virtual void visitEnd() { cv?.visitEnd(); }
	}

	/// <summary>Records the class as a text listing.</summary>
	public class ClassWriter : ClassVisitor
	{
		public const int COMPUTE_MAXS = 1;
		public const int COMPUTE_FRAMES = 2;

		private readonly System.Text.StringBuilder listing = new System.Text.StringBuilder();

		/// <summary>
		/// Both flags are ignored here. ASM's ClassWriter computes the maximum stack and locals
		/// with COMPUTE_MAXS, and also the stack map frames with COMPUTE_FRAMES; this listing
		/// records neither.
		/// </summary>
		public ClassWriter(int flags) : base(null) { }

		/// <summary>
		/// Only the name and superclass reach the listing. Version, access, signature and
		/// interfaces are dropped, as are the access flags given to visitField and visitMethod,
		/// while ASM's ClassWriter writes them all into the class file.
		/// </summary>
		public override void visit(int version, int access, string name, string signature, string superName, string[] interfaces)
		{
			listing.Append("class ").Append(name).Append(" extends ").Append(superName).Append('\n');
		}

		public override void visitField(int access, string name, string descriptor, string signature, object value)
		{
			listing.Append("  field ").Append(name).Append(' ').Append(descriptor).Append('\n');
		}

		/// <summary>
		/// The exceptions go unlisted. visitSource and visitMaxs are not overridden, so they reach
		/// a null next visitor and leave no trace, whereas ASM's writers record the source file and
		/// the maximum values.
		/// </summary>
		public override MethodVisitor visitMethod(int access, string name, string descriptor, string signature, string[] exceptions)
		{
			return new MethodWriter(this, "  method " + name + " " + descriptor);
		}

		public byte[] toByteArray() { return System.Text.Encoding.UTF8.GetBytes(listing.ToString()); }

		/// <summary>Records the instructions of one method, and adds them to the listing at its end.</summary>
		private sealed class MethodWriter : MethodVisitor
		{
			private readonly ClassWriter owner;
			private readonly List<string> lines = new List<string>();
			private readonly Dictionary<Label, string> labelNames = new Dictionary<Label, string>();

			internal MethodWriter(ClassWriter owner, string header) : base(null)
			{
				this.owner = owner;
				lines.Add(header);
			}

			private void add(int opcode, string operands = null)
			{
				lines.Add("    " + Opcodes.name(opcode) + (operands == null ? "" : " " + operands));
			}

			private string name(Label label)
			{
				if (!labelNames.TryGetValue(label, out string name))
				{
					name = "L" + labelNames.Count;
					labelNames[label] = name;
				}
				return name;
			}

			public override void visitInsn(int opcode) { add(opcode); }
			public override void visitIntInsn(int opcode, int operand) { add(opcode, operand.ToString()); }
			public override void visitVarInsn(int opcode, int var) { add(opcode, var.ToString()); }
			public override void visitTypeInsn(int opcode, string type) { add(opcode, type); }
			public override void visitFieldInsn(int opcode, string owner, string name, string descriptor) { add(opcode, owner + "." + name + " " + descriptor); }
			public override void visitMethodInsn(int opcode, string owner, string name, string descriptor, bool isInterface) { add(opcode, owner + "." + name + " " + descriptor); }
			public override void visitJumpInsn(int opcode, Label label) { add(opcode, name(label)); }
			public override void visitLabel(Label label) { lines.Add("   " + name(label)); }
			public override void visitLineNumber(int line, Label start) { lines.Add("    LINENUMBER " + line + " " + name(start)); }

			public override void visitLdcInsn(object value)
			{
				add(Opcodes.LDC, value is string s ? "\"" + s + "\"" : value is long l ? l + "L" : value.ToString());
			}

			public override void visitTableSwitchInsn(int min, int max, Label dflt, params Label[] labels)
			{
				add(Opcodes.TABLESWITCH);
				for (int i = 0; i < labels.Length; i++)
				{
					lines.Add("      " + (min + i) + ": " + name(labels[i]));
				}
				lines.Add("      default: " + name(dflt));
			}

			public override void visitEnd()
			{
				owner.listing.Append(string.Join("\n", lines)).Append('\n');
			}
		}
	}
}
