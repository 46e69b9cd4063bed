/*
 * Helpers shared by the request handlers: JSON conversion of lists, array splitting, date parsing
 * with DateTime.MinValue meaning "no date", quoting of text for VFP commands, and sending Base64
 * replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using WebLogic;
namespace dataRequestModule
{
    class Utils
    {
        public static string getJSON<T>(List<T> list)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            return js.Serialize(list);
        }
        public static List<T> parseJSON<T>(string json)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();

            return js.Deserialize<List<T>>(json);
        }

        public static void Split<T>(T[] array, int index, out T[] first, out T[] second)
        {
            first = array.Take(index).ToArray();
            second = array.Skip(index).ToArray();
        }

        /// <summary>
        /// Parses with the current culture. Blank or unreadable text returns DateTime.MinValue,
        /// which isDateTimeNull detects.
        /// </summary>
        public static DateTime getDate(string dateString)
        {
            DateTime result;
            DateTime output = DateTime.MinValue;
            if (DateTime.TryParse(dateString, out result))
            {
                output = result;
            }

            return output;
        }

        public static bool isDateTimeNull(DateTime date)
        {
            return date.Equals(DateTime.MinValue);
        }

        public static bool isNullOrEmpty(string s)
        {
            return (s == null || s == string.Empty);
        }

        public static string vfpQuote(string s)
        {
            // Builds a VFP string literal by concatenation so embedded single quotes survive:
            // O'Neil becomes 'O'+CHR(39)+'Neil', and null becomes ''.
            return "'" + (s ?? "").Replace("'", "'+CHR(39)+'") + "'";
        }

        /// <summary>
        /// Each reply goes to standard output as one Base64 line.
        /// </summary>
        public static void encodeSend(string data)
        {
            Console.WriteLine(encode.b64encode(data));   
        }
    }
}
