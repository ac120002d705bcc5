namespace Belveza.Azure.Graph
{
    public enum AgeUnit
    {
        Seconds = 0,
        Minutes,
        Hours,
        Days
    }
}
