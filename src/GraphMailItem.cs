/*
 * Carries one message through the handler: its JSON and XML forms, an optional content stream, and
 * a Handled flag that a handler sets to stop further processing of that message.
 */
using System.Xml;

namespace Belveza.Azure.Graph
{
    public class GraphMailItem : IDisposable
    {
        /// <summary>
        /// Only a stream created by InitStream is disposed; a stream assigned from outside, with
        /// OwnsStream left false, stays open for its owner.
        /// </summary>
        public void Dispose()
        {
            if (OwnsStream)
            {
                if (MessageContent != null)
                {
                    MessageContent.Dispose();
                    MessageContent = null;
                }

                OwnsStream = false;
            }
        }

        public String? JsonData { get; set; } = null;
        public XmlDocument? XmlData { get; set; } = null;
        public Stream? MessageContent { get; set; } = null;
        public Boolean Handled { get; set; } = false;
        public Boolean OwnsStream { get; set; } = false;


        public void InitStream()
        {
            MessageContent = new MemoryStream();
            OwnsStream = true;
        }
    }
}
