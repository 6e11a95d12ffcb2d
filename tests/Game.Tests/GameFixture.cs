/*
 * One fixture, shared by the "Game" collection, starts the web server and the SmartFox server with
 * a shared GameState, and stops them once after all the tests. GameTest resets the per-test state
 * in its constructor: preferences, the connection, leftover SmartFoxManager objects and its static
 * fields, and the scene. Parallel runs are turned off for the assembly, so tests never share that
 * state at the same time.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Starts the server stand-ins once for all tests.</summary>
	public class GameFixture : IDisposable
	{
		public readonly Server.GameState State = new Server.GameState();
		public readonly Server.WebServer Web;
		public readonly Server.SmartFoxServer SmartFox;

		public GameFixture()
		{
			// The tests keep their preferences apart from the player's.
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-tests"));
			Web = new Server.WebServer(SmartFoxManager.parentUrl, State);
			SmartFox = new Server.SmartFoxServer("127.0.0.1", SmartFoxManager.defaultPort, State);
			Web.Start();
			SmartFox.Start();
		}

		/// <summary>
		/// SmartFox stops before the web server.
		/// </summary>
		public void Dispose() { SmartFox.Stop(); Web.Stop(); }
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture> { }

	/// <summary>Each test starts from cleared preferences and an empty scene.</summary>
	[Collection("Game")]
	public abstract class GameTest
	{
		protected readonly GameFixture Fixture;
		/// <summary>
		/// A static initializer runs before the first GameTest constructor, so this copy holds
		/// SmartFoxManager's static fields as they were before any test ran. Constants and readonly
		/// fields are left out because they cannot be set.
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<System.Reflection.FieldInfo, object> firstValues = typeof(SmartFoxManager)
			.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
			.Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));

		protected GameTest(GameFixture fixture)
		{
			Fixture = fixture;
			// Undoes any test that made the web server drop downloads.
			Fixture.Web.DropDownloads = false;
			PlayerPrefs.DeleteAll();
			// The connection is closed and any SmartFoxManager objects that survived the last
			// scene are destroyed before the statics are restored.
			if (SmartFoxManager.Connection != null) SmartFoxManager.Connection.Disconnect();
			foreach (SmartFoxManager kept in UnityEngine.Object.FindObjectsOfType<SmartFoxManager>()) UnityEngine.Object.DestroyImmediate(kept.gameObject);
			// A fresh session: SmartFoxManager's static state takes its first values again.
			foreach (var field in firstValues) field.Key.SetValue(null, field.Value);
			// The test scene is loaded afresh, and an earlier test's quit request is cleared.
			SceneManager.LoadScene("Test");
			Engine.QuitRequested = false;
		}
	}
}
