/*
 * Holds the SB_Zusatz items under one SB_Stand, blocking edits, additions and removals while that
 * Stand is in its post state, with typed access and a symbol-prefix search.
 */
using System;

namespace DalroTo.Sales
{
	public class SB_ZusatzManager : Dorvolia.BusinessLogic.Common.SortedBOManager
	{
		public SB_ZusatzManager(SB_Stand parent)
			:
			base(typeof(SB_Zusatz), parent)
		{
		}

		/// <summary>
		/// Each Allow flag is the base flag and the Stand check combined, so a null Stand leaves
		/// only the base flag; setters change only the base flag.
		/// </summary>
		public override bool AllowEdit
		{
			get
			{
				return base.AllowEdit && (Stand == null || !Stand.IsInPostState);
			}
			set
			{
				base.AllowEdit = value;
			}
		}

		public override bool AllowNew
		{
			get
			{
				return base.AllowNew && (Stand == null || !Stand.IsInPostState);
			}
			set
			{
				base.AllowNew = value;
			}
		}

		public override bool AllowRemove
		{
			get
			{
				return base.AllowRemove && (Stand == null || !Stand.IsInPostState);
			}
			set
			{
				base.AllowRemove = value;
			}

		}

		new public SB_Zusatz GetNew()
		{
			return (SB_Zusatz)NewBusinessObject();
		}

		new public SB_Zusatz this[int index]
		{
			get
			{
				// 'as' yields null instead of throwing for an item that isn't an SB_Zusatz.
				return base[index] as SB_Zusatz;
			}
			set
			{
				base[index] = value;
			}
		}

		public SB_Stand Stand
		{
			get
			{
				return (SB_Stand)Parent;
			}
		}

		/// <summary>
		/// Scans in order and stops at the first Symbol starting with start; returns false when the
		/// collection is empty.
		/// </summary>
		public bool HasSymbol(string start)
		{
			foreach (SB_Zusatz zz in this)
			{
				if (zz.Symbol.StartsWith(start))
					return true;
			}
			return false;
		}
	}
}
