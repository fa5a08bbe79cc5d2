/*
 * Text types are business objects identified by Bezeichnung, with constants for the known type
 * names. A manager looks them up by name. One static manager is shared and recreated on demand
 * when it is missing or disposed.
 */
using System.ComponentModel;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
	#region TextTyp
	///<summary>
	///Die Beschreibung für die Klasse TextTyp
	///</summary>
	[DefaultProperty("Bezeichnung")]
	public class TextTyp : BusinessObject
	{
		#region private Members
		/// <summary>
		/// Shared by every caller of GetTextTyp and GetTextTypManager; it is created lazily on
		/// first use.
		/// </summary>
		private static TextTypManager s_StaticManager;
		private string m_Bezeichnung;
		#endregion
		#region Properties

		#region Dokumenttypen
		public const string DIMTEXT = "Dimtext";
		public const string LANGTEXT = "Langtext";
		public const string MEHRPREISTEXT = "Mehrpreistext";
		public const string MEHRPREISTEXT2 = "Mehrpreistext2";
		public const string MEHRPREISDIMTEXT = "MehrpreisDimText";
		public const string BESTELLKUERZEL = "Bestellkürzel";
		#endregion
		#endregion

		#region public functions
		/// <summary>
		/// Returns null when no type has that exact name, for example for a misspelled LANGTEXT
		/// value.
		/// </summary>
		public static TextTyp GetTextTyp(string bezeichnung)
		{
			return GetTextTypManager()[bezeichnung];
		}

		public static TextTypManager GetTextTypManager()
		{
			if (s_StaticManager == null || s_StaticManager.IsDisposed)
				s_StaticManager = new TextTypManager();
			return s_StaticManager;
		}
		#endregion

		#region public properties
		public string Bezeichnung
		{
			get { return m_Bezeichnung; }
			set { m_Bezeichnung = value; }
		}
		#endregion
	}
	#endregion

	#region TextTypManager
	///<summary>
	///Die Beschreibung für die Klasse TextTypManager
	///</summary>	
	public class TextTypManager : BusinessObjectManager
	{
		public TextTypManager() : base(typeof(TextTyp))
		{}
		#region public functions
		public new TextTyp this[int index]
		{
			get
			{
				return ((TextTyp)base[index]);
			}
		}

		/// <summary>
		/// Searches linearly for the first exact, case-sensitive Bezeichnung match and returns null
		/// if there is none.
		/// </summary>
		public TextTyp this[string bezeichnung]
		{
			get
			{
				foreach (TextTyp oS in this)
				{
					if (oS.Bezeichnung == bezeichnung)
 						return oS;
				}
				return null;
			}
		}
		#endregion
	}
	#endregion
}
