namespace Belveza.Azure.Graph
{
    public enum GraphPermissionType
    {
        /// <summary>
        /// Scope
        /// </summary>
        Delegated = 0,
        /// <summary>
        /// Role
        /// </summary>
        Application = 1,
        /// <summary>
        /// Application Policy
        /// </summary>
        ResourceSpecific = 2
    }
}
