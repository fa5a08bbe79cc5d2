using System.ComponentModel;
using Dorvolia.BusinessLogic.Base;

namespace DalroTo.Sales
{
    /// <summary>
    /// Eine RAL-Farbe mit ihrer Farbart.
    /// </summary>
    [DefaultProperty("RALNumber")]
    public class RALColor : BusinessObject
    {
        #region Felder
        private static RALColorManager s_StaticManager;
        private int m_RALNumber;
        private ColorType m_ColorType;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Die RAL-Nummer, z.B. 9010.
        /// </summary>
        public int RALNumber
        {
            get { return m_RALNumber; }
            set { m_RALNumber = value; }
        }

        /// <summary>
        /// Die Farbart, nach der der Preisfaktor gewählt wird.
        /// </summary>
        [DefaultValue(ColorType.Normal)]
        public ColorType ColorType
        {
            get { return m_ColorType; }
            set { m_ColorType = value; }
        }
        #endregion

        /// <summary>
        /// Statischer Zugriff auf alle RAL-Farben.
        /// </summary>
        public static RALColorManager GetStaticManager
        {
            get
            {
                if (s_StaticManager == null || s_StaticManager.IsDisposed) s_StaticManager = new RALColorManager();
                return s_StaticManager;
            }
        }
    }

    /// <summary>
    /// Verwaltet die RAL-Farben.
    /// </summary>
    public class RALColorManager : BusinessObjectManager
    {
        public RALColorManager() : base(typeof(RALColor)) { }

        public new RALColor this[int index]
        {
            get { return (RALColor)base[index]; }
        }

        /// <summary>
        /// Sucht die Farbe mit der RAL-Nummer.
        /// </summary>
        /// <returns>Die Farbe oder null, wenn es keine mit dieser Nummer gibt.</returns>
        public RALColor FindColor(int ralNumber)
        {
            foreach (RALColor color in this)
            {
                if (color.RALNumber == ralNumber)
                    return color;
            }
            return null;
        }
    }
}
