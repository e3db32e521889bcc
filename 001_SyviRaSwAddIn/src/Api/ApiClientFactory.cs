/*
 * Builds Refit clients for the add-in's REST interfaces, each on a new HttpClient. The base
 * address and optional bearer token are read from the shared SessionStore each time a client is
 * made. So clients made after the token changes carry the new value, while clients made earlier
 * keep the value they were built with.
 */
using Refit;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace SyviRa.SwAddIn.Api
{
    internal sealed class ApiClientFactory
    {
        private readonly SessionStore _session;

        public ApiClientFactory(SessionStore session)
        {
            _session = session;
        }

        /// <summary>
        /// A BaseUrl that is not a valid absolute URI makes the Uri constructor throw. A null or
        /// empty token leaves the Authorization header unset.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            var client = new HttpClient
            {
                BaseAddress = new Uri(_session.BaseUrl),
                Timeout = TimeSpan.FromSeconds(30),
            };

            if (!string.IsNullOrEmpty(_session.Token))
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                    "Bearer", _session.Token);
            }

            return client;
        }

        public ICapturesApi Captures()
        {
            return RestService.For<ICapturesApi>(CreateHttpClient());
        }

        public IAuthApi Auth()
        {
            return RestService.For<IAuthApi>(CreateHttpClient());
        }

        public IProjectsApi Projects()
        {
            return RestService.For<IProjectsApi>(CreateHttpClient());
        }

        public IGroupsApi Groups()
        {
            return RestService.For<IGroupsApi>(CreateHttpClient());
        }

        /// <summary>
        /// Returns a plain client with the same base address, 30-second timeout and header, for
        /// calls made without a Refit interface.
        /// </summary>
        public HttpClient ExportPreparationClient()
        {
            return CreateHttpClient();
        }
    }
}
