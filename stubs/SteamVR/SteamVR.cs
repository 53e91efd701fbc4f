// Stand-in for the VR device plug-in (tracked object and controller input), written from the calls in src/.
using System.Collections.Generic;
using UnityEngine;

public class SteamVR_TrackedObject : MonoBehaviour
{
	public enum EIndex { None = -1, Hmd = 0, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8, Device9, Device10, Device11, Device12, Device13, Device14, Device15 }

	public EIndex index = EIndex.None;
}

public class SteamVR_Controller
{
	public static class ButtonMask
	{
		public const ulong Touchpad = 1UL;
	}

	// One device per index; the host sets what is held. Nothing is pressed unless set.
	public class Device
	{
		internal bool hairTrigger;
		internal ulong pressed;

		public bool GetHairTrigger() { return hairTrigger; }
		public bool GetPress(ulong buttonMask) { return (pressed & buttonMask) != 0; }
	}

	static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();

	public static Device Input(int deviceIndex)
	{
		if (!devices.TryGetValue(deviceIndex, out Device device)) {
			device = new Device();
			devices[deviceIndex] = device;
		}
		return device;
	}

	internal static void Reset()
	{
		devices.Clear();
	}
}
