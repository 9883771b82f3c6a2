/*
 * Checks which endpoints MicMute changes, using endpoints placed in the static
 * MMDeviceEnumerator.PluggedIn list.
 */
using System;
using CoreAudioApi;
using CoreAudioMuteMicAPI;
using Xunit;

namespace Tests
{
	public class CoreAudioMuteMicAPITests
	{
		MMDevice PlugIn(string friendlyName, EDataFlow dataFlow, EDeviceState state)
		{
			MMDevice device = new MMDevice(friendlyName, dataFlow, state);
			MMDeviceEnumerator.PluggedIn.Add(device);
			return device;
		}

		/// <summary>
		/// xUnit builds a new instance for each test, so clearing the static list here starts every
		/// test with no endpoints.
		/// </summary>
		public CoreAudioMuteMicAPITests()
		{
			MMDeviceEnumerator.PluggedIn.Clear();
		}

		[Fact]
		public void SetMuteReachesOnlyTheActiveCaptureMicrophone()
		{
			// The upper-case name still counts as the microphone. The array, the render endpoint
			// and the disabled endpoint must all stay unmuted.
			MMDevice microphone = PlugIn("MICROPHONE", EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE);
			MMDevice[] others = {
				PlugIn("Microphone Array", EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE),
				PlugIn("Microphone", EDataFlow.eRender, EDeviceState.DEVICE_STATE_ACTIVE),
				PlugIn("Microphone", EDataFlow.eCapture, EDeviceState.DEVICE_STATE_DISABLED)
			};
			MicMute micMute = new MicMute();

			micMute.SetMute(true);
			Assert.True(microphone.AudioEndpointVolume.Mute);
			Assert.All(others, d => Assert.False(d.AudioEndpointVolume.Mute));

			micMute.SetMute(false);
			Assert.False(microphone.AudioEndpointVolume.Mute);
		}

		[Fact]
		public void WithoutAMicrophoneTheConstructorThrows()
		{
			// A Microphone Array on its own doesn't count as a microphone.
			PlugIn("Microphone Array", EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE);
			Assert.Throws<InvalidOperationException>(() => new MicMute());
		}
	}
}
