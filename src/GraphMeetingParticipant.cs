/*
 * Holds one meeting participant's name, address, role and response status, with a display form
 * that combines name and address.
 */
namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Meeting participant
    /// </summary>
    public class GraphMeetingParticipant
    {
        /** Display name */
        public string Name { get; set; }
        /** Email address */
        public string EmailAddress { get; set; }
        /** Role */
        public string Role { get; set; }
        /** Response status (attendee meetings) */
        public string ResponseStatus { get; set; }
        /// <summary>
        /// Returns a string representation of the participant
        /// </summary>
        public override string ToString()
        {
            // Prefers "Name <address>", falls back to the address alone, then to Name, which can
            // be null or empty when neither value is set.
            if (!string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(EmailAddress)) return Name + " <" + EmailAddress + ">";
            else if (!string.IsNullOrEmpty(EmailAddress)) return EmailAddress;
            else return Name;
        }
    }
}
