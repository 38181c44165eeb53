namespace UnityEngine.UI.Extensions
{
    /// <summary>
    /// ArraySort is the zero member, so it is the default search type.
    /// </summary>
    public enum AutoCompleteSearchType
    {
        ArraySort, Linq //switching between the algorithm types
    }
}
