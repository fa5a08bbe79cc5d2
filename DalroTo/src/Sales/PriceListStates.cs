namespace DalroTo.Sales
{
    /// <summary>
    /// Status einer Preisliste.
    /// </summary>
    public enum PriceListStates
    {
        /// <summary>
        /// In Bearbeitung, noch nicht gültig.
        /// </summary>
        Neu,
        /// <summary>
        /// Die aktive Preisliste.
        /// </summary>
        Freigegeben,
        /// <summary>
        /// Noch aktiv, aber ohne neue Konditionen.
        /// </summary>
        KeineNeuenKondits,
        /// <summary>
        /// Abgelöst.
        /// </summary>
        Alt
    }
}
