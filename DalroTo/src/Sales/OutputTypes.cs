namespace DalroTo.Sales
{
    /// <summary>
    /// Ausgabeform eines Textes.
    /// </summary>
    public enum OutputTypes
    {
        /// <summary>
        /// Der vollständige Text.
        /// </summary>
        Normal,
        /// <summary>
        /// Nur die Einfügungen, jede mit einem '$' dahinter.
        /// </summary>
        OnlyInsertions,
        /// <summary>
        /// Der Text mit '$'-Platzhaltern in der Länge jeder Einfügung.
        /// </summary>
        WithPlaceholders,
        /// <summary>
        /// Für die Datenbank: die Werte der Einfügungen (<see cref="OnlyInsertions"/>).
        /// </summary>
        Datenbank = OnlyInsertions,
        /// <summary>
        /// Für die Datei: der Text mit Platzhaltern (<see cref="WithPlaceholders"/>).
        /// </summary>
        Datei = WithPlaceholders
    }
}
