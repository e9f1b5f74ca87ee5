/*
 * Delegate signature taking a sender and EventArgs, raised when speech completes.
 */
using System;

namespace PelteMex.Core;

public delegate void SpeechCompletedHandler(object sender, EventArgs e);
