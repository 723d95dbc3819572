// Stand-in for the handheld's sound (Sce.PlayStation.Core.Audio), input (.Input) and system events
// (.Environment). Nothing is played. Standard input is the device: one command a line, taken by
// SystemEvents.CheckEvents once a frame:
//   tap X Y, move X Y   a touch going down / moving at X,Y (screen pixels) on this frame
//   tilt X Y Z          the accelerometer reads X,Y,Z (in g) until the next tilt
//   stick X Y           the left analog stick reads X,Y (-1..1) until the next stick
//   wait N              N frames pass
//   show                prints what the last whole frame drew
// When standard input has ended and its commands are done, the program exits.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Sce.PlayStation.Core.Graphics;

namespace Sce.PlayStation.Core.Audio
{
	public class Bgm { }
	public class BgmPlayer { }

	public class Sound
	{
		public Sound(string filename)
		{
			File.ReadAllBytes(filename);
		}

		public SoundPlayer CreatePlayer()
		{
			return new SoundPlayer();
		}

		public void Dispose() { }
	}

	public class SoundPlayer
	{
		public float Volume;
		public bool Loop;
		public float PlaybackRate = 1.0f;

		public void Play() { }
		public void Stop() { }
		public void Dispose() { }
	}
}

namespace Sce.PlayStation.Core.Input
{
	public enum TouchStatus { Down, Move }

	public struct TouchData
	{
		public float X;
		public float Y;
		public TouchStatus Status;
	}

	public static class Touch
	{
		internal static List<TouchData> touches = new List<TouchData>();

		public static List<TouchData> GetData(int deviceIndex)
		{
			return touches;
		}
	}

	public struct MotionData
	{
		public Vector3 Acceleration;
	}

	public static class Motion
	{
		internal static MotionData data;

		public static MotionData GetData(int deviceIndex)
		{
			return data;
		}
	}

	public struct GamePadData
	{
		public float AnalogLeftX;
		public float AnalogLeftY;
	}

	public static class GamePad
	{
		internal static GamePadData data;

		public static GamePadData GetData(int deviceIndex)
		{
			return data;
		}
	}
}

namespace Sce.PlayStation.Core.Environment
{
	using Sce.PlayStation.Core.Input;

	public static class SystemEvents
	{
		private static ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		private static volatile bool inputEnded;
		private static int framesToWait;

		static SystemEvents()
		{
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.ReadLine()) != null)
					commands.Enqueue(line);
				inputEnded = true;
			});
			reader.IsBackground = true;
			reader.Start();
		}

		public static void CheckEvents()
		{
			Touch.touches.Clear();
			if (framesToWait > 0)
			{
				framesToWait--;
				return;
			}
			string line;
			if (!commands.TryDequeue(out line))
			{
				if (inputEnded && commands.IsEmpty)
					System.Environment.Exit(0);
				return;
			}
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			float[] n = new float[3];
			for (int i = 1; i < w.Length && i < 4; i++)
				float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out n[i - 1]);
			switch (w.Length > 0 ? w[0] : "")
			{
				case "tap":
				case "move":
					TouchData t = new TouchData();
					t.X = n[0] / SampleDraw.Width - 0.5f;
					t.Y = n[1] / SampleDraw.Height - 0.5f;
					t.Status = w[0] == "tap" ? TouchStatus.Down : TouchStatus.Move;
					Touch.touches.Add(t);
					break;
				case "tilt":
					Motion.data.Acceleration = new Vector3 { X = n[0], Y = n[1], Z = n[2] };
					break;
				case "stick":
					GamePad.data.AnalogLeftX = n[0];
					GamePad.data.AnalogLeftY = n[1];
					break;
				case "wait":
					framesToWait = (int)n[0] - 1;
					break;
				case "show":
					SampleDraw.Show();
					break;
			}
		}
	}
}
