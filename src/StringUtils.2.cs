using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Belveza.Azure.Graph
{
    public static class StringUtils
    {
        public static string BuildGraphFilter(IList<string> filterList)
        {
            if (filterList == null || filterList.Count ==0)
                return string.Empty;
            if (filterList.Count == 1)
                return filterList[0];
            List<string> mailFilter = new List<string>();
            foreach (string i in filterList)
            {
                if (!i.StartsWith("("))
                    mailFilter.Add("(" + i +")");
                else
                    mailFilter.Add(i);
            }
            return String.Join(" and ",mailFilter.ToArray());
        }
        public static bool MatchRegex(string possibleRegex, string compare, bool ignoreCase=true)
        {
            bool ret = false;
            try
            {
                RegexOptions rr = RegexOptions.None;
                if (ignoreCase)
                    rr |= RegexOptions.IgnoreCase;
                Regex r = new Regex(possibleRegex, rr);
                ret = r.IsMatch(compare);
            }
            catch (Exception)
            {
            }
            return ret;
        }

        //https://learn.microsoft.com/en-us/graph/api/message-list?view=graph-rest-1.0&tabs=cs#filtering-and-search-preview-option

        public static string DateToGraph(DateTime? dat=null)
        {
            if (!dat.HasValue)
                dat = DateTime.Now;
            return dat.Value.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }
    }
}
