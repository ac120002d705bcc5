namespace Belveza.Azure.Graph
{
    public enum ConflictBehavior
    {
        /// <summary>
        /// fail
        /// </summary>
        Fail = 0,
        /// <summary>
        /// rename
        /// </summary>
        Rename = 1,
        /// <summary>
        /// replace
        /// </summary>
        Replace = 2
    }
}
