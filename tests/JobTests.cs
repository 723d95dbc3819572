/*
 * End-to-end tests that launch the game through stubs/run, feed it a script of device commands on
 * standard input and read back the frames that each `show` prints. Each command takes one frame
 * and `wait N` takes N frames, so a script's timing is counted in frames at 1/60 s. The tests
 * share /Documents/lab.sav, and RuleTests shares static game state, so test parallelism is turned
 * off and each test starts with no save file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Labyrinth.Tests
{
	/// <summary>
	/// The game's jobs, run as a user runs them: stubs/run with a script of device commands, read
	/// from what `show` prints and from /Documents.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Scripted routes: the title is tapped after 30 frames, level 1's button is hovered with
		/// `move` and then tapped, and PauseAndQuit taps the screen and then the quit point.
		/// </summary>
		const string Save = "/Documents/lab.sav";
		const string ToLevelSelect = "wait 30\ntap 480 300\nwait 40\n";
		const string ToLevel1 = ToLevelSelect + "move 130 100\ntap 130 100\nwait 40\n";
		const string PauseAndQuit = "tap 480 300\nmove 416 292\ntap 416 292\nwait 40\n";

		/// <summary>
		/// Deleting the save here means that no test sees progress left by an earlier one.
		/// </summary>
		public JobTests()
		{
			Directory.CreateDirectory("/Documents");
			File.Delete(Save);
		}

		/// <summary>
		/// Returns one string per `show`, each holding that frame's drawn items one per line.
		/// </summary>
		static List<string> Run(string script)
		{
			string root = AppContext.BaseDirectory;
			// Walks up from the test binaries' folder until it finds a folder that holds
			// stubs/run.
			while (!File.Exists(Path.Combine(root, "stubs", "run")))
				root = Path.GetDirectoryName(root);
			ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(root, "stubs", "run"));
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			using (Process p = Process.Start(start))
			{
				p.StandardInput.Write(script);
				// Closing standard input lets the stub's reader see the end of input; once the
				// queued commands are done, CheckEvents exits with code 0. Without this, ReadToEnd
				// would never return.
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
				// Each `show` prints a "frame N" header line. Splitting on those headers and
				// skipping the first piece drops whatever was printed before the first header.
				return Regex.Split(output, @"^frame \d+\n", RegexOptions.Multiline).Skip(1).ToList();
			}
		}

		static int Count(string frame, string item)
		{
			// Escaping makes the item match as literal text. For example, "scale 1\n" matches only
			// where the scale is exactly 1 and not 1.1.
			return Regex.Matches(frame, Regex.Escape(item)).Count;
		}

		static float[] Ball(string frame)
		{
			// The pattern has no minus sign, so a negative position does not match. Passing the
			// frame as the message prints it when no ball is found.
			Match m = Regex.Match(frame, @"sprite ball\.png at ([\d.]+),([\d.]+)");
			Assert.True(m.Success, frame);
			return new float[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
		}

		[Fact]
		public void StartShowsTitleWithBlinkingTapStart()
		{
			// Frames are shown after 30, 45, 60 and 75 frames. The title sits at the screen centre
			// (960/2, 544/2), and tapstart must be present in some frames and missing in others.
			List<string> frames = Run("wait 30\nshow\nwait 15\nshow\nwait 15\nshow\nwait 15\nshow\n");
			Assert.Equal(4, frames.Count);
			Assert.All(frames, f => Assert.Contains("sprite title.png at 480,272", f));
			Assert.Contains(frames, f => f.Contains("tapstart.png"));
			Assert.Contains(frames, f => !f.Contains("tapstart.png"));
		}

		[Fact]
		public void TitleTapOpensLevelSelect()
		{
			string frame = Run(ToLevelSelect + "show\n").Single();
			Assert.Contains("sprite menuback.png", frame);
			Assert.DoesNotContain("title.png", frame);
		}

		[Fact]
		public void LevelSelectShowsButtonsHighlightsAndIgnoresLockedLevel()
		{
			// After this script, frames[0] is the level select, frames[1] is after hovering button
			// 1 for 10 frames and frames[2] is after tapping level 2. The level 2 tap leaves the
			// select screen up with 29 locks still drawn.
			List<string> frames = Run(ToLevelSelect + "show\nmove 130 100\nwait 10\nshow\nmove 204 100\ntap 204 100\nwait 40\nshow\n");
			Assert.Equal(1, Count(frames[0], "sprite levelbutton.png at 146,116 scale 1\n"));
			Assert.Equal(29, Count(frames[0], "sprite lock.png"));
			Assert.Contains("text \"1\" at 147,117", frames[0]);
			Assert.DoesNotContain("text \"2\"", frames[0]);
			Assert.Contains("sprite calibratebutton.png", frames[0]);
			Assert.Contains("sprite levelbutton.png at 146,116 scale 1.1\n", frames[1]);
			Assert.Contains("sprite menuback.png", frames[2]);
			Assert.Equal(29, Count(frames[2], "sprite lock.png"));
		}

		[Fact]
		public void CalibrationShowsReadingAndReturns()
		{
			// The tilt holds until the next tilt, so the screen shows it after 90 frames, to two
			// decimals.
			List<string> frames = Run(ToLevelSelect + "move 416 480\ntap 416 480\ntilt 0.2 0.1 -0.97\nwait 90\nshow\ntap 480 300\nwait 40\nshow\n");
			Assert.Contains("sprite calibrateback.png", frames[0]);
			Assert.Contains("text \"X:0.20 Y:0.10 Z:-0.97\"", frames[0]);
			Assert.Contains("sprite menuback.png", frames[1]);
		}

		[Fact]
		public void PlayRollsTheBallWithStickAndStopsAtWalls()
		{
			// The stick pushes the ball right for 10 frames. Then a tilt of -1 on Y takes it to y
			// 480–500, and it must stay within 3 pixels of that over 20 more frames.
			List<string> frames = Run(ToLevel1 + "show\nstick 1 0\ntilt 0 0 0\nwait 10\nshow\nstick 0 0\ntilt 0 -1 -1\nwait 90\nshow\nwait 20\nshow\n");
			Assert.Contains("sprite level1.png at 480,272", frames[0]);
			Assert.Contains("sprite hole.png at 100,52", frames[0]);
			Assert.Contains("sprite goal.png at 908,272", frames[0]);
			Assert.Contains("sprite ball.png at 100,272", frames[0]);
			Assert.Contains("text \"0:\"", frames[0]);
			Assert.Contains("text \"Best - 99:59:00\"", frames[0]);
			Assert.True(Ball(frames[1])[0] > 110);
			float y = Ball(frames[2])[1];
			Assert.InRange(y, 480, 500);
			Assert.InRange(Ball(frames[3])[1], y - 3, y + 3);
		}

		[Fact]
		public void HoleSendsTheBallBackToStart()
		{
			// Each `show` takes one frame, so this records 60 frames in a row. The ball must pass
			// y < 70 (the hole is drawn at 100,52) and later be back below y 200.
			List<string> frames = Run(ToLevel1 + "tilt 0 1 -1\n" + string.Concat(Enumerable.Repeat("show\n", 60)));
			List<float> ys = frames.Select(f => Ball(f)[1]).ToList();
			int nearHole = ys.FindIndex(y => y < 70);
			Assert.True(nearHole >= 0);
			Assert.Contains(ys.Skip(nearHole), y => y > 200);
		}

		[Fact]
		public void GoalCompletesLevelSavesAndKeepsBestTime()
		{
			// The check mark on button 1 and button 2 unlocked 74 pixels to its right show that
			// level 1 was completed.
			string frame = Run(ToLevel1 + "tilt 1 0 -1\nwait 150\nshow\n").Single();
			Assert.Contains("sprite levelbuttoncheck.png at 146,116", frame);
			Assert.Contains("sprite levelbutton.png at 220,116", frame);
			Assert.Contains("text \"2\" at 221,117", frame);
			Assert.Equal(8012, new FileInfo(Save).Length);

			// This is a second process with the same save file, so the check mark and the best
			// time come from disk.
			List<string> again = Run(ToLevelSelect + "show\nmove 130 100\ntap 130 100\nwait 40\nshow\n");
			Assert.Contains("sprite levelbuttoncheck.png at 146,116", again[0]);
			Assert.Contains("text \"Best - 0:", again[1]);
		}

		[Fact]
		public void CalibrationCancelsTheSameTiltInPlay()
		{
			// The same tilt stays on after calibration, so the ball must stay within 2 pixels of
			// its start at 100,272.
			string calibrate = ToLevelSelect + "move 416 480\ntap 416 480\ntilt 0.2 0.1 -0.97\nwait 240\ntap 480 300\nwait 40\n";
			List<string> frames = Run(calibrate + "move 130 100\ntap 130 100\nwait 40\nshow\nwait 60\nshow\n");
			Assert.All(frames, f => Assert.InRange(Ball(f)[0], 98, 102));
			Assert.All(frames, f => Assert.InRange(Ball(f)[1], 270, 274));
		}

		[Fact]
		public void PauseStopsBallAndTimeThenResumesOrQuits()
		{
			// Shown frames are: just paused, 70 frames later, 5 frames after resume, then back on
			// level select after quitting. The ball and the two-digit timer text must not change
			// while paused, and quitting must leave level 1 without a check mark.
			List<string> frames = Run(ToLevel1 + "tilt 1 0 -1\nwait 10\ntap 480 300\nshow\nwait 70\nshow\nmove 416 202\ntap 416 202\nwait 5\nshow\n" + PauseAndQuit + "show\n");
			Assert.Contains("sprite resumebutton.png", frames[0]);
			Assert.Contains("sprite quitbutton.png", frames[0]);
			Assert.Equal(Ball(frames[0]), Ball(frames[1]));
			Assert.Equal(Regex.Match(frames[0], "text \"\\d\\d\"").Value, Regex.Match(frames[1], "text \"\\d\\d\"").Value);
			Assert.DoesNotContain("resumebutton.png", frames[2]);
			Assert.True(Ball(frames[2])[0] > Ball(frames[1])[0]);
			Assert.Contains("sprite levelbutton.png at 146,116", frames[3]);
			Assert.DoesNotContain("levelbuttoncheck.png", frames[3]);
		}

		[Fact]
		public void EveryRollingSoundBandOpensItsLevel()
		{
			// The save is 1000 int zeros (4000 bytes) then 1003 floats (4012 bytes), 8012 bytes in
			// total, the same length the game writes.
			using (BinaryWriter w = new BinaryWriter(File.Create(Save)))
			{
				for (int i = 0; i < 1000; i++)
					w.Write(0);
				for (int i = 0; i < 1003; i++)
					w.Write(5999.0f);
			}
			// Taps sit 16 pixels up and left of the button centres, as 130,100 does for the button
			// at 146,116. Rows are 74 apart (116, 190, 264), and 796+16 = 146 + 9×74 is the tenth
			// column.
			List<string> frames = Run(ToLevelSelect + "move 130 174\ntap 130 174\nwait 40\nshow\n" + PauseAndQuit + "move 130 248\ntap 130 248\nwait 40\nshow\n" + PauseAndQuit + "move 796 248\ntap 796 248\nwait 40\nshow\n");
			Assert.Contains("sprite level11.png", frames[0]);
			Assert.Contains("sprite level21.png", frames[1]);
			Assert.Contains("sprite level30.png", frames[2]);
		}
	}
}
