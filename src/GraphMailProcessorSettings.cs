/*
 * Holds one processing profile read from JSON: the users it applies to, the folders to walk, what
 * to export, age and attachment filters, and the extended property used to tag handled messages.
 * FromFile and FromStream read UTF-8 text through FromJson, and the Save overloads write the
 * ToJson output back.
 */
using Microsoft.Graph;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Belveza.Azure.Graph
{
    public class GraphMailProcessorSettings
    {
        /// <summary>
        /// The current time less MinAge in MinAgeUnit, or null when MinAge is not set.
        /// </summary>
        public DateTime? GetMinAgeDate()
        {
            return GetAgeDate(MinAge, MinAgeUnit);
        }

        /// <summary>
        /// The current time less MaxAge in MaxAgeUnit, or null when MaxAge is not set.
        /// </summary>
        public DateTime? GetMaxAgeDate()
        {
            return GetAgeDate(MaxAge, MaxAgeUnit);
        }

        private static DateTime? GetAgeDate(int? age, AgeUnit unit)
        {
            if (age == null) return null;

            DateTime currentDate = DateTime.Now;

            if (unit == AgeUnit.Minutes) currentDate = currentDate.AddMinutes(age.Value * -1);
            else if (unit == AgeUnit.Hours) currentDate = currentDate.AddHours(age.Value * -1);
            else if (unit == AgeUnit.Days) currentDate = currentDate.AddDays(age.Value * -1);
            else if (unit == AgeUnit.Seconds) currentDate = currentDate.AddSeconds(age.Value * -1);

            return currentDate;
        }

        public int? MaxAge { get; set; } = null;
        /// <summary>
        /// Has no initializer, so it takes the enum's default value, while MinAgeUnit defaults to
        /// Hours.
        /// </summary>
        public AgeUnit MaxAgeUnit { get; set; }
        public int? MinAge { get; set; } = null;
        public AgeUnit MinAgeUnit { get; set; } = AgeUnit.Hours;
        public bool? TagEmails { get; set; } = null;
        public string ExportDir { get; set; } = null;
        public List<string> Email { get; set; } = new List<string>();

        /// <summary>
        /// Read and written as the enum member name rather than a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MailHandleEnum? HandleFlags { get; set; } = null;
        public List<GraphMailFolder> Folders { get; set; } = new List<GraphMailFolder>();
        /// <summary>
        /// This name and the property set id below together identify the extended property that is
        /// written as the tag and used in the message filter.
        /// </summary>
        public string TagPropertyName { get; set; } = "ECMObjectID";
        public string TagPropertyId { get; set; } = "{a75b9c74-894e-46f1-90d7-417f356b7817}";
        /// <summary>
        /// This must match an AzureADAppConfig AppName, ignoring case, or the entry is never
        /// applied.
        /// </summary>
        public String ProfileName { get; set; } = null;

        /// <summary>
        /// Left out of the JSON because it is computed from Folders.
        /// </summary>
        [JsonIgnore]
        public Boolean HasFolders { get { return Folders.Count > 0; } }

        public Boolean? FilterHasAttachments { get; set; } = null;

        public bool IsEmailMatch(String email)
        {
            bool ret = false;

            // A null or empty Email list matches every address. Otherwise an exact match ignoring
            // case is tried first, then each entry through StringUtils.MatchRegex until one
            // matches.
            if (Email != null && Email.Count > 0)
            {
                if (Email.Contains(email, StringComparer.CurrentCultureIgnoreCase))
                {
                    ret = true;
                }
                else
                {
                    foreach (String val in Email)
                    {
                        ret = StringUtils.MatchRegex(val, email, true);
                        if (ret) break;
                    }
                }
            }
            else
            {
                ret = true;
            }

            return ret;
        }

        public static GraphMailProcessorSettings FromJson(String json)
        {
            return JsonConvert.DeserializeObject<GraphMailProcessorSettings>(json);
        }

        public static GraphMailProcessorSettings FromFile(String fileName)
        {
            using (FileStream fs = System.IO.File.OpenRead(fileName))
            {
                return FromStream(fs);
            }
        }

        /// <summary>
        /// Disposing the reader also closes stm, so the caller cannot reuse the stream afterwards.
        /// </summary>
        public static GraphMailProcessorSettings FromStream(Stream stm)
        {
            using (StreamReader sr = new StreamReader(stm, System.Text.Encoding.UTF8))
            {
                return FromJson(sr.ReadToEnd());
            }
        }

        public void Save(String fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Create, System.IO.FileAccess.Write))
            {
                Save(fs);
            }
        }

        /// <summary>
        /// Disposing the writer flushes it and closes stm.
        /// </summary>
        public void Save(Stream stm)
        {
            using (StreamWriter sw = new StreamWriter(stm, System.Text.Encoding.UTF8))
            {
                Save(sw);
            }
        }

        public void Save(StreamWriter sw)
        {
            sw.Write(ToJson());
        }

        /// <summary>
        /// Writes compact JSON with default settings, so null properties are included.
        /// </summary>
        public String ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
