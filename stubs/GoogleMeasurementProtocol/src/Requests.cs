// Stand-in for the GoogleMeasurementProtocol library (Measurement Protocol v1 client, not served
// on NuGet for net48): hits are encoded as v1 form fields and posted to <endpoint>/collect, or
// newline-joined to <endpoint>/batch. The endpoint is the GA_ENDPOINT environment variable and
// must be a loopback address (e.g. http://127.0.0.1:8085); without one, a hit is only logged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GoogleMeasurementProtocol.Parameters;
using GoogleMeasurementProtocol.Parameters.User;

namespace GoogleMeasurementProtocol.Requests
{
    public interface IGoogleAnalyticsRequest
    {
        List<Parameter> Parameters { get; }

        Task PostAsync(ClientId clientId);
    }

    public interface IGoogleAnalyticsBatchRequest
    {
        Task PostAsync();
    }

    internal class GoogleAnalyticsRequest : IGoogleAnalyticsRequest
    {
        private readonly string _trackingId;
        private readonly string _hitType;

        public GoogleAnalyticsRequest(string trackingId, string hitType)
        {
            _trackingId = trackingId;
            _hitType = hitType;
        }

        public List<Parameter> Parameters { get; } = new List<Parameter>();

        public Task PostAsync(ClientId clientId)
        {
            return Endpoint.PostAsync("collect", Encode(clientId));
        }

        /// <summary>
        /// v=1, tid, t, then every parameter in order; clientId (when given) goes last.
        /// </summary>
        internal string Encode(ClientId clientId = null)
        {
            var fields = new List<Parameter>(Parameters);
            if (clientId != null)
            {
                fields.Add(clientId);
            }
            return "v=1&tid=" + Uri.EscapeDataString(_trackingId) + "&t=" + Uri.EscapeDataString(_hitType)
                + string.Concat(fields.Select(p => "&" + p.Name + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }
    }

    internal class GoogleAnalyticsBatchRequest : IGoogleAnalyticsBatchRequest
    {
        private readonly List<IGoogleAnalyticsRequest> _requests;

        public GoogleAnalyticsBatchRequest(List<IGoogleAnalyticsRequest> requests)
        {
            // The caller clears and refills its list after this call.
            _requests = new List<IGoogleAnalyticsRequest>(requests);
        }

        public Task PostAsync()
        {
            var body = string.Join("\n", _requests.OfType<GoogleAnalyticsRequest>().Select(r => r.Encode()));
            return Endpoint.PostAsync("batch", body);
        }
    }

    internal static class Endpoint
    {
        private static readonly HttpClient s_client = new HttpClient();

        public static async Task PostAsync(string path, string body)
        {
            var setting = Environment.GetEnvironmentVariable("GA_ENDPOINT");
            if (!Uri.TryCreate(setting ?? "", UriKind.Absolute, out var endpoint)
                || !IPAddress.TryParse(endpoint.Host, out var address) || !IPAddress.IsLoopback(address))
            {
                Console.WriteLine($"GA {path} (not sent, GA_ENDPOINT is not a loopback address): {body}");
                return;
            }

            var content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
            using (var response = await s_client.PostAsync(new Uri(endpoint, path), content).ConfigureAwait(false))
            {
                Console.WriteLine($"GA {path}: {(int)response.StatusCode}");
            }
        }
    }
}
