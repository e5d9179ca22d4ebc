// Stand-in support for the host XSLT/XQuery engine: members that only the engine can carry
// out at run time throw the exception made here.
namespace net.sf.saxon
{
	internal static class Host
	{
		internal static System.NotSupportedException evaluates(string member)
		{
			return new System.NotSupportedException(member + ": the host engine evaluates this");
		}
	}
}
