/*
 * Unit tests that call LabyrinthGame's static members and its button and particle systems
 * directly, with hand-set inputs. The constructor fills only the textures these tests touch, plus
 * every sound player slot. Because LabyrinthGame's state is static and carries over from test to
 * test, each test sets every field it reads before acting.
 */
using System;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Xunit;

namespace Labyrinth.Tests
{
	/// <summary>
	/// The rules the jobs rest on, called directly on the game's own classes.
	/// </summary>
	public class RuleTests
	{
		const int Button = (int)LabyrinthGame.TextureNames.kTexture_LevelButton;

		public RuleTests()
		{
			// Only the level button and fade textures are created, so code that reaches any other
			// texture slot would find null.
			LabyrinthGame.Textures = new GameTexture[(int)LabyrinthGame.TextureNames.kNumTextures];
			LabyrinthGame.Textures[Button] = new GameTexture();
			// The stub Texture2D reads the real width and height from the png header.
			LabyrinthGame.Textures[Button].Texture = new Texture2D(Path.Combine(AppContext.BaseDirectory, "Application/assets/levelbutton.png"), false);
			LabyrinthGame.Textures[Button].Init();
			LabyrinthGame.Textures[(int)LabyrinthGame.TextureNames.kTexture_Fade] = new GameTexture();
			for (int i = 0; i < LabyrinthGame.soundPlayer.Length; i++)
				LabyrinthGame.soundPlayer[i] = new SoundPlayer();
			Directory.CreateDirectory("/Documents");
		}

		static void Pixel(int x, int y, byte r, byte g, byte b)
		{
			// With RGBA rows 960 pixels wide, pixel (5,6) starts at (6×960+5)×4 = 23060. Alpha is
			// left at 0.
			int index = (y * 960 + x) * 4;
			LabyrinthGame.LevelBuffer[index] = r;
			LabyrinthGame.LevelBuffer[index + 1] = g;
			LabyrinthGame.LevelBuffer[index + 2] = b;
		}

		[Fact]
		public void HighlightHasStrictEdgesSkipsHiddenButtonsAndLastWins()
		{
			ButtonSystem buttons = new ButtonSystem();
			buttons.CreateButton(Button, Button, new Vector2(100, 100), 1);
			// Around the button at 100,100, the points at x 68 and y 132 (32 away) fall outside,
			// while 69,131 (31 away on each axis) is inside, so the edges are strict.
			buttons.CheckHighlight(68, 100);
			Assert.Equal(-1, buttons.SelectedButton);
			buttons.CheckHighlight(69, 131);
			Assert.Equal(1, buttons.SelectedButton);
			buttons.CheckHighlight(100, 132);
			Assert.Equal(-1, buttons.SelectedButton);

			buttons.CreateButton(Button, Button, new Vector2(110, 100), 2);
			// Both buttons cover 105,100, and the later-created button 2 wins.
			buttons.CheckHighlight(105, 100);
			Assert.Equal(2, buttons.SelectedButton);
			// A hidden button is skipped by both the highlight check and Draw, which adds only two
			// items for the two visible buttons.
			buttons.CreateButton(Button, Button, new Vector2(110, 100), 3).Visible = false;
			buttons.CheckHighlight(105, 100);
			Assert.Equal(2, buttons.SelectedButton);
			SampleDraw.frame.Clear();
			buttons.Draw();
			Assert.Equal(2, SampleDraw.frame.Count);
		}

		[Fact]
		public void SelectedButtonGrowsFastToLimitAndShrinksSlowBack()
		{
			ButtonSystem buttons = new ButtonSystem();
			GameButton b = buttons.CreateButton(Button, Button, new Vector2(100, 100), 7);
			buttons.SelectedButton = 7;
			// Growing 0.05 in 0.025 s is 2 per second. The next 0.1 s would reach 1.25, but the
			// scale is capped at 1.1.
			buttons.Update(0.025f);
			Assert.Equal(1.05f, b.Scale, 4);
			buttons.Update(0.1f);
			Assert.Equal(1.1f, b.Scale, 4);
			buttons.SelectedButton = -1;
			// Shrinking 0.05 in 0.1 s is 0.5 per second. The next full second would reach 0.55,
			// but it stops at 1.0.
			buttons.Update(0.1f);
			Assert.Equal(1.05f, b.Scale, 4);
			buttons.Update(1.0f);
			Assert.Equal(1.0f, b.Scale, 4);
		}

