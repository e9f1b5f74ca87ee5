// Stand-in for the eye tracker maker's stream engine interop: the result and field-of-use values that the
// application reads or passes.
namespace StreamEngineInterop
{
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_INVALID_PARAMETER,
        TOBII_ERROR_CONNECTION_FAILED
    }

    public enum tobii_field_of_use_t
    {
        TOBII_FIELD_OF_USE_INTERACTIVE
    }
}
