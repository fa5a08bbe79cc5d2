namespace DalroTo.Sales
{
    /// <summary>
    /// Status eines SB-Standes, in der Reihenfolge seines Lebenslaufs.
    /// </summary>
    public enum StandStatus
    {
        Neu,
        PruefungEDV,
        FreigabeMöglich,
        FuerAngebote,
        FuerAuftraege,
        /// <summary>
        /// Gilt für Angebote und Aufträge.
        /// </summary>
        Freigegeben,
        Alt,
        Verworfen
    }
}
