/*
 * Describes one folder entry from the processor settings: a Name that may be a well-known folder,
 * a '/'-separated path or a pattern, and an optional EndLevel that sets how many subfolder levels
 * below it are processed. The processor fills a null EndLevel from the two default constants and
 * uses the root value only when Name parses as MsgFolderRoot.
 */
using Microsoft.Graph;
using Newtonsoft.Json;
using System.Diagnostics;

namespace Belveza.Azure.Graph
{
    public class GraphMailFolder
    {
        public const int DEFAULT_END_LEVEL_ROOT_FOLDER = 1;
        public const int DEFAULT_END_LEVEL_REGULAR_FOLDER = 0;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int? m_endLevel = null;

        public string Name { get; set; }
        public int? EndLevel { get { return m_endLevel; } set { m_endLevel = value; } }


        /// <summary>
        /// Enum.TryParse is case-sensitive here and also accepts numeric strings, so "5" parses,
        /// while a name that differs from a member only in case does not.
        /// </summary>
        public WellKnownMailFolders? GetWellKnownFolder()
        {
            WellKnownMailFolders wkf;

            if (Enum.TryParse(Name, out wkf))
            {
                return wkf;
            }

            return null;
        }

        public bool IsWellKnownFolder()
        {
            Boolean ret = false;

            WellKnownMailFolders wkf;

            if (Enum.TryParse(Name, out wkf))
            {
                ret = true;
            }

            return ret;
        }

        public bool MatchName(String folderName)
        {
            Boolean ret = false;

            // Null or empty candidates never match; otherwise an exact match ignoring case is
            // tried before StringUtils.MatchRegex.
            if (!String.IsNullOrEmpty(folderName))
            {
                if (string.Compare(folderName, Name, true) == 0)
                {
                    ret = true;
                }
                else
                {
                    ret = StringUtils.MatchRegex(Name, folderName, true);
                }
            }

            return ret;
        }

    }
}
