namespace Briteza.Tts.Nuance.Interop
{
    /// <summary>
    /// Parameters set on a voice through SetParam.
    /// </summary>
    public enum VE_PARAMID : uint
    {
        VE_PARAM_VOICE,
        VE_PARAM_SPEECHRATE,
        VE_PARAM_MARKER_MODE,
    }

    /// <summary>
    /// Format of the text given to ProcessText2Speech.
    /// </summary>
    public enum VE_TEXTFORMAT : uint
    {
        VE_NORM_TEXT,
    }

    /// <summary>
    /// Messages sent to the out-notify callback while text is processed.
    /// </summary>
    public enum VE_MSG : uint
    {
        VE_MSG_BEGINPROCESS,
        VE_MSG_ENDPROCESS,
        VE_MSG_OUTBUFREQ,
        VE_MSG_OUTBUFDONE,
        VE_MSG_STOP,
    }

    /// <summary>
    /// Kind of a mark in the mark list of an output block.
    /// </summary>
    public enum VE_MARKTYPE : uint
    {
        VE_MRK_WORD,
    }
}
