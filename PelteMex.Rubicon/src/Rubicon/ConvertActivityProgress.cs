/*
 * An immutable progress report for an activity conversion, holding a percentage, a message key and
 * that message's parameters, all set once in the constructor. The parameter dictionary is kept as
 * the same instance that was passed in.
 */
using System.Collections.Generic;

namespace PelteMex.Rubicon.Rubicon
{
    public class ConvertActivityProgress
    {
        public float Percentage { get; }
        public string MessageKey { get; }
        public Dictionary<string, string> MessageParams { get; }

        public ConvertActivityProgress(float percentage, string messageKey, Dictionary<string, string> messageParams) {
            Percentage = percentage;
            MessageKey = messageKey;
            MessageParams = messageParams;
        }
    }
}
