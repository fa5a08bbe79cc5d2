namespace DalroTo.Sales
{
    /// <summary>
    /// Art einer Preisregel.
    /// </summary>
    public enum PriceType
    {
        /// <summary>
        /// Grundpreis, wird zur Summe addiert.
        /// </summary>
        BasePrice,
        /// <summary>
        /// Aufschlag als Faktor in 1/10000 der bisherigen Grundpreissumme.
        /// </summary>
        ExtraCharge,
        /// <summary>
        /// Zusatzpreis, wird als Betrag aufgeschlagen und darf fehlen.
        /// </summary>
        AddonPrice
    }
}
