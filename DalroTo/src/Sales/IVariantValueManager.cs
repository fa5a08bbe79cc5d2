namespace DalroTo.Sales
{
    /// <summary>
    /// Die Werte einer Variante (BaseVariante.Werte).
    /// </summary>
    public interface IVariantValueManager
    {
        /// <summary>
        /// Die Anzahl der Werte.
        /// </summary>
        int Count { get; }
    }
}
