/*
 * Holds a decimal level for each speaker position, plus a bias value and a zoom value.
 */
namespace ValriRex.Devices
{
    public class VirtualSurroundProfile
    {
        /// <summary>
        /// The parameters put right before left and rear before surround, unlike the property
        /// order. Each is assigned to the property of the same name, so callers must follow this
        /// order or pass by name.
        /// </summary>
        public VirtualSurroundProfile(decimal rightSpeaker, decimal leftSpeaker, decimal rearRightSpeaker, decimal rearLeftSpeaker, decimal surroundRightSpeaker, decimal surroundLeftSpeaker, decimal centerSpeaker, decimal biasSpeaker, decimal zoom)
        {
            LeftSpeaker = leftSpeaker;
            RightSpeaker = rightSpeaker;
            RearLeftSpeaker = rearLeftSpeaker;
            RearRightSpeaker = rearRightSpeaker;
            SurroundLeftSpeaker = surroundLeftSpeaker;
            SurroundRightSpeaker = surroundRightSpeaker;
            CenterSpeaker = centerSpeaker;
            BiasSpeaker = biasSpeaker;
            Zoom = zoom;
        }

        public decimal LeftSpeaker { get; set; }
        public decimal RightSpeaker { get; set; }
        public decimal RearLeftSpeaker { get; set; }
        public decimal RearRightSpeaker { get; set; }
        public decimal SurroundLeftSpeaker { get; set; }
        public decimal SurroundRightSpeaker { get; set; }
        public decimal CenterSpeaker { get; set; }
        public decimal BiasSpeaker { get; set; }
        public decimal Zoom { get; set; }
    }
}
