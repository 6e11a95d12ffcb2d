using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class FlightTests : GameTest
	{
		public FlightTests(GameFixture fixture) : base(fixture) { }

		static void Hold(string axis, float value, float seconds)
		{
			Input.SetAxis(axis, value);
			Scenes.Wait(() => false, seconds);
			Input.SetAxis(axis, 0);
		}

		[Fact]
		public void ThePlaneStandsOnTheRunwayTakesOffClimbsTurnsAndLandsOnItsBrakes()
		{
			SmartFoxManager.Instance.displayScreenJoystick = false;
			Flight f = Flight.Build();
			Assert.True(Scenes.Wait(() => f.Character != null, 1));
			Scenes.Wait(() => false, 3);
			Vector3 start = f.plane.transform.position;
			Assert.True(f.plane.isAirplaneGrounded());
			Assert.True(f.Body.velocity.magnitude < 1);

			Input.SetAxis("Throttle", 1);
			Assert.True(Scenes.Wait(() => f.plane.transform.position.y > start.y + 10, 20));
			Assert.False(f.plane.isAirplaneGrounded());
			Assert.True(f.plane.transform.position.z - start.z > 100);
			Assert.NotEqual(Quaternion.identity, f.Character.speedText.transform.localRotation);
			Assert.NotEqual(Quaternion.identity, f.Character.heightText.transform.localRotation);
			float climb = f.Body.velocity.y;
			Hold("Vertical", -1, 0.3f);
			Assert.True(f.Body.velocity.y > climb + 5);
			Hold("Horizontal", 1, 0.3f);
			Hold("Horizontal", -1, 0.3f);
			Scenes.Wait(() => false, 2);
			Assert.InRange(f.plane.transform.eulerAngles.y, 1, 90);

			Input.SetAxis("Throttle", -1);
			Assert.True(Scenes.Wait(() => f.plane.isAirplaneGrounded(), 60));
			Input.SetKey("x", true);
			Assert.True(Scenes.Wait(() => new Vector2(f.Body.velocity.x, f.Body.velocity.z).magnitude < 0.1f, 5));
			Input.SetKey("x", false);
			Input.SetAxis("Throttle", 0);
			Assert.False(f.Character.isRealCrash());
		}
	}
}
