// Stand-in for the Pololu USB servo controller library (Pololu.Usc, Pololu.UsbWrapper).
// A servo controller is a device: this replacement lists no connected controller, so the
// program reports the Pololu board as not connected. The members the program calls exist.
using System;
using System.Collections.Generic;

namespace Pololu.UsbWrapper
{
	/// <summary>One controller found on the USB bus.</summary>
	public class DeviceListItem
	{
	}
}

namespace Pololu.Usc
{
	using Pololu.UsbWrapper;

	/// <summary>State of one servo channel as the controller reports it.</summary>
	public struct ServoStatus
	{
		public ushort position;
	}

	/// <summary>A connection to one controller.</summary>
	public class Usc : IDisposable
	{
		public Usc(DeviceListItem deviceListItem)
		{
		}

		/// <summary>No controller is ever attached to this stand-in.</summary>
		public static List<DeviceListItem> getConnectedDevices()
		{
			return new List<DeviceListItem>();
		}

		public void setTarget(byte servo, ushort value)
		{
		}

		public void setSpeed(byte servo, ushort value)
		{
		}

		public void setAcceleration(byte servo, ushort value)
		{
		}

		public void getVariables(out ServoStatus[] servos)
		{
			servos = new ServoStatus[0];
		}

		public void Dispose()
		{
		}
	}
}