		[Fact]
		public void CurrentButtonWrapsBothWays()
		{
			ButtonSystem buttons = new ButtonSystem();
			// With no buttons, PreviousButton leaves -1 and NextButton leaves 0 unchanged.
			buttons.PreviousButton();
			Assert.Equal(-1, buttons.CurrentButton);
			buttons.CurrentButton = 0;
			buttons.NextButton();
			Assert.Equal(0, buttons.CurrentButton);
			buttons.CreateButton(Button, Button, new Vector2(0, 0), 0);
			buttons.CreateButton(Button, Button, new Vector2(0, 0), 1);
			// With two buttons, Previous from 0 wraps to 1 and Next from 1 wraps to 0.
			buttons.PreviousButton();
			Assert.Equal(1, buttons.CurrentButton);
			buttons.NextButton();
			Assert.Equal(0, buttons.CurrentButton);
		}

		[Fact]
		public void ParticlesMoveFadeAndAreRemoved()
		{
			ParticleSystem particles = new ParticleSystem();
			Particle p = particles.CreateParticle(Button, new Vector2(10, 20), new Vector2(4, -2));
			p.Alpha = 100;
			p.Life = 10;
			// Position moves by velocity × time, so (10,20) + (4,-2)×0.5 = (12,19). Alpha drops
			// from 100 to 60 in this half second.
			particles.Update(0.5f);
			Assert.Equal(new Vector2(12, 19), p.Position);
			Assert.Equal(60, p.Alpha, 4);
			particles.Update(0.5f);
			Assert.Equal(1, particles.GetNumParticles());
			// The particle survives two half-second steps and is removed on the third.
			particles.Update(0.5f);
			Assert.Equal(0, particles.GetNumParticles());

			particles.CreateParticle(Button, new Vector2(0, 0), new Vector2(0, 0)).Life = 10;
			particles.CreateParticle(Button, new Vector2(0, 0), new Vector2(0, 0)).Life = 10;
			particles.RemoveAllParticles();
			Assert.Equal(0, particles.GetNumParticles());
		}

		[Fact]
		public void ScanFindsStartGoalAndHolesAndClearsThem()
		{
			LabyrinthGame.LevelBuffer = new byte[960 * 544 * 4];
			Pixel(5, 6, 0, 255, 0);
			Pixel(7, 8, 0, 0, 255);
			Pixel(9, 10, 255, 0, 0);
			// Only exact pure colours count: this near-red pixel stays a wall with value 255.
			Pixel(11, 12, 255, 0, 1);
			// NumHoles is static and is reset so that earlier tests' holes are not counted.
			LabyrinthGame.NumHoles = 0;
			for (int y = 0; y < 544; y++)
				for (int x = 0; x < 960; x++)
					LabyrinthGame.Scan(x, y);
			Assert.Equal(new Vector2(5, 6), LabyrinthGame.StartPosition);
			Assert.Equal(new Vector2(7, 8), LabyrinthGame.GoalPosition);
			Assert.Equal(1, LabyrinthGame.NumHoles);
			Assert.Equal(new Vector2(9, 10), LabyrinthGame.Holes[0]);
			// The hole's wall value, the start's green byte and the goal's blue byte are all
			// expected to be cleared by Scan.
			Assert.Equal(0, LabyrinthGame.GetWall(9, 10) + LabyrinthGame.LevelBuffer[(6 * 960 + 5) * 4 + 1] + LabyrinthGame.LevelBuffer[(8 * 960 + 7) * 4 + 2]);
			Assert.Equal(255, LabyrinthGame.GetWall(11, 12));
		}

		[Fact]
		public void WallReflectsTheBallAndTheScreenEdgeStopsIt()
		{
			LabyrinthGame.LevelBuffer = new byte[960 * 544 * 4];
			for (int y = 0; y < 544; y++)
				for (int x = 200; x < 960; x++)
					Pixel(x, y, 255, 255, 255);
			LabyrinthGame.Ball = new Vector2(180, 100);
			LabyrinthGame.Velocity = new Vector2(2, 0);
			for (int i = 0; i < 10; i++)
				LabyrinthGame.MoveBall(new Vector2(0, 0));
			Assert.True(LabyrinthGame.Velocity.X < 0);
			// White wall pixels begin at x 200. Within 10 moves at 2 per step, the ball must have
			// turned back before passing x 184.
			Assert.True(LabyrinthGame.Ball.X < 184);

			LabyrinthGame.LevelBuffer = new byte[960 * 544 * 4];
			LabyrinthGame.Ball = new Vector2(943, 527);
			LabyrinthGame.Velocity = new Vector2(2, 2);
			LabyrinthGame.MoveBall(new Vector2(0, 0));
			// Unchecked, (2,2) would take the ball to 945,529; it is held at 944,528, which is
			// 960−16 and 544−16.
			Assert.Equal(new Vector2(944, 528), LabyrinthGame.Ball);
		}

