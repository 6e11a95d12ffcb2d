// Stand-in for Unity's VR device query (UnityEngine.VR): no headset is present unless a host sets one.
namespace UnityEngine.VR
{
	public static class VRDevice { public static bool isPresent; }
}
// The scripts import UnityEngine.UI without using any of its types; this holds the namespace.
namespace UnityEngine.UI
{
	internal static class Namespace { }
}
