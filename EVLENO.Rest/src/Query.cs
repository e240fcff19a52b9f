/*
 * Builds a URL query string from the properties that ObjectHelper.GetProperties reports for this
 * Query, raising a Limit below 1 to DefaultLimit first. Each non-null property becomes a
 * lowercased key with an escaped value, and floating-point and decimal values use the invariant
 * culture.
 */
using System.Net.Http;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using System;
using EVLENO;

namespace EVLENO.Rest
{
    public class Query
    {
        /// <summary>
        /// Shared and mutable, so changing it affects every later ToQueryString call whose Limit is
        /// below 1.
        /// </summary>
        public static int DefaultLimit = 25;

        public Query()
        {
        }

        public int Limit { get; set; }

        /// <summary>
        /// Returns a ? delimited query string
        /// </summary>
        public string ToQueryString()
        {
            string delimiter = "?";
            string qryString = string.Empty;

            // The default is written back into Limit, so the instance keeps it after the call, and
            // negative values are replaced as well.
            if (Limit < 1)
                Limit = DefaultLimit;

            Dictionary<string, object> properties = ObjectHelper.GetProperties(this);

            foreach (KeyValuePair<string, object> property in properties)
            {
                if (property.Value == null)
                    continue;

                string propValue = string.Empty;

                // The invariant culture keeps a '.' separator, so 2.5 stays "2.5" rather than
                // "2,5" under a comma-decimal locale.
                if (property.Value is double)
                    propValue = ((double)property.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                else if (property.Value is float)
                    propValue = ((float)property.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                else if (property.Value is decimal)
                    propValue = ((decimal)property.Value).ToString(System.Globalization.CultureInfo.InvariantCulture);
                else
                    propValue = property.Value.ToString();

                // Values are URL-escaped; e.g. Limit 0 yields "?limit=25", and later pairs join
                // with "&".
                qryString += string.Format("{0}{1}={2}", delimiter, property.Key.ToLower(), Uri.EscapeDataString(propValue));

                delimiter = "&";
            }

            return qryString;
        }

    }

}
