/*
 * Rewrites each outgoing request's query before passing it down the HTTP handler chain, renaming
 * double-underscore system property names to plain names.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PickingManager.Services
{
    public class SystemPropertiesHandler : DelegatingHandler
    {
        const string ODataSystemPropertiesOption = "__systemproperties=";

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uriBuilder = new UriBuilder(request.RequestUri);

            var query = uriBuilder.Query;
            // An empty query splits into one empty entry, which the later filter drops.
            var queryParams = query.TrimStart('?').Split('&').ToList();

            for (var i = 0; i < queryParams.Count; i++)
            {
                var queryParam = queryParams[i];
                // The __systemproperties= option keeps its original names; any other parameter has
                // the names replaced wherever they occur, so $orderby=__updatedAt desc becomes
                // $orderby=UpdatedAt desc.
                if (!queryParam.StartsWith(ODataSystemPropertiesOption, StringComparison.Ordinal))
                {
                    // rename system properties in query
                    queryParams[i] = queryParams[i]
                        .Replace("__createdAt", "CreatedAt")
                        .Replace("__updatedAt", "UpdatedAt")
                        .Replace("__version", "Version")
                        .Replace("__deleted", "Deleted");
                }
            }

            // Dropping empty entries avoids stray '&' separators.
            uriBuilder.Query = string.Join("&", queryParams.Where(p => p.Length > 0));
            request.RequestUri = uriBuilder.Uri;
            return await base.SendAsync(request, cancellationToken);
        }
    }
}
