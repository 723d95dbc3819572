/*
 * Wraps a Texture2D in one reusable SampleSprite and draws it at a point, optionally scaled and
 * rotated or through a matrix, and fills coloured rectangles through SampleDraw. Init must run
 * after Texture is set and before any draw call. The draw methods change that single sprite's
 * fields in place instead of making a new one.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Input;

namespace Labyrinth
{
	public class GameTexture
	{
		public Texture2D Texture;

		public int tilewidth;
		public int tileheight;
		public int numTilesX;
		public int numTilesY;
		public float tileW;
		public float tileH;
		public float tilescale;
		public float MaxAnimation;

		public SampleSprite sprite;

		public void Init()
		{
			// initialise sprite
			sprite = new SampleSprite(Texture, 0, 0);
		}

		public void drawAtPoint(float posx, float posy)
		{
			if (Texture == null)
				return;

			// Only the position is set here, so scale, angle and centre left over from an earlier
			// drawAtPointScale call still apply.
			sprite.PositionX = posx;
			sprite.PositionY = posy;
			SampleDraw.DrawSprite(sprite);
		}

		public void drawAtPoint(float posx, float posy, Matrix4 m)
		{
			if (Texture == null)
				return;

			sprite.PositionX = posx;
			sprite.PositionY = posy;
			sprite.ScaleX = 1.0f;
			sprite.ScaleY = 1.0f;
			sprite.Degree = 0.0f;
			SampleDraw.DrawSprite(sprite, m);
		}

		public void drawAtPointClip2(float posx, float posy, int y)
		{
		}

		public void drawAtPointScale(float posx, float posy, float scale, float degrees)
		{
			if (Texture == null)
				return;

			// update sprite and draw
			sprite.PositionX = posx;
			sprite.PositionY = posy;
			// Centre, scale and angle stay set on the shared sprite after this call and affect
			// later plain drawAtPoint calls.
			sprite.CenterX = 0;
			sprite.CenterY = 0;
			sprite.ScaleX = scale;
			sprite.ScaleY = scale;
			sprite.Degree = degrees;
			SampleDraw.DrawSprite(sprite);
		}

		public void drawInRect(float posx, float posy, int w, int h)
		{

		}
		
		public void drawSheet(float posx, float posy, int tile, float scale)
		{
		}

		public void drawCausticTile(float x, float y,float a1,float a2, float a3, float a4,float waveoffset)
		{
		}
		public void drawInRectAlphaWater(float y, float a)
		{
		}

		public void drawInRectColor(int x, int y, int w, int h, UInt32 r2, UInt32 g2, UInt32 b2, UInt32 a2)
		{
			// Packs the channels as ARGB with alpha in the top byte; r=255, g=0, b=0, a=255 gives
			// 0xFFFF0000. Each channel must stay within 0-255, because larger values carry into
			// the neighbouring byte through the addition.
			UInt32 color = ((r2 << 16) + (g2 << 8) + b2 + ((a2) << 24));

			SampleDraw.FillRect(color, x, y, w, h);
		}
	}
}
