using System;

namespace Tobii.InteractionLib
{
    /// <summary>
    ///  Class used to create an instance of IInteractonLib.
    /// </summary>
    public static class InteractionLibFactory
    {
        /// <summary>
        /// Create an instance of IInteractonLib without any logging callback nor adaptor.
        /// </summary>
        /// <param name="fieldOfUse">Determine the frequency of tobii device.</param>       
        /// <returns>IInteractionLib instance.</returns>
        public static IInteractionLib CreateInteractionLib(FieldOfUse fieldOfUse)
        {
            // The instance is built with no logger and no adapter, so device data comes only
            // through the library's own path.
            return new InteractionLibImpl(fieldOfUse);
        }

        /// <summary>
        /// Create an instance of IInteractonLib using log callback  without any adaptor.
        /// </summary>
        /// <param name="fieldOfUse">Determine the frequency of tobii device.</param>   
        /// <param name="logger"> Log callback to output logs from interaction library</param>
        /// <param name="level"> Log level.</param>
        /// <returns>IInteractionLib instance.</returns>
        public static IInteractionLib CreateInteractionLib(FieldOfUse fieldOfUse, LoggerCallback logger, LoggingLevel level)
        {
             // The logger callback is handed to native code, so the caller's delegate must stay
             // referenced for as long as the instance can log.
             return new InteractionLibImpl(fieldOfUse, logger, level);
        }

        /// <summary>
        /// Create an instance of IInteractonLib using  adaptor functions to work with external devices.
        /// </summary>
        /// <param name="fieldOfUse">Determine the frequency of tobii device.</param>    
        /// <param name="adapterFunctions"> Function pointers to functions used by IL to get gazedata and head data.</param>
        /// <returns>IInteractionLib instance.</returns>
        public static IInteractionLib CreateInteractionLib(FieldOfUse fieldOfUse, IntPtr adapterFunctions)
        {
            // The adapter pointer is passed through unchanged; it must point to a function table
            // the native library can read for the instance's lifetime.
            return new InteractionLibImpl( fieldOfUse, adapterFunctions);
        }

        /// <summary>
        /// Create an instance of IInteractonLib using logger callback  and adaptor functions to work with external devices.
        /// </summary>
        /// <param name="fieldOfUse">Determine the frequency of tobii device.</param>           
        /// <param name="logger"> Function pointer to logging function callbacks used to log internal information.</param>
        /// <param name="level"> Log message level for the provided log callback.</param>
        /// <param name="adapterFunctions"> Function pointers to functions used by IL to get gazedata and head data.</param>
        /// <returns>IInteractionLib instance.</returns>
        public static IInteractionLib CreateInteractionLib(FieldOfUse fieldOfUse, LoggerCallback logger, LoggingLevel level, IntPtr adapterFunctions)
        {
            // Combines both options; the same lifetime rules apply to the logger delegate and the
            // adapter table.
            return new InteractionLibImpl(fieldOfUse, logger, level, adapterFunctions);
        }

   }
}
