/*
 * Names an application that holds granted Graph permissions, identified by a string Id.
 */
namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Application with granted MS Graph permissions
    /// </summary>
    public class GraphPermissionApp
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Name of the application
        /// </summary>
        public string Name { get; set; } 

        /// <summary>
        /// String representation
        /// </summary>
        public override string ToString()
        {
            // Null values concatenate as empty text, so a missing Name gives " (id)".
            return Name + " (" + Id + ")";
        }
    }
}
