using net.sf.saxon.expr;

namespace com.weldelia.ee.stream
{
	/// <summary>
	/// Reads the results of the host's streamability analysis.
	/// </summary>
	public class Streamability
	{
		/// <summary>
		/// The name under which the analysis records an expression's posture and sweep.
		/// </summary>
		public const string POSTURE_AND_SWEEP = "P+S";

		/// <summary>
		/// The posture and sweep recorded on the expression, or null if none was recorded.
		/// </summary>
		public static PostureAndSweep getPostureAndSweepIfKnown(Expression expression)
		{
			return expression.getExtraProperty(POSTURE_AND_SWEEP) as PostureAndSweep;
		}
	}
}
