/*
 * Holds what is known about one online meeting: its ids, organizer, actual and scheduled times,
 * provider details, participants and Teams chat history entries. The duration and presence
 * properties are computed on each read from the stored values, so they never go stale when a
 * property is set. The factory builds a copy with new participant and chat history lists and new
 * element objects, so adding, removing or editing entries in the copy leaves the source's lists
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Information about an online meeting retrieved from MS Graph
    /// </summary>
    public class GraphMeetingInfo
    {
        /** Meeting id */
        public string Id { get; set; }
        /** Meeting subject */
        public string Subject { get; set; }
        /** User the meeting was retrieved from */
        public string UserId { get; set; }
        /** Organizer display name */
        public string OrganizerName { get; set; }
        /** Organizer email address */
        public string OrganizerEmailAddress { get; set; }
        /** Meeting start */
        public DateTime? Start { get; set; }
        /** Meeting end */
        public DateTime? End { get; set; }
        /** Meeting start as scheduled by the organizer */
        public DateTime? ScheduledStart { get; set; }
        /** Meeting end as scheduled by the organizer */
        public DateTime? ScheduledEnd { get; set; }
        /** Time zone name */
        public string TimeZone { get; set; }
        /** Flag for online meetings */
        public bool IsOnlineMeeting { get; set; }
        /** Meeting provider (e.g. Teams for business) */
        public string OnlineMeetingProvider { get; set; }
        /** Join web url */
        public string JoinWebUrl { get; set; }
        /** Body preview */
        public string BodyPreview { get; set; }
        /** Flag indicating that the start/end times come from a verified source */
        public bool QualifiedTime { get; set; }
        /** Origin of the start/end times */
        public string TimeSource { get; set; }
        /** Teams chat history error message, if the messages could not be retrieved */
        public string TeamsHistoryError { get; set; }

        /// <summary>
        /// Meeting duration in minutes, based on the actual start/end
        /// </summary>
        public double DurationMinutes
        {
            // Computed on each read, so changing Start or End is reflected at once.
            get
            {
                // Both times must be present and End must not be earlier than Start, otherwise 0
                // is returned, so the result is never negative; for example Start 10:00 and End
                // 10:45 gives 45, while End 09:50 gives 0.
                return Start.HasValue && End.HasValue && End.Value >= Start.Value ? (End.Value - Start.Value).TotalMinutes : 0;
            }
        }

        /// <summary>
        /// Participants of the meeting
        /// </summary>
        public List<GraphMeetingParticipant> Participants { get; set; } = new List<GraphMeetingParticipant>();

        /// <summary>
        /// A flag indicating the presence of participants
        /// </summary>
        public bool HasParticipants
        {
            // Checks for null because the setter accepts null even though the property starts as
            // an empty list.
            get { return Participants != null && Participants.Count > 0; }
        }

        /// <summary>
        /// Teams chat history of the meeting
        /// </summary>
        public List<GraphMeetingChatHistory> TeamsChatHistory { get; set; } = new List<GraphMeetingChatHistory>();

        /// <summary>
        /// A flag indicating the presence of chat history records
        /// </summary>
        public bool HasChatHistory
        {
            // Same null guard as HasParticipants, since TeamsChatHistory can also be set to null.
            get { return TeamsChatHistory != null && TeamsChatHistory.Count > 0; }
        }

        /// <summary>
        /// Scheduled meeting duration in minutes, based on the organizer provided start/end
        /// </summary>
        public double ScheduledDurationMinutes
        {
            get
            {
                // Uses the same rule as DurationMinutes but on the organizer's times, so the two
                // can differ; for example a meeting scheduled for 60 minutes that actually ran 52
                // reports 60 here and 52 there.
                return ScheduledStart.HasValue && ScheduledEnd.HasValue && ScheduledEnd.Value >= ScheduledStart.Value ? (ScheduledEnd.Value - ScheduledStart.Value).TotalMinutes : 0;
            }
        }
    }

    /// <summary>
    /// Factory class
    /// </summary>
    static class GraphMeetingInfoFactory
    {
        /// <summary>
        /// Clones to a new instance
        /// </summary>
        /// <param name="source">Source</param>
        public static GraphMeetingInfo Clone(GraphMeetingInfo source)
        {
            // A null source yields null rather than an empty meeting.
            if (source == null) return null;
            // Copies every scalar property one by one; computed properties need no copying because
            // they derive from these.
            GraphMeetingInfo r = new GraphMeetingInfo()
            {
                Id = source.Id,
                Subject = source.Subject,
                UserId = source.UserId,
                OrganizerName = source.OrganizerName,
                OrganizerEmailAddress = source.OrganizerEmailAddress,
                Start = source.Start,
                End = source.End,
                ScheduledStart = source.ScheduledStart,
                ScheduledEnd = source.ScheduledEnd,
                TimeZone = source.TimeZone,
                IsOnlineMeeting = source.IsOnlineMeeting,
                OnlineMeetingProvider = source.OnlineMeetingProvider,
                JoinWebUrl = source.JoinWebUrl,
                BodyPreview = source.BodyPreview,
                QualifiedTime = source.QualifiedTime,
                TimeSource = source.TimeSource,
                TeamsHistoryError = source.TeamsHistoryError,
            };
            // Each participant is rebuilt as a new object with its four fields, and a null source
            // list becomes an empty list, so the copy's Participants is never null.
            r.Participants = source.Participants?.Select(i => new GraphMeetingParticipant()
            {
                Name = i.Name,
                EmailAddress = i.EmailAddress,
                Role = i.Role,
                ResponseStatus = i.ResponseStatus,
            }).ToList() ?? new List<GraphMeetingParticipant>();
            // Only ReportId, Start, End and QualifiedTime are carried into each new chat history
            // entry, and a null source list again becomes an empty list.
            r.TeamsChatHistory = source.TeamsChatHistory?.Select(i => new GraphMeetingChatHistory()
            {
                ReportId = i.ReportId,
                Start = i.Start,
                End = i.End,
                QualifiedTime = i.QualifiedTime,
            }).ToList() ?? new List<GraphMeetingChatHistory>();
            return r;
        }
    }

}
