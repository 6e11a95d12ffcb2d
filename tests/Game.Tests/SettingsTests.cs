/*
 * Checks that a quality level chosen by calibration, together with shadow and water changes,
 * survives recreating QualityManager, and that LanguageScript resolves texts by key.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SettingsTests : GameTest
	{
		public SettingsTests(GameFixture fixture) : base(fixture) { }

		[Fact]
		public void CalibratedLevelAndItsChangesSurviveARestart()
		{
			// The test starts from an uncalibrated state.
			Assert.False(QualityManager.Instance.isCalibrated());
			QualityManager.Instance.qualityLevel = QualityManager.Six;
			QualityManager.Instance.SetShadow(false);
			QualityManager.Instance.SetDetailedWater(false);
			// The preset itself is not changed by the settings.
			Assert.Equal(QualityManager.ShadowType.Hard, QualityManager.Six.shadows);

			// Destroying the singleton's object makes the next Instance a fresh manager that reads
			// the saved level. It keeps the preset's sky and trees but has shadows and water
			// turned off.
			Object.DestroyImmediate(QualityManager.Instance.gameObject);
			QualityManager.Level level = QualityManager.Instance.qualityLevel;
			Assert.True(QualityManager.Instance.isCalibrated());
			Assert.Equal(QualityManager.SkyType.Huge, level.sky);
			Assert.Equal(QualityManager.ShadowType.OFF, level.shadows);
			Assert.Equal(QualityManager.WaterType.OFF, level.detailedWater);
			Assert.True(level.trees);
		}

		[Fact]
		public void TextsComeFromTheLanguageFileAndUnknownKeysStayAsTheyAre()
		{
			Assert.Equal("en", LanguageScript.Instance.defaultLanguage);
			Assert.Equal("You were brought down by ", LanguageScript.Instance.getLanguage("BroughtDownBy"));
			// A missing key is returned unchanged.
			Assert.Equal("NoSuchKey", LanguageScript.Instance.getLanguage("NoSuchKey"));
		}
	}
}
