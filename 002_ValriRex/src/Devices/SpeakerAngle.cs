/*
 * Holds one integer per speaker position plus a bias value, all settable after construction. The
 * constructor's parameter list puts each right-side position before its left-side partner and
 * surround before rear, unlike the order of the properties.
 */
namespace ValriRex.Devices
{
    public class SpeakerAngle
    {
        public int LeftSpeaker { get; set; }
        public int RightSpeaker { get; set; }
        public int RearLeftSpeaker { get; set; }
        public int RearRightSpeaker { get; set; }
        public int SurroundLeftSpeaker { get; set; }
        public int SurroundRightSpeaker { get; set; }
        public int CenterSpeaker { get; set; }
        public int BiasSpeaker { get; set; }

        public SpeakerAngle(int rightSpeaker, int leftSpeaker, int surroundRightSpeaker, int surroundLeftSpeaker,int rearRightSpeaker, int rearLeftSpeaker, int centerSpeaker, int biasSpeaker)
        {
            LeftSpeaker = rightSpeaker;
            RightSpeaker = leftSpeaker;
            RearLeftSpeaker = rearRightSpeaker;
            RearRightSpeaker = rearLeftSpeaker;
            SurroundLeftSpeaker = surroundRightSpeaker;
            SurroundRightSpeaker = surroundLeftSpeaker;
            CenterSpeaker = centerSpeaker;
            BiasSpeaker = biasSpeaker;
        }
    }
}
