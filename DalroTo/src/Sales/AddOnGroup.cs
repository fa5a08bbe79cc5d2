namespace DalroTo.Sales
{
    /// <summary>
    /// Gruppe eines Zusatzes (<see cref="AddOnDescription.Group"/>); die Werte werden als Zahl gespeichert.
    /// </summary>
    public enum AddOnGroup
    {
    }
}
