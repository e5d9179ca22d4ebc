// Stand-in for the host engine's package net.sf.saxon.trans: its dynamic and static error.
namespace net.sf.saxon.trans
{
	public class XPathException : java.lang.Exception
	{
		public XPathException(string message) : base(message) { }
	}
}
