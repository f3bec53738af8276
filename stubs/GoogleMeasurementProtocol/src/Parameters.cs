// Stand-in for the GoogleMeasurementProtocol library (Measurement Protocol v1 client, not served
// on NuGet for net48): the hit parameters AnalyticsCenter adds, each with its v1 form field name.
using System.Globalization;

namespace GoogleMeasurementProtocol.Parameters
{
    public abstract class Parameter
    {
        protected Parameter(string value)
        {
            Value = value;
        }

        internal abstract string Name { get; }

        internal string Value { get; }
    }
}

namespace GoogleMeasurementProtocol.Parameters.AppTracking
{
    public class ApplicationName : Parameter
    {
        public ApplicationName(string value) : base(value) { }
        internal override string Name => "an";
    }

    public class ApplicationId : Parameter
    {
        public ApplicationId(string value) : base(value) { }
        internal override string Name => "aid";
    }

    public class ApplicationVersion : Parameter
    {
        public ApplicationVersion(string value) : base(value) { }
        internal override string Name => "av";
    }
}

namespace GoogleMeasurementProtocol.Parameters.ContentInformation
{
    public class ScreenName : Parameter
    {
        public ScreenName(string value) : base(value) { }
        internal override string Name => "cd";
    }
}

namespace GoogleMeasurementProtocol.Parameters.CustomDimensions
{
    public class CustomDimension : Parameter
    {
        public CustomDimension(string value, byte dimensionIndex) : base(value)
        {
            DimensionIndex = dimensionIndex;
        }

        public byte DimensionIndex { get; }

        internal override string Name => "cd" + DimensionIndex;
    }

    public class CustomMetric : Parameter
    {
        private readonly byte _metricIndex;

        public CustomMetric(decimal value, byte metricIndex) : base(value.ToString(CultureInfo.InvariantCulture))
        {
            _metricIndex = metricIndex;
        }

        internal override string Name => "cm" + _metricIndex;
    }
}

namespace GoogleMeasurementProtocol.Parameters.EventTracking
{
    public class EventCategory : Parameter
    {
        public EventCategory(string value) : base(value) { }
        internal override string Name => "ec";
    }

    public class EventAction : Parameter
    {
        public EventAction(string value) : base(value) { }
        internal override string Name => "ea";
    }

    public class EventLabel : Parameter
    {
        public EventLabel(string value) : base(value) { }
        internal override string Name => "el";
    }
}

namespace GoogleMeasurementProtocol.Parameters.General
{
    public class AnonymizeIp : Parameter
    {
        public AnonymizeIp(bool value) : base(value ? "1" : "0") { }
        internal override string Name => "aip";
    }
}

namespace GoogleMeasurementProtocol.Parameters.SystemInfo
{
    public class ScreenResolution : Parameter
    {
        public ScreenResolution(string value) : base(value) { }
        internal override string Name => "sr";
    }
}

namespace GoogleMeasurementProtocol.Parameters.User
{
    public class ClientId : Parameter
    {
        public ClientId(string value) : base(value) { }
        internal override string Name => "cid";
    }
}
