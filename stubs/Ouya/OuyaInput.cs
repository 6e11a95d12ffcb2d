// Stand-in for the OUYA Everywhere input plugin: no OUYA controller is ever attached here.
public static class OuyaInput
{
	public static int controllerCount;

	public static void UpdateControllers() { controllerCount = 0; }
}
