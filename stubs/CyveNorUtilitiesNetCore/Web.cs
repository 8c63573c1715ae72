// Stand-in for the maker's utility library CyveNorUtilitiesNetCore, which no registry serves:
// only the extension method that SyreRa calls.
using System;
using System.Web;

namespace CyveNorUtilitiesNetCore.Web
{
    public static class UriBuilderExtensions
    {
        /// <summary>
        /// Sets name=value in the builder's query, keeping the other parameters and replacing one of
        /// the same name. The value is escaped.
        /// </summary>
        public static UriBuilder AddParameter(this UriBuilder uriBuilder, string name, string value)
        {
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query[name] = value;
            uriBuilder.Query = query.ToString();
            return uriBuilder;
        }
    }
}
