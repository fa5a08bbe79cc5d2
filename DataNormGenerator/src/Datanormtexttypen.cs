namespace DataNormGenerator
{
    /// <summary>
    /// Selects which Datanorm text kind is produced: long text or dimension text.
    /// </summary>
    public enum Datanormtexttypen
    {
        /// <summary>
        /// Datanorm-Langtext
        /// </summary>
        Langtext,
        /// <summary>
        /// Datanorm-Maßtext
        /// </summary>
        Dimtext
    }
}
