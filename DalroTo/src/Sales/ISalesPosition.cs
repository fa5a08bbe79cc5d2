namespace DalroTo.Sales
{
    /// <summary>
    /// Was ein Stand von einer Verkaufsposition liest.
    /// </summary>
    public interface ISalesPosition
    {
        /// <summary>
        /// Die 29-stellige Variantenkombination der Position.
        /// </summary>
        string Varianten { get; }

        /// <summary>
        /// Einer der Sonderwerte von 1 bis 4 (z.B. ein Maß).
        /// </summary>
        int GetValue(int number);
    }
}
