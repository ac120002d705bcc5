/*
 * Settable properties describing a calendar appointment. The attendee and room address lists start
 * out empty rather than null, so callers can add entries directly.
 */
using System;
using System.Collections.Generic;

namespace Belveza.Azure.Graph;

public class GraphAppointmentRequest
{
    public String CalendarUserIdOrEmail { get; set; }
    public String Subject { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public String TimeZone { get; set; }
    public String Body { get; set; }
    public String LocationDisplayName { get; set; }
    public Boolean IsOnlineMeeting { get; set; }
    public List<String> AttendeeEmails { get; set; } = new();
    public List<String> RoomEmails { get; set; } = new();
}
