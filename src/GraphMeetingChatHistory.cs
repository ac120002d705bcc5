/*
 * Summarises one meeting chat report by its id and time span, deriving the date and duration from
 * Start and End.
 */
namespace Belveza.Azure.Graph
{
    public class GraphMeetingChatHistory
    {
        public String ReportId { get; set; }        
        public DateTime? Date { get { return Start?.Date; } }
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public Boolean QualifiedTime { get; set; }
        /// <summary>
        /// Missing times or an End before Start give 0; Start 09:00 and End 10:30 give 90.
        /// </summary>
        public Double DurationMinutes { get { return (Start != null && End != null && End >= Start) ? ((DateTime)End - (DateTime)Start).TotalMinutes : 0; } }
        public TimeSpan Duration { get { return (Start != null && End != null && End >= Start) ? ((DateTime)End - (DateTime)Start) : TimeSpan.Zero; } }
    }
}
