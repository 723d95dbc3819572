/*
 * Keeps a list of on-screen buttons and draws each visible one with its normal or highlight
 * texture from the shared LabyrinthGame.Textures table. CheckHighlight finds the button under a
 * touch position and stores its ButtonNumber in SelectedButton. Update and Draw both read
 * SelectedButton, so calling CheckHighlight first in a frame makes the growth animation and
 * highlight follow the latest position. CurrentButton is a separate index that NextButton and
 * PreviousButton step through, wrapping around the list count.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Input;

using System.Collections.Generic;

namespace Labyrinth
{
	public class GameButton
	{
		public Vector2 Position;
		public int Texture;
		public int TextureHi;
		public int ButtonNumber;
		public bool Visible;
		public float Scale;
	}

	public class ButtonSystem
	{
		private LinkedList<GameButton> ButtonList;

		public int SelectedButton;
		public int CurrentButton;
		public int CurrentPage;

		public ButtonSystem()
		{
			ButtonList = new LinkedList<GameButton>();
			// Starting at -1 means no button is highlighted, unless a button was created with -1
			// as its number.
			SelectedButton = -1;
		}

		public GameButton CreateButton(int texture, int highlight, Vector2 position, int number)
		{
			GameButton b = new GameButton();
			b.Texture = texture;
			b.TextureHi = highlight;
			b.ButtonNumber = number;
			b.Position = position;
			b.Visible = true;
			b.Scale = 1.0f;
			AddItem(b);
			return b;
		}

		public void AddItem(GameButton gb)
		{
			ButtonList.AddLast(gb);
		}

		public void Update(float dTime)
		{
			LinkedListNode<GameButton> temp = ButtonList.First;
			while (temp != null)
			{
				GameButton gb = temp.Value;
				if (SelectedButton == gb.ButtonNumber)
				{
					// The selected button grows at 2 per second up to 1.1; at dTime 0.016 it takes
					// four frames to get there from 1.0.
					gb.Scale += 2.0f * dTime;
					if (gb.Scale > 1.1f)
						gb.Scale = 1.1f;
				}
				else
				{
					if (gb.Scale > 1.0f)
					{
						// Buttons that are not selected shrink at a quarter of the growth rate and
						// stop at 1.0, so a released button takes about 0.2 seconds to settle.
						gb.Scale -= 0.5f * dTime;
						if (gb.Scale < 1.0f)
							gb.Scale = 1.0f;
					}
				}
				temp = temp.Next;
			}
		}

		public void Draw()
		{
			LinkedListNode<GameButton> temp = ButtonList.First;
			while (temp != null)
			{
				GameButton gb = temp.Value;
				GameTexture b;

				if (SelectedButton == gb.ButtonNumber)
					b = LabyrinthGame.Textures[gb.TextureHi];
				else
					b = LabyrinthGame.Textures[gb.Texture];
				Vector2 pos;
				// The draw point is moved by a quarter of the texture size, using integer
				// division; a 200-pixel-wide texture adds 50.
				pos.X = gb.Position.X + b.Texture.Width / 4;
				pos.Y = gb.Position.Y + b.Texture.Height / 4;
				if (gb.Visible == true)
					b.drawAtPointScale(pos.X, pos.Y, gb.Scale, 0.0f);

				temp = temp.Next;
			}
		}

		public int GetNumButtons()
		{
			return ButtonList.Count;
		}

		public void RemoveAllButtons()
		{
			ButtonList.Clear();
		}
		public void NextButton()
		{
			CurrentButton++;
			if (CurrentButton >= ButtonList.Count)
				CurrentButton = 0;
		}
		public void PreviousButton()
		{
			CurrentButton--;
			// On an empty list this wraps to -1.
			if (CurrentButton < 0)
				CurrentButton = (ButtonList.Count - 1);
		}
		public void CheckHighlight(int positionx, int positiony)
		{
			LinkedListNode<GameButton> temp = ButtonList.First;
			SelectedButton = -1;
			while (temp != null)
			{
				GameButton gb = temp.Value;
				const float hotX = 0.5f;
				const float hotY = 0.5f;
				// The hit box is centred on Position and as large as the normal texture, with
				// strict edges. Later matches overwrite earlier ones, so where boxes overlap the
				// last button in the list wins.
				Texture2D tex = LabyrinthGame.Textures[gb.Texture].Texture;
				int halfW = (int)((tex.Width) * hotX);
				int halfH = (int)((tex.Height) * hotY);
				if (positionx > (gb.Position.X - halfW) && positionx < (gb.Position.X + halfW) && positiony > (gb.Position.Y - halfH) && positiony < (gb.Position.Y + halfH) && gb.Visible == true)
					SelectedButton = gb.ButtonNumber;
				temp = temp.Next;
			}
		}
	}

}
