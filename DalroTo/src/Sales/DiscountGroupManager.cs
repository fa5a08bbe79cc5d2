/*
 * Loads discount groups matching a symbol, optionally only active ones, or any given filter, and
 * sorts them once loaded; every constructor funnels into the filter constructor, and items are
 * read back typed by index or by id.
 */
using System;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
	/// <summary>
	/// Summary description for DiscountGroupManager.
	/// </summary>
	public class DiscountGroupManager : BusinessObjectManager
	{
		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		public DiscountGroupManager(String symbol): this(symbol, false)
		{
		}

		private static Filter GetFilter(String symbol, Boolean onlyActive)
		{
			// Single quotes are doubled so a symbol such as O'Neil becomes O''Neil inside the
			// quoted comparison.
			String safeSymbol = symbol == null ? null : symbol.Replace("'", "''");
			Filter filter = new SimpleFilter("Symbol", "='" + safeSymbol + "'");
			if(onlyActive)
				filter &= new SimpleFilter("Active", (Int32)E_Boolean.True);
				
			return filter;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DiscountGroupManager(String symbol, Boolean onlyActive):this(GetFilter(symbol, onlyActive))
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DiscountGroupManager(Filter filter):base(typeof(DiscountGroup), filter)
		{
			Sort();
		}


		#endregion

		#region Behaviors
		/// <summary>
		/// This member hides the indexer of <see cref="BusinessObjectManager"/>.
		/// </summary>
		new public DiscountGroup this[int index]
		{ 
			get{return (DiscountGroup)base[index]; } 
			set{base[index] = value; }
		}

		public DiscountGroup GetDiscountGroup(String id)
		{
			DiscountGroup discountGroup = null;
			// The loop does not stop at a match, so with duplicate ids the last one wins; null
			// means no match.
			foreach(DiscountGroup d in this)
				if(d.OID == id)
					discountGroup = d;

			return discountGroup;
		}
		#endregion
	}
}
