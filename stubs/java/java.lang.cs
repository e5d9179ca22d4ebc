// Stand-in for the Java class library's java.lang, as the IKVM-compiled code calls it.
namespace java.lang
{
	/// <summary>Java's checked exceptions: a .NET exception, as IKVM maps them.</summary>
	public class Exception : System.Exception
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}
}
