/*
 * Finds an active capture endpoint named exactly "microphone" and lets callers mute or unmute it
 * through its endpoint volume.
 */
using System;
using CoreAudioApi;

namespace CoreAudioMuteMicAPI {
    public class MicMute {
        private MMDevice micDevice;

        public MicMute() {
            MMDeviceEnumerator DevEnum = new MMDeviceEnumerator();
            MMDeviceCollection DevCol = DevEnum.EnumerateAudioEndPoints(EDataFlow.eCapture, EDeviceState.DEVICE_STATE_ACTIVE);

            for (int i = 0; i < DevCol.Count; i++) {
                MMDevice dev = DevCol[i];
                // Matches the whole name without regard to case; with no break, the last matching
                // device wins.
                if (dev.FriendlyName.ToLower() == "microphone") {
                    micDevice = dev;
                }
            }
            // Construction fails rather than leaving micDevice null for SetMute.
            if (micDevice == null) {
                throw new InvalidOperationException("Microphone not found by MicMute Library!");
            }
        }

        public void SetMute(Boolean mute) {
            this.micDevice.AudioEndpointVolume.Mute = mute;
        }
    }
}
