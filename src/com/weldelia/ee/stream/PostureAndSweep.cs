namespace com.weldelia.ee.stream
{
	/// <summary>
	/// The streamability of an expression, as the host's analysis found it. Only the posture is
	/// read here.
	/// </summary>
	public class PostureAndSweep
	{
		private readonly Posture posture;

		public PostureAndSweep(Posture posture)
		{
			this.posture = posture;
		}

		public virtual Posture getPosture()
		{
			return posture;
		}
	}
}
