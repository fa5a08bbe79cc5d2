namespace DalroTo.Sales
{
    /// <summary>
    /// Art einer RAL-Farbe; Leucht-, Perl- und Alu-Farben haben eigene Preisfaktoren in der Preisliste.
    /// </summary>
    public enum ColorType
    {
        Normal,
        Leucht,
        Perl,
        Alu
    }
}
