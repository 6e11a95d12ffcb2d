using Sfs2X.Entities;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MatchTests : GameTest
	{
		public MatchTests(GameFixture fixture) : base(fixture) { }

		[Fact]
		public void ContinueWithAnOwnedPlaneJoinsTheGameRoomAndStartsTheMatch()
		{
			Menu menu = Scenes.MenuScene();
			Flight f = Flight.Build(Flight.Match, "multiplayer");
			AirplaneSelectionMenu hangar = Scenes.EnterHangar(menu, "Biggles", "camel");
			Assert.True(menu.Live == null);

			// Plane 7 is not his: Continue is refused.
			hangar.NextButton();
			Assert.Equal(7, hangar.airplane.idaviones);
			hangar.ContinueButtonPressed();
			Assert.Equal(LanguageScript.Instance.getLanguage("NotAllowedPlane"), hangar.alert.lbAlert.Text);
			hangar.alert.OkPressed();

			hangar.PrevButton();
			hangar.ContinueButtonPressed();
			Assert.True(Scenes.Wait(() => GameObject.Find("airplane") != null));
			Room game = Fixture.SmartFox.FindRoom("Dogfight");
			User biggles = game.UserList.Find(u => u.Name == "Biggles");
			Assert.Equal("0", biggles.GetVariable("plane").GetStringValue());
			Assert.Equal("a", biggles.GetVariable("type").GetStringValue());
			Assert.True(SmartFoxManager.IsMultiplayer);

			// The scene switches the match on once the plane has started.
			Flight.Live(f);
			Engine.Frame();
			f.match.gameObject.SetActive(true);
			Assert.True(Scenes.Wait(() => f.missions.loadingText.enabled == false));
			Assert.Equal(GameTypeEnum.BombHangar, SmartFoxManager.gameType);
			Assert.True(f.plane.movingCharacter is MovingCharacterAirplane);
		}
	}
}
