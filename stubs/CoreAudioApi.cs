// Stand-in for CoreAudioApi, a wrapper of Windows' audio devices, which this machine lacks: a
// caller plugs endpoints in through MMDeviceEnumerator.PluggedIn, and each keeps the Mute set on it.
using System.Collections.Generic;

namespace CoreAudioApi
{
	public enum EDataFlow
	{
		eRender,
		eCapture
	}

	public enum EDeviceState
	{
		DEVICE_STATE_ACTIVE = 1,
		DEVICE_STATE_DISABLED = 2
	}

	public class AudioEndpointVolume
	{
		public bool Mute { get; set; }
	}

	public class MMDevice
	{
		internal EDataFlow DataFlow;
		internal EDeviceState State;

		public MMDevice(string friendlyName, EDataFlow dataFlow, EDeviceState state)
		{
			FriendlyName = friendlyName;
			DataFlow = dataFlow;
			State = state;
			AudioEndpointVolume = new AudioEndpointVolume();
		}

		public string FriendlyName { get; private set; }

		public AudioEndpointVolume AudioEndpointVolume { get; private set; }
	}

	public class MMDeviceCollection
	{
		private List<MMDevice> devices;

		internal MMDeviceCollection(List<MMDevice> devices)
		{
			this.devices = devices;
		}

		public int Count
		{
			get { return devices.Count; }
		}

		public MMDevice this[int index]
		{
			get { return devices[index]; }
		}
	}

	public class MMDeviceEnumerator
	{
		/// <summary>
		/// The endpoints plugged into this machine.
		/// </summary>
		public static List<MMDevice> PluggedIn = new List<MMDevice>();

		public MMDeviceCollection EnumerateAudioEndPoints(EDataFlow dataFlow, EDeviceState state)
		{
			return new MMDeviceCollection(PluggedIn.FindAll(d => d.DataFlow == dataFlow && d.State == state));
		}
	}
}
