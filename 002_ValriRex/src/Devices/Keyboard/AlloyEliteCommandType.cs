/*
 * Byte command codes for this keyboard family. Where both exist, a Get code is its Set code plus
 * 128, the same value with bit 7 set (SetLEDColor 16, GetLEDColor 144).
 */
namespace ValriRex.Devices.Keyboard
{
    /*
     *  Alloy origins core
     *  
     *  Alloy fps & Alloy origin & potbt & mechanical elite
     * 
     * 
     */
    public enum AlloyEliteCommandType : byte
    {

        SetDefault = 1,
        SetProfileInfo = 2,
        GetProfileInfo = 2 + 128,

        SetKeyMatrix = 3,
        GetKeyMatrix = 3 + 128,

        SetCurrentProfile = 4,

        SetKeyMacro = 5,
        GetKeyMacro = 5 + 128,

        SetAllLEDMode = 6,

        /// <summary>
        /// SetAPMode takes 22 though it is declared between 6 and 8.
        /// </summary>
        SetAPMode = 22,

        SetWaveOneColor = 8,

        /// <summary>
        /// This is 135 (7 + 128), and no Set member uses 7.
        /// </summary>
        GetKeyboardLayout = 7+128,


        SetLEDColor = 16,
        GetLEDColor = 16 + 128,

        SetLEDMa = 17,
        GetLEDMa = 17 + 128,


        SetAPData = 21,
        GetAPData = 21 + 128,


        SetLEDOff = 23


    }
}
