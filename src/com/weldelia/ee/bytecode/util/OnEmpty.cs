namespace com.weldelia.ee.bytecode.util
{
	/// <summary>
	/// What the code compiled for a value does when the value is empty.
	/// </summary>
	public abstract class OnEmpty
	{
		/// <summary>
		/// Leaves the zero-length string in place of the empty value; used where the cardinality
		/// already excludes empty.
		/// </summary>
		public static readonly OnEmpty foi = new ZeroLengthString();

		/// <summary>
		/// Generates the code that runs when the value on top of the stack turned out empty.
		/// </summary>
		public abstract void generate(Generator generator);

		/// <summary>
		/// Pops what the value left and jumps to a label.
		/// </summary>
		public class UnwindAndJump : OnEmpty
		{
			private readonly LabelInfo target;

			public UnwindAndJump(LabelInfo target)
			{
				this.target = target;
			}

			public override void generate(Generator generator)
			{
				generator.pop();
				generator.goTo(target);
			}
		}

		private sealed class ZeroLengthString : OnEmpty
		{
			public override void generate(Generator generator)
			{
				generator.pop();
				generator.push("");
			}
		}
	}
}
