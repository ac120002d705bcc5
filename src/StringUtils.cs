/*
 * Helpers used when querying Graph: one joins filter clauses with and, one tests a pattern without
 * throwing, one formats a date as filter text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Belveza.Azure.Graph
{
    /// <summary>
    /// Common utilies for Graph
    /// </summary>
    public static class StringUtils
    {

        /// <summary>
        /// Builds a valid graph filter, concatening several statements, so that each statement is always put into parantheses.
        /// </summary>
        /// <param name="filterList">Filter list</param>
        /// <returns>Returns an empty string if there are no statements provided or single statement if the list contains only one individual statement.</returns>
        public static string BuildGraphFilter(IList<string> filterList)
        {
            // Null and an empty list both give an empty string, meaning no filter.
            if (filterList == null || filterList.Count == 0)
            {
                // Empty
                return string.Empty;
            }
            else
            {
                if (filterList.Count == 1)
                {
                    // A single clause is returned unchanged, without added parentheses.
                    return filterList[0];
                }
                else
                {
                    List<string> filterItems = new List<string>();
                    foreach (string item in filterList)
                    {
                        // An item starting with "(" is taken as already wrapped; for example ["a
                        // eq 1", "(b eq 2)"] becomes "(a eq 1) and (b eq 2)".
                        if (!item.StartsWith("("))
                        {
                            filterItems.Add("(" + item + ")");
                        }
                        else
                        {
                            // Already formatted
                            filterItems.Add(item);
                        }
                    }
                    // Wrapping each clause keeps an or inside one clause from binding across the
                    // and.
                    return string.Join(" and ", filterItems.ToArray());
                }
            }
        }

        /// <summary>
        /// Regex match test
        /// </summary>
        /// <param name="possibleRegex">Possible regex string</param>
        /// <param name="compare">The item to compare</param>
        /// <param name="ignoreCase">If regex will be tested case insensitive</param>
        /// <returns></returns>
        public static bool MatchRegex(string possibleRegex, string compare, bool ignoreCase = true)
        {
            // Stays false when the pattern is invalid or an argument is null, because those throw
            // inside the try and are swallowed.
            bool result = false;

            try
            {
                RegexOptions options = RegexOptions.None;
                if (ignoreCase) options |= RegexOptions.IgnoreCase;
                // The pattern is not anchored, so a plain string such as "abc" matches anywhere in
                // the input, for example in "xabcx".
                Regex regex = new Regex(possibleRegex, options);
                result = regex.IsMatch(compare);
            }
            catch (Exception)
            {
                // Syntax error
            }

            return result;
        }

        //https://learn.microsoft.com/en-us/graph/api/message-list?view=graph-rest-1.0&tabs=cs#filtering-and-search-preview-option

        /// <summary>
        /// Formats a date accoring to Graph API
        /// </summary>
        /// <param name="dat">Date to format</param>
        /// <returns>String representation of the date</returns>
        public static string DateToGraph(DateTime? dat = null)
        {
            // With no argument the current time is used. Local and unspecified values are
            // converted to UTC, which the trailing Z names.
            if (!dat.HasValue) dat = DateTime.Now;
            return dat.Value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
        }

    }
}
