/*
 * Data holder for mouse sensor settings: target profiles, snap and angle-tune switches with a tune
 * value, and a lift distance.
 */
using ValriRex.Common.Universls;
using System.Collections.Generic;

namespace ValriRex.Devices.Universals.Models
{
    public class MouseSensorPayload
    {
        public IList<int> ApplyProfiles { get; set; }
        public bool IsSnapEnable { get; set; }
        public AngleTunes TuneConfig { get; set; }
        public bool IsTuneEnable { get; set; }
        public LiftDistanceType LiftDistance { get; set; }
    }
}
