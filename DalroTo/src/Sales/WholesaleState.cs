namespace DalroTo.Sales
{
    /// <summary>
    /// Wie eine Rabattgruppe an den Großhandel verkauft wird.
    /// </summary>
    public enum WholesaleState
    {
        Allowed,
        Denied,
        OnlyWithPermission
    }
}
