// Stand-in for IKVM's runtime: the delegates and the dynamic member look-ups that IKVM's
// compiler emitted where the Java code called members of classes it could not see. Classes are
// found by their Java names, members by name and descriptor, with .NET reflection.
using System.Linq;
using System.Reflection;
using LinqExpression = System.Linq.Expressions.Expression;

namespace IKVM.Runtime
{
	public delegate void MHV<T1>(T1 a1);
	public delegate void MHV<T1, T2>(T1 a1, T2 a2);
	public delegate void MHV<T1, T2, T3>(T1 a1, T2 a2, T3 a3);
	public delegate void MHV<T1, T2, T3, T4>(T1 a1, T2 a2, T3 a3, T4 a4);
	public delegate TResult MH<T1, T2, TResult>(T1 a1, T2 a2);
	public delegate TResult MH<T1, T2, T3, T4, T5, T6, T7, TResult>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7);

	public static class ByteCodeHelper
	{
		private const int REF_invokeVirtual = 5;
		private const int REF_newInvokeSpecial = 8;
		private const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		/// <summary>
		/// A delegate of type T that calls the member of the class named className with the given
		/// name and descriptor (dots in class names): kind 5 a method, whose receiver is the first
		/// argument unless it is static; kind 8 a constructor, returning the new object.
		/// </summary>
		public static T DynamicBinderMemberLookup<T>(int kind, string className, string name, string descriptor, ikvm.@internal.CallerID callerID) where T : System.Delegate
		{
			System.Type type = DynamicClassLiteral(className, callerID).type;
			MethodBase member = kind == REF_newInvokeSpecial
				? type.GetConstructors(ALL).FirstOrDefault(c => java.lang.Class.descriptor(c).Replace('/', '.') == descriptor)
				: type.GetMethods(ALL).FirstOrDefault(m => m.Name == name && java.lang.Class.descriptor(m).Replace('/', '.') == descriptor);
			if (member == null || (kind != REF_newInvokeSpecial && kind != REF_invokeVirtual))
			{
				throw new System.MissingMemberException(className, name + descriptor);
			}
			ParameterInfo[] delegateParameters = typeof(T).GetMethod("Invoke").GetParameters();
			var arguments = delegateParameters.Select(p => LinqExpression.Parameter(p.ParameterType)).ToArray();
			var targetParameters = member.GetParameters();
			int first = member.IsStatic || member is ConstructorInfo ? 0 : 1;
			var converted = targetParameters.Select((p, i) => LinqExpression.Convert(arguments[i + first], p.ParameterType)).ToArray();
			LinqExpression call = member is ConstructorInfo constructor
				? LinqExpression.New(constructor, converted)
				: LinqExpression.Call(first == 0 ? null : LinqExpression.Convert(arguments[0], type), (MethodInfo)member, converted);
			System.Type returnType = typeof(T).GetMethod("Invoke").ReturnType;
			if (returnType != typeof(void))
			{
				call = LinqExpression.Convert(call, returnType);
			}
			return LinqExpression.Lambda<T>(call, arguments).Compile();
		}

		/// <summary>The class of the given Java name, nested classes joined by '$'.</summary>
		public static java.lang.Class DynamicClassLiteral(string className, ikvm.@internal.CallerID callerID)
		{
			string dotNetName = className.Replace('$', '+');
			foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
			{
				System.Type type = assembly.GetType(dotNetName);
				if (type != null)
				{
					return type;
				}
			}
			throw new System.TypeLoadException(className);
		}

		public static object DynamicCast(object obj, java.lang.Class clazz)
		{
			if (obj != null && !clazz.type.IsInstanceOfType(obj))
			{
				throw new System.InvalidCastException(obj.GetType() + " is not a " + clazz.getName());
			}
			return obj;
		}

		/// <summary>Checks that the class can be instantiated, as the JVM does before "new".</summary>
		public static void DynamicNewCheckOnly(java.lang.Class clazz)
		{
			if (clazz.type.IsAbstract || clazz.type.IsInterface)
			{
				throw new System.MemberAccessException("cannot instantiate " + clazz.getName());
			}
		}
	}
}

namespace ikvm.@internal
{
	/// <summary>Identifies the class that makes a dynamic look-up.</summary>
	public abstract class CallerID
	{
		protected CallerID() { }
	}

	/// <summary>The class literal T.class.</summary>
	public static class ClassLiteral<T>
	{
		public static readonly java.lang.Class Value = typeof(T);
	}
}
