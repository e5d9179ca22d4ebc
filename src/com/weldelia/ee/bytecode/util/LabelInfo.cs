namespace com.weldelia.ee.bytecode.util
{
	/// <summary>
	/// A named ASM label in the method being generated. The name says what the label marks; the
	/// listing numbers labels in order of appearance.
	/// </summary>
	public class LabelInfo
	{
		private readonly string name;
		private readonly org.objectweb.asm.Label asmLabel = new org.objectweb.asm.Label();

		public LabelInfo(string name)
		{
			this.name = name;
		}

		public virtual org.objectweb.asm.Label label()
		{
			return asmLabel;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
