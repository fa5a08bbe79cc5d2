namespace DalroTo.Sales
{
    /// <summary>
    /// Art einer Textdetail-Zeile; die Bezeichnung der Zeile wird je nach Art gelesen.
    /// </summary>
    public enum TextDetailTyp
    {
        /// <summary>
        /// Fester Text.
        /// </summary>
        Textpart,
        /// <summary>
        /// Einfügung "Symbol|Länge|Nachkommastellen|Ausrichtung".
        /// </summary>
        Insert,
        /// <summary>
        /// Auswahl nach dem Wert des Symbols.
        /// </summary>
        Select,
        /// <summary>
        /// Fall einer Auswahl.
        /// </summary>
        Case,
        /// <summary>
        /// Fall einer Auswahl, wenn kein anderer passt.
        /// </summary>
        Default,
        /// <summary>
        /// Bedingung (Formel).
        /// </summary>
        If,
        /// <summary>
        /// Schleife "Variable|von bis|Schritt" oder "Variable|Symbol|Trennzeichen".
        /// </summary>
        Loop,
        /// <summary>
        /// Aufruf der Zeilen ab der angegebenen Zeile.
        /// </summary>
        Gosub,
        /// <summary>
        /// Überschrift, nur wenn der folgende Block Text ergibt.
        /// </summary>
        Heading,
        /// <summary>
        /// Benannter Wert "Name|Einheit|Nachkommastellen|Schwelle|Formel".
        /// </summary>
        NamedValue,
        /// <summary>
        /// Teilung "Symbol|Anfang|Ende|Trenner|letzter Trenner|Breite".
        /// </summary>
        Partition,
        /// <summary>
        /// Text, wenn der Zusatz in ADDON steht: "Text|Zusatz".
        /// </summary>
        Addon
    }
}
