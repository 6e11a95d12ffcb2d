/*
 * Checks that SmartFoxManager logs in against the fixture's server, remembers a server only once
 * connected, and maps plane ids to sides and catalogue positions.
 */
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SmartFoxManagerTests : GameTest
	{
		public SmartFoxManagerTests(GameFixture fixture) : base(fixture) { }

		[Fact]
		public void ConnectingLogsInAndJoinsTheLobbyAndANewServerIsRemembered()
		{
			SmartFoxManager.Instance.gamePlayer = "Biggles";
			SmartFoxManager.Instance.password = "camel";
			SmartFoxManager.Instance.ConnectionIP = "127.0.0.1";
			// connectMe returns null, and the login goes on over later frames. The test runs up to
			// 10 frames until the user appears in the fixture's lobby.
			Assert.Null(SmartFoxManager.Instance.connectMe());
			Assert.True(Engine.RunUntil(() => Fixture.SmartFox.Lobby.UserList.Exists(u => u.Name == "Biggles"), 10));
			Assert.True(SmartFoxManager.IsConnected());
			Assert.False(SmartFoxManager.IsMultiplayer);
			Assert.Equal("127.0.0.1", PlayerPrefs.GetString("serverip"));
			Assert.Equal("Biggles", PlayerPrefs.GetString("username"));

			// Where no server runs, the connection fails and nothing is remembered.
			PlayerPrefs.DeleteAll();
			SmartFoxManager.Instance.ConnectionIP = "127.0.0.1:1";
			Assert.Null(SmartFoxManager.Instance.connectMe());
			// A condition that is never true just advances five frames.
			Engine.RunUntil(() => false, 5);
			Assert.False(SmartFoxManager.IsConnected());
			Assert.False(PlayerPrefs.HasKey("serverip"));
		}

		[Fact]
		public void PlanesBelongToTheirSideAndTheCatalogueIsSearchedById()
		{
			SmartFoxManager.airplaneIndex = AirplaneType.SopwithCamel;
			Assert.Equal(0, SmartFoxManager.getAirplaneTeam());
			Assert.Equal(0, SmartFoxManager.getAirplaneTeam((AirplaneType)0));
			Assert.Equal(1, SmartFoxManager.getAirplaneTeam(AirplaneType.FokkerDR1));
			Assert.Equal(1, SmartFoxManager.getAirplaneTeam(AirplaneType.AlbatrosD3));

			SmartFoxManager.planes = new[] { 0, 3, 41 };
			SmartFoxManager.tanks = new[] { 100 };
			// The index is the id's position in planes: 41 is at position 2, and 9 is absent, so
			// the result is -1.
			Assert.Equal(2, SmartFoxManager.findAirplaneIndex(41));
			Assert.Equal(-1, SmartFoxManager.findAirplaneIndex(9));
			Assert.Equal(0, SmartFoxManager.findTankIndex(100));

			SFSObject camel = new SFSObject();
			camel.PutInt("speed", 120);
			camel.PutInt("bomb", 4);
			SFSArray characteristics = new SFSArray();
			characteristics.AddSFSObject(new SFSObject());
			characteristics.AddSFSObject(new SFSObject());
			characteristics.AddSFSObject(camel);
			SmartFoxManager.airplaneCharacteristics = characteristics;
			// The characteristics are looked up by that position. Id 41 is at position 2, the
			// third entry, which holds speed 120 and bomb 4.
			Assert.Equal(120f, SmartFoxManager.getMaxAirplaneSpeed(41));
			Assert.Equal(4, SmartFoxManager.getMaxAirplaneBomb(41));
		}
	}
}
