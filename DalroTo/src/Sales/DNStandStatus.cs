namespace DalroTo.Sales
{
    /// <summary>
    /// Status eines Datanorm-Standes.
    /// </summary>
    public enum DNStandStatus
    {
        /// <summary>
        /// Der Stand ist gültig und wird erzeugt.
        /// </summary>
        DNSTAND_OK = 0,
        /// <summary>
        /// Anderer Name für <see cref="DNSTAND_OK"/>.
        /// </summary>
        valid = DNSTAND_OK
    }
}
