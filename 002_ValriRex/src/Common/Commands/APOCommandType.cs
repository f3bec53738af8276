namespace ValriRex.Common.Commands
{
    /// <summary>
    /// To set command
    /// </summary>
    public enum APOCommandType
    {
        /// <summary>
        /// No command
        /// </summary>
        None = 0,

        /// <summary>
        /// Set the processing mode
        /// </summary>
        SetProcessingMode,
        /// <summary>
        /// Set the speaker gain
        /// </summary>
        SetSpeakerGain,
        /// <summary>
        /// Just enable/disable the DTS switch
        /// </summary>
        EnableDSP,
        /// <summary>
        /// Enable Virtual Surround
        /// </summary>
        EnableVirtualSurround,
        /// <summary>
        /// Enable EQ
        /// </summary>
        EnableEQ,
        /// <summary>
        /// Enable the environmental reverberation
        /// </summary>
        EnableEnvReverb,
        /// <summary>
        /// The environmental reverberation room size
        /// </summary>
        SetEnvReverbSize,
        /// <summary>
        /// The environmental reverberation volumne
        /// </summary>
        SetEnvReverbVolume,

        /// <summary>
        /// Set the input gain
        /// </summary>
        SetPlkInputGain,


        /// <summary>
        /// Every member takes its value from its position after None = 0. SetSpeakerAngle is 10,
        /// and GetProcessingMode after it is 11.
        /// </summary>
        SetSpeakerAngle,

        #region Get values

        /// <summary>
        /// Get the processing mode
        /// </summary>
        GetProcessingMode,

        /// <summary>
        /// SetEQBand below sits in the Get values region and still takes the next number, 13.
        /// </summary>
        GetSpeakerGain,

        /// <summary>
        /// Set an EQ band
        /// </summary>
        SetEQBand,

        /// <summary>
        /// Just enable/disable the DTS switch
        /// </summary>
        IsEnableDSP,

        /// <summary>
        /// Enable Virtual Surround
        /// </summary>
        IsEnableVirtualSurround,

        /// <summary>
        /// Enable EQ
        /// </summary>
        IsEnableEQ,

        IsEnableEnvReverb,

        GetEnvReverbSize,

        GetEnvReverbVolume,


        GetPlkInputGain,


        /// <summary>
        /// GetSpeakerAngle is 21 and LoadPropFile is 22. Inserting a member anywhere above
        /// renumbers everything after it.
        /// </summary>
        GetSpeakerAngle,


        /// <summary>
        /// Loads configuration from prop file.
        /// </summary>
        LoadPropFile,
        #endregion
    }

}
