/*
 * One busy period in a schedule, with its details and a computed length.
 */
using System;

namespace Belveza.Azure.Graph;

public class GraphAvailabilitySlot
{
    public DateTime? Start { get; set; }

    public DateTime? End { get; set; }

    public String Status { get; set; }

    public String Subject { get; set; }

    public String Location { get; set; }

    public Boolean IsPrivate { get; set; }

    /// <summary>
    /// Yields 0 when either end is missing or End precedes Start; 09:00 to 10:30 gives 90.
    /// </summary>
    public Double DurationMinutes => Start.HasValue && End.HasValue && End.Value >= Start.Value ? (End.Value - Start.Value).TotalMinutes : 0;
}
