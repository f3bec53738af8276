// Stand-in for the GoogleMeasurementProtocol library (Measurement Protocol v1 client, not served
// on NuGet for net48): makes hits for one tracking id.
using System.Collections.Generic;
using GoogleMeasurementProtocol.Requests;

namespace GoogleMeasurementProtocol
{
    public class GoogleAnalyticsRequestFactory
    {
        private readonly string _trackingId;

        public GoogleAnalyticsRequestFactory(string trackingId)
        {
            _trackingId = trackingId;
        }

        /// <summary>
        /// hitType is the v1 "t" value, e.g. "event" or "screenview".
        /// </summary>
        public IGoogleAnalyticsRequest CreateRequest(string hitType)
        {
            return new GoogleAnalyticsRequest(_trackingId, hitType);
        }

        public IGoogleAnalyticsBatchRequest CreateBatchRequest(List<IGoogleAnalyticsRequest> requests)
        {
            return new GoogleAnalyticsBatchRequest(requests);
        }
    }
}
