using net.sf.saxon.expr;
using net.sf.saxon.om;

namespace com.weldelia.ee.bytecode.iter
{
	/// <summary>
	/// Iterates over the items of a base sequence for which the predicate holds. Each predicate
	/// that depends on the focus gets a generated subclass whose matches() tests it in
	/// filterContext, where the focus is the base sequence.
	/// </summary>
	public abstract class CompiledFilterIterator : SequenceIterator
	{
		/// <summary>
		/// The context in which matches() is evaluated: its current item and position are those
		/// of the base sequence.
		/// </summary>
		protected XPathContext filterContext;
		private FocusIterator baseIterator;

		/// <summary>
		/// Starts the iteration over the base sequence, in a new context whose focus it is.
		/// </summary>
		public virtual void setSequence(SequenceIterator baseSequence, XPathContext context)
		{
			XPathContextMajor newContext = context.newContext();
			baseIterator = newContext.trackFocus(baseSequence);
			filterContext = newContext;
		}

		/// <summary>
		/// Whether the predicate holds for the current item of filterContext.
		/// </summary>
		public abstract bool matches();

		public virtual Item next()
		{
			for (Item item = baseIterator.next(); item != null; item = baseIterator.next())
			{
				if (matches())
				{
					return item;
				}
			}
			return null;
		}
	}
}
