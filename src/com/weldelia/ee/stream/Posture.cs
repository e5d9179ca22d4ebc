namespace com.weldelia.ee.stream
{
	/// <summary>
	/// How the value of an expression relates to a streamed input: grounded values are held in
	/// memory, the others are read from the stream.
	/// </summary>
	public enum Posture
	{
		GROUNDED,
		STRIDED
	}
}
