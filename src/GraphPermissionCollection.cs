/*
 * A list of permissions with two extra indexers that look entries up by name or by permission id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Azure.Graph
{
    /// <summary>
    /// List of Microsoft Graph Permissions
    /// </summary>
    public class GraphPermissionCollection : List<GraphPermission>
    {

        /// <summary>
        /// Gets an item by its name (case-insensitive)
        /// </summary>
        /// <param name="name"></param>
        public GraphPermission this[string name]
        {
            // Case-insensitive match returning the first entry on duplicates and null when none
            // match; a null name matches an entry whose Name is also null.
            get { return this.FirstOrDefault(i => string.Compare(i.Name, name, true) == 0); }
        }

        /// <summary>
        /// Gets an item by its Id
        /// </summary>
        /// <param name="id"></param>
        public GraphPermission this[Guid id]
        {
            // Entries without a permission id are skipped, so they can only be found by name.
            get { return this.FirstOrDefault(i => i.Guid.HasValue && id.CompareTo(i.Guid.Value) == 0); }
        }

    }
}
