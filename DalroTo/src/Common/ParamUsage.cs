namespace DalroTo.Common
{
    /// <summary>
    /// Verwendung eines Parameters; in der Parameterliste einer Funktion stehen die Verwendungen in
    /// dieser Reihenfolge.
    /// </summary>
    public enum ParamUsage
    {
        /// <summary>
        /// Pflichtparameter, der genau einmal vorkommt.
        /// </summary>
        In,
        /// <summary>
        /// Wiederholbarer Parameter; die InLoop-Parameter bilden zusammen eine Gruppe, die beliebig oft folgen darf.
        /// </summary>
        InLoop,
        /// <summary>
        /// Parameter, der weggelassen werden darf.
        /// </summary>
        Optional,
        /// <summary>
        /// Rückgabeparameter am Ende der Liste.
        /// </summary>
        Out
    }
}
