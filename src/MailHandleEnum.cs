using System;

#pragma warning disable CS1591

namespace Belveza.Azure.Graph
{
    [Flags]
    public enum MailHandleEnum
    {
        /// <summary>
        ///  Nur nachrichten metadata liefern
        /// </summary>
        Default = 0,
        /// <summary>
        ///  Emails als EML exportieren
        /// </summary>
        Export = 0x01,
        /// <summary>
        ///  Nachrichteninhalt ausgeben
        /// </summary>
        MessageContent = 0x02,
        /// <summary>
        ///  Nachrichteninhalt als Json ausgeben
        /// </summary>
        Json = 0x04,
        /// <summary>
        ///  Nachrichteninhalt als Xml ausgeben
        /// </summary>
        Xml = 0x08,
        /// <summary>
        ///  Anhänge extrahieren
        /// </summary>
        Attachments = 0x10,
        /// <summary>
        ///  Die json/xml/export Dateien werden wiederholt geschrieben, selbst wenn diese bereits existieren.
        /// </summary>
        ReExport = 0x20,
        /// <summary>
        ///  Die Nachricht wird nach der verarbeitung aus dem mailordner entfernt. 
        /// (Dazu die Message Bearbeiten rechte erforderlich)
        /// </summary>
        Purge = 0x40,
        /// <summary>
        ///  Die Mail Tags Value Eigenschaft wird als zweitname fuer exportierte mails verwendet
        /// </summary>
        TagValueAsFileName = 0x80,

        /// <summary>
        ///  Die Attachments auch dann schreiben, wenn diese inline verwendet werden.
        /// </summary>
        InlineAttachments = 0x100,
        CreateBatchFolders = 0x200,
        Metadata = Json | Xml
    }
}
