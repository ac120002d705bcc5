namespace Belveza.Azure.Graph
{
    public enum ExtendedPropertyType
    {
        /// <summary>
        /// String
        /// </summary>
        String = 0
    }
}
