#pragma warning disable CS1591

namespace Belveza.Azure.Graph
{
    public interface IGraphMailProcessorHandler
    {
        void HandleItem(GraphMailItem mi);
    }
}
