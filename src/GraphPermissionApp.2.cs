namespace Belveza.Azure.Graph
{
    public class GraphPermissionApp
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }
    }
}
