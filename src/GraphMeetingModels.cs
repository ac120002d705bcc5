using System;
using System.Collections.Generic;
using System.Linq;

namespace Belveza.Azure.Graph;

public class GraphMeetingChatHistory
{
	public string ReportId { get; set; }
	public DateTime? Date => Start?.Date;
	public DateTime? Start { get; set; }
	public DateTime? End { get; set; }
	public bool QualifiedTime { get; set; }
	public double DurationMinutes => (Start != null && End != null && End >= Start) ? (End.Value - Start.Value).TotalMinutes : 0.0;
	public TimeSpan Duration => (Start != null && End != null && End >= Start) ? End.Value - Start.Value : TimeSpan.Zero;
}

internal static class GraphMeetingInfoFactory
{
	public static GraphMeetingInfo Clone(GraphMeetingInfo source)
	{
		if (source == null)
			return null;

		return new GraphMeetingInfo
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
			Participants = source.Participants?
				.Select(i => new GraphMeetingParticipant
				{
					Name = i.Name,
					EmailAddress = i.EmailAddress,
					Role = i.Role,
					ResponseStatus = i.ResponseStatus
				})
				.ToList() ?? new List<GraphMeetingParticipant>(),
			TeamsChatHistory = source.TeamsChatHistory?
				.Select(i => new GraphMeetingChatHistory
				{
					ReportId = i.ReportId,
					Start = i.Start,
					End = i.End,
					QualifiedTime = i.QualifiedTime
				})
				.ToList() ?? new List<GraphMeetingChatHistory>()
		};
	}
}
