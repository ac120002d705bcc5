/*
 * Describes one Graph permission: its name, owning app, permission id and the kind of access it
 * grants.
 */
using System;

namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Modell for MS Graph permissions
    /// </summary>
    public class GraphPermission
    {
        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// App ID
        /// </summary>
        public Guid? AppId { get; set; }
        /// <summary>
        /// App name
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// Permission ID
        /// </summary>
        public Guid? Guid { get; set; }
        /// <summary>
        /// Type
        /// </summary>
        public GraphPermissionType Type { get; set; }
        /// <summary>
        /// String representation
        /// </summary>
        public override string ToString()
        {
            // Builds "Name(id, Type)"; AppId and AppName are not part of this text.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(Name);
            sb.Append("(");
            // Without a permission id the output has nothing before the comma, for example
            // "Mail.Read(, Delegated)".
            if (Guid.HasValue)
            {
                sb.Append(Guid.ToString());
            }
            sb.Append(", " + Type.ToString());
            sb.Append(")");
            return sb.ToString();
        }
    }
}
