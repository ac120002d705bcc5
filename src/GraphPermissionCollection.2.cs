using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Azure.Graph
{
    public class GraphPermissionCollection : List<GraphPermission>
    {
        public GraphPermission this[string name] => this.FirstOrDefault(i => String.Compare(i.Name, name, true) == 0);
        public GraphPermission this[Guid id] => this.FirstOrDefault(i => id.CompareTo(i.Guid.Value) == 0);
    }
}