		[Fact]
		public void HoleWithinTwelvePixelsResetsTheBall()
		{
			LabyrinthGame.StartPosition = new Vector2(10, 10);
			LabyrinthGame.Holes[0] = new Vector2(50, 50);
			LabyrinthGame.NumHoles = 1;
			LabyrinthGame.Ball = new Vector2(62, 50);
			// A distance of exactly 12 does not count; at 11 the ball returns to start and its
			// velocity is zeroed.
			LabyrinthGame.CheckHoles();
			Assert.Equal(new Vector2(62, 50), LabyrinthGame.Ball);
			LabyrinthGame.Ball = new Vector2(61, 50);
			LabyrinthGame.Velocity = new Vector2(1, 1);
			LabyrinthGame.CheckHoles();
			Assert.Equal(new Vector2(10, 10), LabyrinthGame.Ball);
			Assert.Equal(new Vector2(0, 0), LabyrinthGame.Velocity);
		}

		[Fact]
		public void GoalOpensNextLevelUpToThirtyAndKeepsBestTime()
		{
			LabyrinthGame.GoalPosition = new Vector2(300, 300);
			LabyrinthGame.Ball = new Vector2(316, 300);
			LabyrinthGame.LevelComplete = false;
			// A ball 16 pixels from the goal does not complete the level.
			LabyrinthGame.CheckGoal();
			Assert.False(LabyrinthGame.LevelComplete);

			LabyrinthGame.Ball = LabyrinthGame.GoalPosition;
			LabyrinthGame.CurrentLevel = 0;
			LabyrinthGame.LevelLocked[1] = 1;
			LabyrinthGame.BestLevelTime[0] = 10.0f;
			LabyrinthGame.TimeCount = 4.0f;
			// Completing level 0 marks it 2, sets level 1 from 1 to 0 and lowers the best time
			// from 10 to 4.
			LabyrinthGame.CheckGoal();
			Assert.True(LabyrinthGame.LevelComplete);
			Assert.Equal(2, LabyrinthGame.LevelLocked[0]);
			Assert.Equal(0, LabyrinthGame.LevelLocked[1]);
			Assert.Equal(4.0f, LabyrinthGame.BestLevelTime[0]);
			LabyrinthGame.TimeCount = 6.0f;
			LabyrinthGame.LevelLocked[1] = 2;
			// A slower time of 6 keeps the best of 4, and a level already marked 2 is not reset to
			// 0.
			LabyrinthGame.CheckGoal();
			Assert.Equal(4.0f, LabyrinthGame.BestLevelTime[0]);
			Assert.Equal(2, LabyrinthGame.LevelLocked[1]);

			LabyrinthGame.CurrentLevel = 29;
			LabyrinthGame.LevelLocked[30] = 1;
			// Completing level 29 marks it 2 but leaves index 30 at 1.
			LabyrinthGame.CheckGoal();
			Assert.Equal(2, LabyrinthGame.LevelLocked[29]);
			Assert.Equal(1, LabyrinthGame.LevelLocked[30]);
		}

		[Fact]
		public void SavedProgressLoadsBackAndMissingSaveChangesNothing()
		{
			string file = Path.Combine(Path.GetTempPath(), "labyrinth-rules.sav");
			LabyrinthGame.LevelLocked[3] = 2;
			LabyrinthGame.BestLevelTime[3] = 12.5f;
			// The saved file is 8012 bytes, the size the save file has in JobTests.
			LabyrinthGame.SaveGame(file);
			Assert.Equal(8012, new FileInfo(file).Length);
			LabyrinthGame.LevelLocked[3] = 1;
			LabyrinthGame.BestLevelTime[3] = 5999.0f;
			LabyrinthGame.LoadGame(file);
			File.Delete(file);
			Assert.Equal(2, LabyrinthGame.LevelLocked[3]);
			Assert.Equal(12.5f, LabyrinthGame.BestLevelTime[3]);
			// Loading a file that no longer exists leaves the values in memory unchanged.
			LabyrinthGame.LoadGame(file);
			Assert.Equal(2, LabyrinthGame.LevelLocked[3]);
		}

		[Fact]
		public void FadesEndWithFadeFinished()
		{
			LabyrinthGame.FadeIn();
			// The fade-in is still running after 0.2 s and is finished by 0.3 s, ending at 1.0.
			LabyrinthGame.UpdateFade(0.1f);
			LabyrinthGame.UpdateFade(0.1f);
			Assert.False(LabyrinthGame.FadeFinished);
			LabyrinthGame.UpdateFade(0.1f);
			Assert.True(LabyrinthGame.FadeFinished);
			Assert.False(LabyrinthGame.Fading);
			Assert.Equal(1.0f, LabyrinthGame.FadeValue);

			LabyrinthGame.FadeOut();
			Assert.False(LabyrinthGame.FadeFinished);
			// The fade-out is finished within two 0.2 s steps and ends at 0.0.
			LabyrinthGame.UpdateFade(0.2f);
			LabyrinthGame.UpdateFade(0.2f);
			Assert.True(LabyrinthGame.FadeFinished);
			Assert.Equal(0.0f, LabyrinthGame.FadeValue);
		}
	}
}
