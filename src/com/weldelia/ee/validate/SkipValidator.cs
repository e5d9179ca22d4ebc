using net.sf.saxon.@event;

namespace com.weldelia.ee.validate
{
	/// <summary>
	/// The validator for validation="strip": it validates nothing, and passes what it receives on
	/// to the next receiver.
	/// </summary>
	public class SkipValidator : Receiver
	{
		private readonly Receiver next;

		public SkipValidator(Receiver next)
		{
			this.next = next;
		}

		public virtual string getSystemId()
		{
			return next.getSystemId();
		}

		public virtual void setSystemId(string systemId)
		{
			next.setSystemId(systemId);
		}
	}
}
