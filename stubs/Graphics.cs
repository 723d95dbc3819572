// Stand-in for the handheld's screen, its pictures (Sce.PlayStation.Core.Graphics and .Imaging) and
// the draw helper SampleDraw/SampleSprite. Nothing is rasterised: each frame's sprites, texts and
// filled rectangles are recorded, and the input command `show` prints the last whole frame.
// Pictures are decoded for real by StbImageSharp.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using StbImageSharp;

namespace Sce.PlayStation.Core.Imaging
{
	public class Image
	{
		private string path;
		private byte[] pixels;

		public Image(string filename)
		{
			path = filename;
		}

		public void Decode()
		{
			using (FileStream fs = File.OpenRead(path))
				pixels = ImageResult.FromStream(fs, ColorComponents.RedGreenBlueAlpha).Data;
		}

		/// <summary>
		/// RGBA, 4 bytes a pixel, rows from the top.
		/// </summary>
		public byte[] ToBuffer()
		{
			return pixels;
		}
	}
}

namespace Sce.PlayStation.Core.Graphics
{
	public enum TextureWrapMode { ClampToEdge }
	public enum TextureFilterMode { Linear }

	public class Texture2D
	{
		internal readonly string Name;
		public readonly int Width;
		public readonly int Height;

		public Texture2D(string filename, bool mipmap)
		{
			Name = Path.GetFileName(filename);
			using (FileStream fs = File.OpenRead(filename))
			{
				ImageInfo info = ImageInfo.FromStream(fs).Value;
				Width = info.Width;
				Height = info.Height;
			}
		}

		public void SetWrap(TextureWrapMode mode) { }
		public void SetFilter(TextureFilterMode mode) { }
		public void Dispose() { }
	}

	public class GraphicsContext
	{
		private const long FrameTicks = TimeSpan.TicksPerSecond / 60;
		private long nextFrame = DateTime.UtcNow.Ticks;

		public void SetClearColor(float r, float g, float b, float a) { }

		public void Clear()
		{
			SampleDraw.frame.Clear();
		}

		/// <summary>
		/// Ends the frame: keeps what it drew for `show`, then waits for the display's next 1/60 s.
		/// </summary>
		public void SwapBuffers()
		{
			SampleDraw.lastFrame = SampleDraw.frame;
			SampleDraw.frame = new List<string>();
			SampleDraw.frameCount++;
			nextFrame = Math.Max(nextFrame + FrameTicks, DateTime.UtcNow.Ticks);
			long wait = nextFrame - DateTime.UtcNow.Ticks;
			if (wait > 0)
				System.Threading.Thread.Sleep(TimeSpan.FromTicks(wait));
		}

		public void Dispose() { }
	}

	public class SampleSprite
	{
		public Texture2D Texture;
		public float PositionX;
		public float PositionY;
		public float CenterX;
		public float CenterY;
		public float ScaleX = 1.0f;
		public float ScaleY = 1.0f;
		public float Degree;
		public bool Additive;
		public float r, g, b, a;

		public SampleSprite(Texture2D texture, float positionX, float positionY)
		{
			Texture = texture;
			PositionX = positionX;
			PositionY = positionY;
		}

		public void Dispose() { }
	}

	public static class SampleDraw
	{
		public const int Width = 960;
		public const int Height = 544;
		public const int smallFont = 16;
		public const int mediumFont = 24;
		public static Matrix4 projectionMatrix;

		internal static List<string> frame = new List<string>();
		internal static List<string> lastFrame = new List<string>();
		internal static int frameCount;
		private static List<string> keptTexts = new List<string>();

		public static void Init(GraphicsContext graphics) { }
		public static void Term() { }
		public static void SetFont(int font) { }

		public static void DrawSprite(SampleSprite s)
		{
			frame.Add(string.Format(CultureInfo.InvariantCulture, "sprite {0} at {1:0.##},{2:0.##} scale {3:0.###}", s.Texture.Name, s.PositionX, s.PositionY, s.ScaleX));
		}

		public static void DrawSprite(SampleSprite s, Matrix4 m)
		{
			DrawSprite(s);
		}

		/// <summary>
		/// Draws the text in this frame and keeps it, for DrawSprites, until ClearSprite.
		/// </summary>
		public static void DrawText(string text, uint color, int x, int y)
		{
			string item = string.Format("text \"{0}\" at {1},{2}", text, x, y);
			frame.Add(item);
			keptTexts.Add(item);
		}

		public static void DrawSprites()
		{
			frame.AddRange(keptTexts);
		}

		public static void ClearSprite()
		{
			keptTexts.Clear();
		}

		public static void FillRect(uint argb, int x, int y, int w, int h)
		{
			frame.Add(string.Format("rect {0},{1} {2}x{3} colour 0x{4:X8}", x, y, w, h, argb));
		}

		internal static void Show()
		{
			Console.WriteLine("frame " + frameCount);
			foreach (string item in lastFrame)
				Console.WriteLine(item);
		}
	}
}
