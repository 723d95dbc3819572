/*
 * Runs additive sprite particles that drift at a fixed velocity, fade out, and are drawn relative
 * to the game camera. Update advances each particle and queues dead ones in a second list. It
 * removes and disposes the queued particles only after the pass, so the main list is not changed
 * while it is walked. RemoveAllParticles reuses that path by queuing every particle and running
 * one Update.
 */
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace Labyrinth
{
	public class Particle
	{
		public float Life;
		public float Scale;
		public float Alpha;
		public Vector2 Velocity; // x & y velocity per second
		public Vector2 Position;
		public int CurrentFrame;
		public SampleSprite Sprite;
		public int Texture;
		public float Rotation;
		public void Init()
		{
			Texture2D t = LabyrinthGame.Textures[Texture].Texture;

			Sprite = new SampleSprite(t, Position.X, Position.Y);
			Sprite.Additive = true;
			Sprite.r = 1.0f;
			Sprite.g = 1.0f;
			Sprite.b = 1.0f;
			Sprite.a = 1.0f;
		}

		public void Draw()
		{
			Vector2 pos;

			// Places the camera at the screen centre; a particle at X 500 with the camera at X 400
			// on a 960-wide screen draws at 580.
			pos.X = Position.X - LabyrinthGame.CameraPositionX + LabyrinthGame.screenWidth / 2;
			pos.Y = (Position.Y - LabyrinthGame.CameraPositionY + LabyrinthGame.screenHeight / 2);

			Sprite.PositionX = pos.X;
			Sprite.PositionY = pos.Y;
			Sprite.CenterX = 0;
			Sprite.CenterY = 0;
			// Alpha is kept on a 0-256 scale and divided down to the sprite's 0-1 range.
			Sprite.a = (Alpha / 256.0f);
			Sprite.Degree = Rotation;
			Sprite.ScaleX = Scale;
			Sprite.ScaleY = Scale;
			// draw particle

			SampleDraw.DrawSprite(Sprite);
		}

		public void Update(float ticks)
		{
			Position.X += Velocity.X * ticks;
			Position.Y += Velocity.Y * ticks;
			// Fades 80 units per second, so a particle starting at 255 reaches zero after about
			// 3.2 seconds and is marked dead.
			Alpha = Alpha - ticks *80;
			if (Alpha < 0)
			{
				Alpha = 0;
				Life = 0;
			}
		}
	}


	public class ParticleSystem
	{
		private LinkedList<Particle> ParticleList;
		private LinkedList<Particle> ParticlesToRemove;
		public ParticleSystem()
		{
			ParticleList = new LinkedList<Particle>();
			ParticlesToRemove = new LinkedList<Particle>();
		}
		/// <summary>
		/// Life, Alpha and Scale are left at zero here. The caller must set Life and Alpha above
		/// zero before the next Update, or the particle is removed on that Update.
		/// </summary>
		public Particle CreateParticle(int texture, Vector2 position, Vector2 velocity)
		{
			Particle s = new Particle();
			s.Texture = texture;
			s.Position = position;
			s.Velocity = velocity;
			s.Init();
			AddItem(s);
			return s;
		}
		public void AddItem(Particle p)
		{
			ParticleList.AddLast(p);
		}
		public void DeleteItem(Particle p)
		{
			ParticlesToRemove.AddLast(p);
		}

		public int GetNumParticles()
		{
			return ParticleList.Count;
		}
		public void RemoveAllParticles()
		{
			LinkedListNode<Particle> temp = ParticleList.First;
			while (temp != null)
			{
				Particle p = temp.Value;
				DeleteItem(p);
				temp = temp.Next;
			}
			Update(1.0f);
		}
		public void Update(float ticks)
		{
			LinkedListNode<Particle> temp = ParticleList.First;
			while (temp != null)
			{
				Particle p = temp.Value;
				p.Update(ticks);
				// Life also counts down with time, so the particle is removed when either its
				// lifetime or its fade runs out first.
				p.Life -= ticks;
				if (p.Life < 0)
					DeleteItem(p);
				temp = temp.Next;
			}
			//remove dead ones
			LinkedListNode<Particle> temp2 = ParticlesToRemove.First;
			while (temp2 != null)
			{
				Particle p = temp2.Value;
				ParticleList.Remove(p);
				p.Sprite.Dispose();
				temp2 = temp2.Next;
			}
			ParticlesToRemove.Clear();
		}
		public void Draw()
		{
			LinkedListNode<Particle> temp = ParticleList.First;
			while (temp != null)
			{
				Particle p = temp.Value;
				p.Draw();
				temp = temp.Next;
			}
		}
	}
}
