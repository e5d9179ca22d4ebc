using System.Collections.Generic;

namespace com.weldelia.ee.bytecode.util
{
	/// <summary>
	/// The method being generated: its generator, the local that holds the dynamic context, the
	/// locals that hold the current outputter (a stack: the innermost is current), its labels, and
	/// locals allocated by class, which are reused once released.
	/// </summary>
	public class GeneratedMethodInfo
	{
		private readonly Generator generator;
		private readonly int contextVar;
		private readonly Stack<int> outputterVars = new Stack<int>();
		private readonly Dictionary<int, java.lang.Class> allocated = new Dictionary<int, java.lang.Class>();
		private readonly List<int> released = new List<int>();

		/// <param name="outputterVar">the local that holds the outputter, or -1 if there is none</param>
		public GeneratedMethodInfo(Generator generator, int contextVar, int outputterVar)
		{
			this.generator = generator;
			this.contextVar = contextVar;
			if (outputterVar >= 0)
			{
				outputterVars.Push(outputterVar);
			}
		}

		public virtual Generator getGenerator()
		{
			return generator;
		}

		public virtual int getContextVar()
		{
			return contextVar;
		}

		public virtual int getOutputterVar()
		{
			return outputterVars.Peek();
		}

		/// <summary>
		/// Makes the outputter in the local current, until popOutputterInfo.
		/// </summary>
		public virtual void pushOutputterInfo(int outputterVar)
		{
			outputterVars.Push(outputterVar);
		}

		public virtual int popOutputterInfo()
		{
			return outputterVars.Pop();
		}

		/// <summary>
		/// A local for a value of the class: one released earlier for the same class, or a new one.
		/// </summary>
		public virtual int allocateLocal(java.lang.Class clazz)
		{
			int index = released.FindIndex(local => allocated[local].Equals(clazz));
			if (index >= 0)
			{
				int local = released[index];
				released.RemoveAt(index);
				return local;
			}
			int newLocal = generator.newLocal(clazz);
			allocated[newLocal] = clazz;
			return newLocal;
		}

		/// <summary>
		/// Lets a later allocateLocal reuse the local. A local not allocated here, such as -1 for
		/// none, is left alone.
		/// </summary>
		public virtual void releaseLocal(int local)
		{
			if (allocated.ContainsKey(local) && !released.Contains(local))
			{
				released.Add(local);
			}
		}

		public virtual LabelInfo newLabel(string name)
		{
			return new LabelInfo(name);
		}

		public virtual void placeLabel(LabelInfo label)
		{
			generator.mark(label.label());
		}

		public virtual LabelInfo placeNewLabel(string name)
		{
			LabelInfo label = newLabel(name);
			placeLabel(label);
			return label;
		}
	}
}
