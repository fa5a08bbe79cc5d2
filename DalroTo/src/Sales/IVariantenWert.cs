namespace DalroTo.Sales
{
    /// <summary>
    /// Ein Wert einer Variante, wie ihn BaseVariante.AddFormelWerte in die Formeltabelle schreibt.
    /// </summary>
    public interface IVariantenWert
    {
        /// <summary>
        /// Der Code des Wertes in der Variantenkombination (Laenge Zeichen, '_' für ein Leerzeichen).
        /// </summary>
        string Variante { get; }

        /// <summary>
        /// Die Zahl des Wertes (Maß, RAL-Nummer), 0 wenn keine.
        /// </summary>
        int Wert { get; }

        /// <summary>
        /// Die Stelle in der Werteliste der Variante, ab 1 gezählt.
        /// </summary>
        int SortNr { get; }
    }
}
