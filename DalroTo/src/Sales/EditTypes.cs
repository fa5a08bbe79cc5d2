namespace DalroTo.Sales
{
    /// <summary>
    /// Art der Eingabe eines Zusatzes (<see cref="AddOnDescription.EditType"/>); die Werte werden als Zahl gespeichert.
    /// </summary>
    public enum EditTypes
    {
    }
}
