// Stand-in for the host engine's package net.sf.saxon.trans: its dynamic and static error.
namespace net.sf.saxon.trans
{
	public class XPathException : java.lang.Exception
	{
		private string errorCode;
		private s9api.Location location;
		private bool typeError;

		public XPathException(string message) : base(message) { }

		public virtual void setErrorCode(string code) { errorCode = code; }
		public virtual void setLocation(s9api.Location location) { this.location = location; }
		public virtual void setIsTypeError(bool isTypeError) { typeError = isTypeError; }
	}
}
