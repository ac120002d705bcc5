/*
 * Holds the free/busy outcome for one schedule over a requested window, plus computed summaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Azure.Graph;

public class GraphAvailabilityResult
{
    public String ScheduleId { get; set; }
    public String Mailbox { get; set; }
    public Boolean IsRoom { get; set; }

    public DateTime? RequestedStart { get; set; }
    public DateTime? RequestedEnd { get; set; }
    public String TimeZone { get; set; }
    public Int32 AvailabilityViewInterval { get; set; }

    public String AvailabilityView { get; set; }
    public String ErrorCode { get; set; }
    public String ErrorMessage { get; set; }
    public List<GraphAvailabilitySlot> BusySlots { get; set; } = new();

    /// <summary>
    /// A non-empty code or a non-empty message alone counts as an error.
    /// </summary>
    public Boolean HasError => !String.IsNullOrEmpty(ErrorCode) || !String.IsNullOrEmpty(ErrorMessage);
    /// <summary>
    /// A null or empty slot list with no error counts as available.
    /// </summary>
    public Boolean IsAvailable => !HasError && (BusySlots == null || BusySlots.Count == 0);
    /// <summary>
    /// Sums each slot's duration and gives 0 when the list is null.
    /// </summary>
    public Double BusyMinutes => BusySlots?.Sum(i => i.DurationMinutes) ?? 0;
}
