/*
 * Tests the managed wrapper over the native interaction library. It covers creation through each
 * factory overload, mapping normalized gaze to display units, and interactor updates inside
 * Begin/Commit transactions with the focus events they produce. It also covers the gaze, origin,
 * head pose and presence streams, waiting for a device, and how failures surface. Each test first
 * sets a gaze path through a native export and then drives it with Update calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Tobii.InteractionLib;
using Xunit;

namespace Embedded.Tests.TobiiInteractionLib
{
	// Runs over the stand-in device library (stubs/TobiiInteractionLibC): it plays the gaze path set
	// here, in normalized coordinates of the first display area, one point per update.
	public class InteractionLibTests
	{
		/// <summary>
		/// Takes x and y interleaved in one array, together with the number of points. A null array
		/// with count 0 leaves no device available, as the waiting test shows.
		/// </summary>
		[DllImport("tobii_interaction_lib_c", CallingConvention = CallingConvention.Cdecl)]
		private static extern void IL_StandIn_SetGazePath(float[] xy, int count);

		private static void SetGazePath(params (float x, float y)[] points)
		{
			var xy = new float[points.Length * 2];
			// Flattens the tuples into x, y pairs, so (0.1, 0.5), (0.625, 0.5) becomes [0.1, 0.5,
			// 0.625, 0.5] with count 2.
			for (int i = 0; i < points.Length; i++) (xy[2 * i], xy[2 * i + 1]) = points[i];
			IL_StandIn_SetGazePath(xy, points.Length);
		}

		// A 400 x 100 display; interactor 1 at x 0..100, interactor 2 at x 200..300.
		private static IInteractionLib CreateWithTwoInteractors(List<(ulong, bool)> focus)
		{
			var lib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive);
			Assert.Equal(Result.Ok, lib.CoordinateTransformAddOrUpdateDisplayArea(400, 100));
			// Each focus change is recorded as the interactor id and whether that interactor
			// gained focus.
			lib.GazeFocusEvent += e => focus.Add((e.interactorId, e.hasFocus));
			// Interactors can only be added between BeginInteractorUpdates and
			// CommitInteractorUpdates. Outside that window, AddOrUpdateInteractor returns
			// ErrorNotInTransaction.
			Assert.Equal(Result.Ok, lib.BeginInteractorUpdates());
			Assert.Equal(Result.Ok, lib.AddOrUpdateInteractor(1, new Rectangle(0, 0, 100, 100), 0));
			Assert.Equal(Result.Ok, lib.AddOrUpdateInteractor(2, new Rectangle(200, 0, 100, 100), 0));
			Assert.Equal(Result.Ok, lib.CommitInteractorUpdates());
			return lib;
		}

		[Fact]
		public void EachOverloadMapsTheGazeThroughItsDisplayAreaAndOriginOffset()
		{
			SetGazePath((0.5f, 0.5f));
			var log = new List<string>();
			LoggerCallback logger = (level, text) => log.Add(text);
			// All four overloads, with and without a logger and with an IntPtr.Zero argument, must
			// give the same mapping.
			var libs = new[]
			{
				InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive),
				InteractionLibFactory.CreateInteractionLib(FieldOfUse.Analytical, logger, LoggingLevel.Info),
				InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive, IntPtr.Zero),
				InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive, logger, LoggingLevel.Info, IntPtr.Zero),
			};
			foreach (var lib in libs)
			{
				// 800 x 200 user units over 400 x 100 virtual ones at x 1000, whose origin is moved to x 1000
				Assert.Equal(Result.Ok, lib.CoordinateTransformAddOrUpdateDisplayArea(800, 200, 400, 100, 1000, 0, "display"));
				Assert.Equal(Result.Ok, lib.CoordinateTransformSetOriginOffset(1000, 0));
				var points = new List<GazePointData>();
				// Each instance gets its own handler and list, so points[0] is the single point
				// from this instance's Update.
				lib.GazePointDataEvent += p => points.Add(p);
				Assert.Equal(Result.Ok, lib.Update());
				// The centre point 0.5, 0.5 of 800 x 200 user units maps to 400, 100.
				Assert.Equal((Validity.Valid, 400f, 100f), (points[0].validity, points[0].x, points[0].y));
				lib.Dispose();
			}
			// The logger given to two of the overloads receives a message at Info level when the
			// device connects.
			Assert.Contains(log, text => text.Contains("device connected"));
			// Keeps the logger delegate reachable until every instance that was given it has been
			// disposed.
			GC.KeepAlive(logger);
		}

		[Fact]
		public void GazeCrossingTheInteractorsMovesTheFocusFromTheFirstToTheSecond()
		{
			// On the 400 wide display, x 0.1 is 40, inside interactor 1. x 0.375 is 150, between
			// the two, so focus is lost. x 0.625 is 250, inside interactor 2.
			SetGazePath((0.1f, 0.5f), (0.375f, 0.5f), (0.625f, 0.5f));
			var focus = new List<(ulong, bool)>();
			using var lib = CreateWithTwoInteractors(focus);
			// A fourth Update, after the three points, adds no focus event.
			for (int i = 0; i < 4; i++) Assert.Equal(Result.Ok, lib.Update());
			Assert.Equal(new List<(ulong, bool)> { (1, true), (1, false), (2, true) }, focus);
		}

		[Fact]
		public void TheStreamsFollowTheUserLookingAwayAndPresenceChangesOnce()
		{
			// NaN coordinates make every stream report invalid data from the second update on.
			SetGazePath((0.5f, 0.5f), (float.NaN, float.NaN), (float.NaN, float.NaN));
			using var lib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive);
			lib.CoordinateTransformAddOrUpdateDisplayArea(400, 100);
			lib.CoordinateTransformSetDisplayDensity(4, 4);
			var points = new List<GazePointData>();
			var origins = new List<GazeOriginData>();
			var poses = new List<HeadPoseData>();
			var presence = new List<Presence>();
			lib.GazePointDataEvent += p => points.Add(p);
			lib.GazeOriginDataEvent += o => origins.Add(o);
			lib.HeadPoseDataEvent += h => poses.Add(h);
			lib.PresenceDataEvent += p => presence.Add(p.presence);
			for (int i = 0; i < 3; i++) lib.Update();

			// Presence is reported only when it changes, so Present and Away appear once each even
			// though two updates are away.
			Assert.Equal(new[] { Presence.Present, Presence.Away }, presence);
			// The point 0.5, 0.5 on the 400 x 100 display maps to 200, 50.
			Assert.Equal((Validity.Valid, 200f, 50f), (points[0].validity, points[0].x, points[0].y));
			Assert.Equal(Validity.Invalid, points[1].validity);
			Assert.Equal((Validity.Valid, Validity.Invalid), (origins[0].leftValidity, origins[1].rightValidity));
			// Head pose index 2 comes from the third update, the second one with NaN input.
			Assert.Equal((Validity.Valid, Validity.Invalid), (poses[0].position_validity, poses[2].position_validity));
			Assert.True(points[0].timestamp_us < points[1].timestamp_us);
		}

		[Fact]
		public void TheLoopWaitsForTheDeviceThenUpdatesAndReportsTheCapabilityChange()
		{
			// With an empty path no device is available yet, so WaitAndUpdate returns a warning
			// and the capability stays Unknown.
			IL_StandIn_SetGazePath(null, 0);
			using var lib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive);
			lib.CoordinateTransformAddOrUpdateDisplayArea(400, 100);
			int changes = 0;
			lib.DataStreamCapabilitiesChangedEvent += () => changes++;
			Assert.Equal(Result.WarningNoDeviceAvailable, lib.WaitAndUpdate(20));
			Assert.Equal(Result.Ok, lib.GetDataStreamCapability(StreamType.GazePointData, out var before));
			Assert.Equal(Capability.Unknown, before);

			SetGazePath((0.1f, 0.5f), (0.625f, 0.5f));
			// Once the path is set the device connects, and the capabilities-changed event fires
			// exactly once.
			Assert.Equal(Result.Ok, lib.WaitForDeviceConnection());
			Assert.Equal(1, changes);
			var points = new List<GazePointData>();
			lib.GazePointDataEvent += p => points.Add(p);
			lib.GetDataStreamCapability(StreamType.GazePointData, out var subscribed);
			lib.GetDataStreamCapability(StreamType.PresenceData, out var available);
			// The gaze stream, which has a handler, is Enabled. The presence stream, with no
			// handler, is only Available.
			Assert.Equal((Capability.Enabled, Capability.Available), (subscribed, available));

			Assert.Equal(Result.Ok, lib.WaitAndUpdate(20));
			Assert.Equal(Result.Ok, lib.WaitForDeviceDataAvailable());
			Assert.Equal(Result.Ok, lib.Update());
			// WaitAndUpdate and Update each deliver one point, 0.1 and 0.625 of 400.
			// WaitForDeviceDataAvailable delivers none.
			Assert.Equal(new[] { 40f, 250f }, points.ConvertAll(p => p.x));
		}

		[Fact]
		public void FailingNativeResultsBecomeExceptionsOrComeBack()
		{
			// The factory turns a failing result into an IL_Exception that carries the Result
			// code, while the instance methods below return the code instead.
			var error = Assert.Throws<IL_Exception>(() => InteractionLibFactory.CreateInteractionLib(default(FieldOfUse)));
			Assert.Equal(Result.ErrorInvalidParamValue, error.ResultCode);

			var lib = InteractionLibFactory.CreateInteractionLib(FieldOfUse.Interactive);
			// Adding an interactor outside a transaction fails, a second Begin only warns, and
			// setting bounds for an id never added fails.
			Assert.Equal(Result.ErrorNotInTransaction, lib.AddOrUpdateInteractor(1, new Rectangle(0, 0, 1, 1), 0));
			lib.BeginInteractorUpdates();
			Assert.Equal(Result.WarningAlreadyInTransaction, lib.BeginInteractorUpdates());
			Assert.Equal(Result.ErrorUnknownInteractorId, lib.UpdateInteractorBounds(9, new Rectangle(0, 0, 1, 1)));

			lib.Dispose();
			// After Dispose, subscribing to an event throws, while Update returns the error code.
			error = Assert.Throws<IL_Exception>(() => lib.GazeFocusEvent += _ => { });
			Assert.Equal(Result.ErrorInvalidParamValue, error.ResultCode);
			Assert.Equal(Result.ErrorInvalidParamValue, lib.Update());
		}
	}
}
