namespace DalroTo.Common
{
    /// <summary>
    /// Ausrichtung einer Einfügung im Text; die Textdetails nennen sie mit ihrem Namen.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}
