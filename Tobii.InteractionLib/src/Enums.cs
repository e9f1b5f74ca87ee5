/*
 * Defines the integer-valued enums passed to and from native code. Result splits on sign: negative
 * codes are errors, zero is success and positive codes are warnings. The implementation compares
 * results only against Ok, so a warning also counts as failure wherever it throws.
 */
namespace Tobii.InteractionLib
{
    /// <summary>
    /// Tobii error codes.
    /// </summary>
    public enum Result
    {
        // Generic errors.
        ErrorUnknown = -1000,
        ErrorStreamTypeNotAvailable = -999,
        ErrorNotInTransaction = -998,
        ErrorUnknownInteractorId = -997,
        ErrorUnknownWeightDistributionId = -996,
        ErrorCustomWeightDistributionInUse = -995,
        ErrorInvalidParamValue = -994,
        ErrorNoAdapterSet = -993,
        AllocationFailed = -992,

        /// <summary>
        /// OK below is an alias with the same value 0, so the two names compare equal and a switch
        /// cannot list both as separate cases.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Same value as Ok, under the spelling the WPF binding uses.
        /// </summary>
        OK = Ok,

        // Generic warnings.
        WarningNotInTransaction = 1,
        WarningAlreadyInTransaction = 2,
        WarningUnknownInteractorId = 3,
        WarningUnknownWeightDistributionId = 4,
        WarningInsufficientInformationForCoordinateTransform = 5,
        WarningNoAdapterSet = 6,
        WarningNoDeviceAvailable = 7,
        WarningTimeout = 8
    }

    /// <summary>
    /// Also the argument type of GetDataStreamCapability, which reports availability for each of
    /// these streams.
    /// </summary>
    public enum StreamType
    {
        GazePointData = 0,
        GazeOriginData = 1,
        PresenceData = 2,
        HeadPoseData = 3,
        UnfilteredGazePointData = 4
    }

    public enum Presence
    {
        Unknown = 0,
        Away = 1,
        Present = 2
    }

    public enum Capability
    {
        Unknown = 0,
        Unavailable = 1,
        Available = 2,
        Enabled = 3
    }

    public enum LoggingLevel
    {
        Error = 0,
        Warn = 1,
        Info = 2,
        Debug = 3,
        Trace = 4
    }

    /// <summary>
    /// Starts at 1, so default(FieldOfUse), which is 0, names no member.
    /// </summary>
    public enum FieldOfUse
    {
        Interactive = 1,
        Analytical = 2
    }

    /// <summary>
    /// Apart from Flat (0), each member is a distinct bit, so members can be OR-ed without
    /// collision. The values 2048 through 8192 are unused before Occluder.
    /// </summary>
    public enum WeightDistributionType
    {
        Flat = 0,
        CenterWeighted = 1,
        LeftWeighted = 2,
        RightWeighted = 4,
        TopWeighted = 8,
        BottomWeighted = 16,
        TopLeftWeighted = 32,
        TopRightWeighted = 64,
        BottomLeftWeighted = 128,
        BottomRightWeighted = 256,
        HorizontalLineWeighted = 512,
        VerticalLineWeighted = 1024,
        Occluder = 16384
    }

    /// <summary>
    /// Invalid is 0, so a zero-initialized struct reports its values as invalid.
    /// </summary>
    public enum Validity
    {
        Invalid = 0,
        Valid = 1
    }
}
