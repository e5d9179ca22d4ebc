using net.sf.saxon.om;
using net.sf.saxon.value;

namespace com.weldelia.ee.optim
{
	/// <summary>
	/// A value held so that it can be searched more than once: the items of an iterator, read
	/// once.
	/// </summary>
	public class SearchableValue : GroundedValue
	{
		private readonly GroundedValue value;

		private SearchableValue(GroundedValue value)
		{
			this.value = value;
		}

		public static SearchableValue makeSearchableValue(SequenceIterator iterator)
		{
			return new SearchableValue(SequenceExtent.makeSequenceExtent(iterator));
		}

		public virtual int getLength()
		{
			return value.getLength();
		}

		public virtual Item itemAt(int n)
		{
			return value.itemAt(n);
		}

		public virtual SequenceIterator iterate()
		{
			return value.iterate();
		}
	}
}
