/*
 * A tilt-controlled ball maze game: one static class holds all state, and Main runs a loop that
 * reads motion and gamepad input, smooths it into _accelerometer, then sends touches and drawing
 * by _state to one of four screens (main menu, level select, calibration, in game). Each screen
 * has OnEnter/OnLeave methods that load and free its textures and buttons, plus Input and Render
 * methods. A screen change is deferred: input starts FadeOut, and the next Render call that sees
 * FadeFinished runs the leave and enter methods. Levels come from a collision image whose pixel
 * colours mark start, goal, holes and walls, and the ball is moved in ten substeps per frame
 * against those wall pixels. Lock states, best times and calibration are written to a binary save
 * file through a temporary file and read back at startup.
 */
using System;
using System.Diagnostics;
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

namespace Labyrinth
{
	public class LabyrinthGame
	{
		/// <summary>
		/// SaveGame writes here first and only then replaces the real save, so an exception while
		/// writing leaves the existing save untouched.
		/// </summary>
		private const string SAVETMP_FILE = "/Documents/GameTMP.sav";

		/// <summary>
		/// Mirrors the most recent File.Exists check made by the save-file methods.
		/// </summary>
		private static bool isSaveFileExist = false;
		static Stopwatch stopwatch = new Stopwatch();
		static bool loop = true;
		/// <summary>
		/// Low-pass filtered tilt for X, Y and Z, each within [-1, 1]; Update refreshes it every
		/// frame, and the ball physics and calibration screen read it.
		/// </summary>
		static float[] _accelerometer = new float[3];
		/// <summary>
		/// Tilt captured on the calibration screen; Update subtracts the angle of its X and Y from
		/// each reading so this pose counts as level. It is saved and loaded with the game.
		/// </summary>
		static float[] Calibration = new float[3];
		
		/// <summary>
		/// Ball centre in pixels on the 960x544 level; MoveBall keeps it within 16..944 by 16..528,
		/// so the 16-pixel radius stays on screen.
		/// </summary>
		public static Vector2 Ball = new Vector2(0.0f,0.0f);
		/// <summary>
		/// Pixels per physics substep; MoveBall caps its length at 3.
		/// </summary>
		public static Vector2 Velocity = new Vector2(0.0f,0.0f);
		public static Vector2 StartPosition;
		public static Vector2 GoalPosition;
		public static Vector2 lastvec = new Vector2(0.0f,0.0f);
		/// <summary>
		/// Hole centres found by Scan; only the first NumHoles entries are valid.
		/// </summary>
		public static Vector2[] Holes = new Vector2[256];
		public static int NumHoles;
		
		/// <summary>
		/// Per-level state: 0 unlocked, 1 locked, 2 completed. The menus use the first 30 entries,
		/// but all 1000 are saved and loaded.
		/// </summary>
		public static int[] LevelLocked = new int[1000];
		/// <summary>
		/// Best completion time in seconds; the default 5999 displays as 99:59 until the level is
		/// beaten.
		/// </summary>
		public static float[] BestLevelTime = new float[1000];
		
		/// <summary>
		/// Indexes into sounds and soundPlayer; kNumSounds sizes both arrays.
		/// </summary>
		public enum SoundNames
		{
			kSound_Menu = 0,
			kSound_BallRoll = 1,
			kSound_NewBall = 2,
			kSound_LoseBall = 3,
			kSound_GoalSound = 4,
			kSound_MenuClick = 5,
			
			kNumSounds,
		}
		
		/// <summary>
		/// Slot indexes into Textures; kNumTextures sizes that array in LoadContent.
		/// </summary>
		public enum TextureNames
		{
			kTexture_Level = 0,
			kTexture_Ball = 1,
			kTexture_Hole = 2,
			kTexture_Goal = 3,
			kTexture_MainMenu = 4,
			kTexture_TapStart = 5,
			kTexture_MenuBack = 6,
			kTexture_LevelButton = 7,
			kTexture_LevelButtonCheck = 8,
			kTexture_Lock = 9,
			kTexture_ResumeButton = 10,
			kTexture_QuitButton = 11,
			kTexture_CalibrateBack = 12,
			kTexture_CalibrateButton = 13,
			kTexture_Fade = 14,

			kNumTextures,
		}
		
		/// <summary>
		/// Set by reaching the goal or pressing Quit; it stops ball movement, and once the fade-out
		/// ends RenderInGame returns to level select.
		/// </summary>
		public static bool LevelComplete = false;
		
		static GraphicsContext graphics;
		public static Bgm bgm;
		public static BgmPlayer bgmPlayer;
		public static GameTexture[] Textures;
		public static Sound[] sounds = new Sound[(int)SoundNames.kNumSounds];
		public static SoundPlayer[] soundPlayer = new SoundPlayer[(int)SoundNames.kNumSounds];
		
		public static ButtonSystem Buttons;
		public static ParticleSystem Particles;
		
		/// <summary>
		/// Holds one of the kState_ values below and selects the handler in handleTap, handleMove
		/// and Render.
		/// </summary>
		public static int _state;
		/// <summary>
		/// Frame time in seconds, capped at 0.3 in Main and again at 0.1 for physics in
		/// RenderInGame.
		/// </summary>
		public static float dTime;
		public const int kState_CalibrateMenu = 0;
		public const int kState_InGame = 1;
		public const int kState_MainMenu = 2;
		public const int kState_SplashMenu = 3;
		public const int kState_LevelSelectMenu = 4;
		public const int kState_Splash = 5;

		/// <summary>
		/// Button id from the last input, -1 for none; the Render methods read it after a fade-out
		/// to pick the next screen.
		/// </summary>
		public static int PressedMenu;

		/// <summary>
		/// Runs from 0 to 1, where 1 is fully visible; the black overlay alpha is (1 - FadeValue) *
		/// 255.
		/// </summary>
		public static float FadeValue;
		public static float FadeDirection;
		public static bool Fading;
		/// <summary>
		/// Set when a fade completes and kept until a Render method consumes it; input handlers
		/// ignore taps while this or Fading is true.
		/// </summary>
		public static bool FadeFinished;
		
		public static float ScreenWidthFactor;
		public static float ScreenHeightFactor;
		
		public static int screenWidth;
		public static int screenHeight;
		public static int halfscreenWidth;
		public static int halfscreenHeight;
		
		public static bool FontLeftAligned;
		
		public static System.Random randNum;
		
		public static int CameraPositionX;
		public static int CameraPositionY;
		
		public static float CameraRotation;
		
		public static int GameMode;
		
		public static float MusicVolume;
		public static float SoundVolume;
		
		public static int MotorStream;
		public static bool PlayingTheme;
		
		public static int FrameCount;
		
		/// <summary>
		/// Decoded collision image, 4 bytes per pixel in row order at 960 pixels per row; a red
		/// channel above 128 marks a wall.
		/// </summary>
		public static byte[] LevelBuffer;
		
		public static float TapTimer;
	
		public static int CurrentLevel;
		/// <summary>
		/// Seconds spent in the current level, advanced only while not paused.
		/// </summary>
		public static float TimeCount;
		public static bool Paused;
		
		// big labyrinth state machine
		public static void OnEnterMainMenu()
		{
			// Each enter method sets the state, loads its textures, resets PressedMenu and starts
			// a fade-in; the matching leave method frees the same textures.
			_state = kState_MainMenu;

			LoadTexture((int)TextureNames.kTexture_MainMenu,"title");
			LoadTexture((int)TextureNames.kTexture_TapStart,"tapstart");
			
			PressedMenu = -1;
			FadeIn();
		}
		
		public static void OnLeaveMainMenu()
		{
			Buttons.RemoveAllButtons();
			DeleteTexture((int)TextureNames.kTexture_MainMenu);
			DeleteTexture((int)TextureNames.kTexture_TapStart);
		}
		
		public static void InputMainMenu(int positionx, int positiony)
		{
			// Ignoring taps during a fade, or after it ends but before Render acts on it, stops
			// one screen from starting two transitions.
			if(Fading == true || FadeFinished == true)
				return;

			// On the title screen, any tap counts as choosing entry 0, which RenderMainMenu maps
			// to the level select screen.
			PressedMenu = 0;
			StartEffect((int)SoundNames.kSound_MenuClick);
			
			if(PressedMenu != -1)
			{
				FadeOut();
			}
		}
		
		public static void RenderMainMenu()
		{
			// The switch happens here rather than in the input handler, so the screen changes only
			// once the fade-out has fully darkened it; any other value clears the flag and the
			// screen keeps running.
			if(FadeFinished == true)
			{
				switch(PressedMenu)
				{
					case 0:
						OnLeaveMainMenu();
						OnEnterLevelSelectMenu();
						return;
				}
				
				FadeFinished = false;
			}
			
			Textures[(int)TextureNames.kTexture_MainMenu].drawAtPoint(halfscreenWidth,halfscreenHeight);

			// TapTimer grows by 2 per second, so its integer part changes parity every half second
			// and the prompt blinks: at 0.3 s it is 0.6 (drawn), at 0.7 s it is 1.4 (hidden).
			TapTimer += dTime*2.0f;

			if(((int)TapTimer%2) == 0)
				Textures[(int)TextureNames.kTexture_TapStart].drawAtPoint(480,332);
			
			Buttons.Update(dTime);
			Buttons.Draw();
			
			UpdateFade(dTime);
		}
		
		public static void RenderTimeLeft()
		{
			int seconds;

			// For example, TimeCount 125.4 gives minutes 2 and seconds 5, drawn as "2:" and "05"
			// at two positions.
			int minutesleft = (int)(TimeCount/60.0f)%60;
			seconds = ((int)(TimeCount))%60;

			// show time 
			SampleDraw.SetFont(SampleDraw.smallFont);

			string str_time = String.Format ("{0}:",minutesleft);
			SampleDraw.DrawText(str_time,0xFFFFFFFF,450,14);
			
			str_time = String.Format ("{0:D2}",seconds);
			SampleDraw.DrawText(str_time,0xFFFFFFFF,480,14);
			
			// show best time
			int best_minutes = (int)(BestLevelTime[CurrentLevel]/60);
			int best_seconds = (int)(BestLevelTime[CurrentLevel]%60);
			int best_hundr = (int)(BestLevelTime[CurrentLevel]*100)%100; 
			
			str_time = String.Format ("Best - {0}:{1:D2}:{2:D2}",best_minutes, best_seconds, best_hundr);
			SampleDraw.DrawText(str_time,0xFFFFFFFF,840,14);
		}
		
		public static void MakePauseButtons()
		{
			// Resume gets id 0 and Quit id 1, matching InputInGame. Paused stops the timer and
			// physics, and the roll sound is muted because RenderInGame stops updating its volume
			// while paused.
			Buttons.RemoveAllButtons();

			Vector2 position = new Vector2(0.0f,0.0f);
						
			position.X = 416;
			position.Y = 202;			
			Buttons.CreateButton( (int)TextureNames.kTexture_ResumeButton, (int)TextureNames.kTexture_ResumeButton, position, 0 );
			position.Y = 292;			
			Buttons.CreateButton( (int)TextureNames.kTexture_QuitButton, (int)TextureNames.kTexture_QuitButton, position, 1 );
			
			Paused = true;
			soundPlayer[(int)SoundNames.kSound_BallRoll].Volume = 0.0f;
		}

		public static void OnEnterInGame()
		{
			_state = kState_InGame;

			SampleDraw.ClearSprite();

			LoadTexture((int)TextureNames.kTexture_Ball,"ball");
			LoadTexture((int)TextureNames.kTexture_Hole,"hole");
			LoadTexture((int)TextureNames.kTexture_Goal,"goal");
			
			// Asset names are 1-based, so level index 0 loads "level1" and "collision1".
			string str ="level" + (CurrentLevel+1);
			LoadTexture((int)TextureNames.kTexture_Level,str);
			str = "collision" + (CurrentLevel+1);
			LoadLevel(str);
			
			LevelComplete = false;
			
			// Fallback start used when the collision image holds no pure-green pixel.
			StartPosition.X = 50;
			StartPosition.Y = 50;
			
			NumHoles = 0;
			
			// Scans every pixel of the 960x544 image after LoadLevel and before the ball is
			// placed. It also blackens the marker pixels, which matters because a pure-red hole
			// marker would otherwise read as a wall in GetWall.
			for(int j=0;j<544;j++)
			{
				for(int i=0;i<960;i++)
				{
					Scan(i,j);
				}
			}
			
			Ball = StartPosition;
			
			// Levels 0-9, 10-19 and 20-29 each use their own rolling sound, which is reloaded per
			// level and disposed in OnLeaveInGame.
			if(CurrentLevel < 10)
				LoadSound((int)SoundNames.kSound_BallRoll,"ballroll");
			else if(CurrentLevel < 20)
				LoadSound((int)SoundNames.kSound_BallRoll,"ballroll2");
			else if(CurrentLevel < 30)
				LoadSound((int)SoundNames.kSound_BallRoll,"ballroll3");
			
			// The roll sound plays continuously; RenderInGame sets its rate and volume from the
			// ball speed every frame.
			StartEffect((int)SoundNames.kSound_BallRoll);
			soundPlayer[(int)SoundNames.kSound_BallRoll].Loop = true;
			soundPlayer[(int)SoundNames.kSound_BallRoll].PlaybackRate = 1.0f;
			Paused = false;

			PressedMenu = -1;
			FadeIn();

			TimeCount = 0.0f;
		}
		
		/// <summary>
		/// Classifies one pixel by exact RGB: pure green is the start, pure blue the goal, pure red
		/// a hole. A later start or goal pixel in row order overwrites an earlier one, and every
		/// red pixel adds its own hole, so a 2x2 red marker yields four overlapping holes.
		/// </summary>
		public static void Scan(int x, int y)
		{
			byte red, green, blue;
			
			// For example, x=10, y=2 gives (1920+10)*4 = 7720; the fourth byte at +3 is not read.
			int index = ((y*960+x)*4);
			bool bOn = false;
			
			red = LevelBuffer[index+0];
			green = LevelBuffer[index+1];
			blue = LevelBuffer[index+2];
				
			if(red == 0 && green == 255 && blue == 0)
			{
				StartPosition.X = x;
				StartPosition.Y = y;
				bOn = true;
			}
			
			if(red == 0 && green == 0 && blue == 255)
			{
				GoalPosition.X = x;
				GoalPosition.Y = y;
				bOn = true;
			}
			
			if(red == 255 && green == 0 && blue == 0)
			{
				Holes[NumHoles].X = x;
				Holes[NumHoles].Y = y;
				NumHoles++;
				bOn = true;
			}
			
			if(bOn == true)
			{
				LevelBuffer[index+0] = 0;
				LevelBuffer[index+1] = 0;
				LevelBuffer[index+2] = 0;
			}
			
		}
		
		/// <summary>
		/// Has no bounds check. MoveBall keeps its calls in range because the ball stays at least
		/// 16 pixels from each edge and the upper coordinates are clamped.
		/// </summary>
		public static byte GetWall(int x, int y)
		{			
			int index = ((y*960+x)*4);
			return LevelBuffer[index+0];
		}
		
		/// <summary>
		/// Any hole within 12 pixels sends the ball back to the start with zero velocity. The loop
		/// continues, so the remaining holes are tested against the start position.
		/// </summary>
		public static void CheckHoles()
		{
			for(int i=0;i<NumHoles;i++)
			{
				Vector2 vecMove = Ball - Holes[i];
				float dist = vecMove.Length();
				if(dist < 12)
				{					
					Ball = StartPosition;
					
					StartEffect( (int)SoundNames.kSound_LoseBall);
					Velocity.X = 0.0f;
					Velocity.Y = 0.0f;
				}
			}						
		}
		
		/// <summary>
		/// Reaching within 16 pixels of the goal unlocks the next level only if it is locked, so a
		/// completed level is not demoted. It then marks this level completed, keeps the faster
		/// time, saves at once and fades out. Level 29 is the last one with a successor check.
		/// </summary>
		public static void CheckGoal()
		{
			Vector2 vecMove = Ball - GoalPosition;
			float dist = vecMove.Length();
			if(dist < 16)
			{
				LevelComplete = true;
				StartEffect( (int)SoundNames.kSound_GoalSound);
				StopEffect( (int)SoundNames.kSound_BallRoll);
				
				if(CurrentLevel < 29 )
				{
					if(LevelLocked[CurrentLevel+1] == 1)
						LevelLocked[CurrentLevel+1] = 0;
				}
				LevelLocked[CurrentLevel] = 2;
				if(TimeCount < BestLevelTime[CurrentLevel])
					BestLevelTime[CurrentLevel] = TimeCount;
				
				SaveGame("/Documents/lab.sav");
				
				FadeOut();
				// Redraws the grid labels so the newly unlocked level shows its number on the next
				// level select screen.
				MakeLevelNumbers();
			}
		}
		
		public static void MoveBall(Vector2 vx)
		{
			// Velocity decays by 2% per substep and gains a tenth of the tilt push; for example,
			// tilt 0.5 at dTime 1/60 gives a push of about 0.167 and adds about 0.0167 per
			// substep.
			Velocity = Velocity*0.98f + vx/10.0f;
			float velLength = Velocity.Length();
			
			if(velLength > 3.0f)
				velLength = 3.0f;
			
			// Skips Normalize for a zero vector, which has no direction.
			if(velLength > 0)
			{
				// get normalized
				Velocity = Velocity.Normalize()*velLength;
			}
			
			Vector2 oldBallPosition = Ball;
			Ball += Velocity;
			// The screen edges reflect the velocity component and clamp the centre at the 16-pixel
			// radius.
			if(Ball.X < 16)
			{
				Velocity.X =-Velocity.X;
				Ball.X = 16;
			}
			
			if(Ball.Y < 16)
			{
				Velocity.Y =-Velocity.Y;
				Ball.Y = 16;
			}
			if(Ball.X > 944)
			{
				Velocity.X =-Velocity.X;
				Ball.X = 944;
			}
			
			if(Ball.Y > 528)
			{
				Velocity.Y =-Velocity.Y;
				Ball.Y = 528;
			}
			
			int nBX, nBY;
			nBX = (int)Ball.X;
			nBY = (int)Ball.Y;
			
			Vector2 point = new Vector2(0.0f,0.0f);
			float pointlen = 0.0f;
			
			bool bTouching = false;
			
			// Scans a 33x33 square around the centre. Wall pixels whose offset length falls in
			// (14, 16] lie on the ball's rim, and the farthest of them sets the contact direction.
			for(int k=0;k<=32;k++)
			{
				for(int l=0;l<=32;l++)
				{
					int x = Math.Min(nBX+l-16, 959);
					int y = Math.Min(nBY+k-16, 543);
					
					byte type;
					type = GetWall(x,y);
					if(type > 128)
					{
						Vector2 line = new Vector2(l-16, k-16);
						float len = line.Length();
						
						if(len <= 16 && len > 14)
						{
							bTouching = true;
							if(len > pointlen)
							{
								pointlen = len;
								point = line;
							}
						}
					}
					
				}
			}
			
			if(bTouching == true)
			{
				// On contact, the ball returns to its pre-step position and is pushed one pixel
				// away from the wall.
				Ball = oldBallPosition;

				point = point.Normalize();
				Ball -= point;
				
				lastvec = point;
				
				// Reflects the velocity about the contact normal, v - 2(n·v)n: with n=(1,0) and
				// v=(2,1) the result is (-2,1).
				Velocity -=2*point*((point.X*Velocity.X)+(point.Y*Velocity.Y));
			}
		}
		
		
		public static void OnLeaveInGame()
		{
			// Also disposes the roll sound, since OnEnterInGame loads a fresh one for each level.
			Buttons.RemoveAllButtons();
			
			sounds[(int)SoundNames.kSound_BallRoll].Dispose();
			soundPlayer[(int)SoundNames.kSound_BallRoll].Dispose();

			DeleteTexture((int)TextureNames.kTexture_Level);
			DeleteTexture((int)TextureNames.kTexture_Ball);
			DeleteTexture((int)TextureNames.kTexture_Hole);
			DeleteTexture((int)TextureNames.kTexture_Goal);
		}
		
		public static void InputInGame(int positionx, int positiony)
		{
			if(Fading == true || FadeFinished == true)
				return;

			// The first tap only pauses and shows Resume/Quit. The choice is then read from
			// Buttons.SelectedButton, which handleTap resets to -1 after every tap.
			if(!Paused)
				MakePauseButtons();

			PressedMenu = Buttons.SelectedButton;
			
			if(PressedMenu == 0)
			{
				Buttons.RemoveAllButtons();
				Paused = false;
			}
			
			if(PressedMenu == 1)
			{
				LevelComplete = true; // will force change in render
				FadeOut();
			}
		}
		
		public static void RenderInGame()
		{
			// The timer runs before the fade check, so time during the fade-in also counts.
			if(!Paused)
				TimeCount+=dTime;
						
			if(FadeFinished == true)
			{
				// After a fade-in the flag is simply cleared; after a fade-out with LevelComplete
				// set, control returns to level select.
				FadeFinished = false;
				
				if(LevelComplete == true)
				{
					OnLeaveInGame();
					MakeLevelNumbers();						// level button updates and new ball		
					OnEnterLevelSelectMenu();
					return;
				}
				
				switch(PressedMenu)
				{
					case 0:
						return;
				}
			}
			
			// Caps the step so one long frame cannot throw the ball far across the level.
			if(dTime > 0.10f)
				dTime = 0.10f;
			
			if(!LevelComplete && !Paused)
			{
				// Ten substeps of at most 3 pixels each; the Y tilt is negated so that the
				// screen's downward direction is positive Y.
				for(int i=0;i<10;i++)
					MoveBall(new Vector2(_accelerometer[0] * dTime * 20.0f, -_accelerometer[1] * dTime * 20.0f));
				
				float speed = Velocity.Length();
				if(speed > 3.0f)
					speed = 3.0f;
				
				// Speed 0..3 maps to a playback rate of 1..2.5 and a volume of 0..1.5.
				soundPlayer[(int)SoundNames.kSound_BallRoll].PlaybackRate = 1.0f + (speed*0.5f);
				soundPlayer[(int)SoundNames.kSound_BallRoll].Volume = (speed*0.5f);
				
				CheckHoles();
				CheckGoal();
			}
			
			// Draw order is level, holes, goal and then ball, so the ball appears on top.
			Textures[(int)TextureNames.kTexture_Level].drawAtPoint(halfscreenWidth,halfscreenHeight);	
			
			for(int i=0;i<NumHoles;i++)
			{
				Textures[(int)TextureNames.kTexture_Hole].drawAtPoint(Holes[i].X,Holes[i].Y);
			}
			Textures[(int)TextureNames.kTexture_Goal].drawAtPoint(GoalPosition.X,GoalPosition.Y);
			Textures[(int)TextureNames.kTexture_Ball].drawAtPoint(Ball.X,Ball.Y);
			
			RenderTimeLeft();
			
			Buttons.Update(dTime);
			Buttons.Draw();
			
			UpdateFade(dTime);
		}
		
		public static void MakeLevelNumbers()
		{
			// Clears old sprites, then draws numbers only on unlocked or completed cells of the
			// 10x3 grid with 74-pixel spacing: level 13 (j=1, i=2) sits at (278,174) with its
			// label at (295,191).
			SampleDraw.ClearSprite();
			Vector2 position = new Vector2(0.0f,0.0f);
			string str;
			
			for(int j=0;j<3;j++)
			{
				for(int i=0;i<10;i++)
				{
					position.X = i*74 + 130;
					position.Y = j*74 + 100;
					
					int level = j*10+i;
					if(LevelLocked[level] != 1)
					{
						str = String.Format("{0}",level+1);
						SampleDraw.DrawText(str,0xFFFFFFFF,(int)position.X+17,(int)position.Y+17);
					}
				}
			}
		}
		
		public static void MakeLevelSelectMenuButtons()
		{
			// Uses the same grid as MakeLevelNumbers, and each button id equals its level index.
			// The calibrate button uses id 600, outside the level range, so RenderLevelSelectMenu
			// can separate the two with PressedMenu < 100.
			Buttons.RemoveAllButtons();
			
			Vector2 position = new Vector2(0.0f,0.0f);
			
			for(int j=0;j<3;j++)
			{
				for(int i=0;i<10;i++)
				{
					position.X = i*74 + 130;
					position.Y = j*74 + 100;
					
					int level = j*10+i;
					if(LevelLocked[level] == 0)
						Buttons.CreateButton( (int)TextureNames.kTexture_LevelButton, (int)TextureNames.kTexture_LevelButton, position, level);
					else if(LevelLocked[level] == 1)
						Buttons.CreateButton( (int)TextureNames.kTexture_Lock, (int)TextureNames.kTexture_Lock, position, level);
					else if(LevelLocked[level] == 2)
						Buttons.CreateButton( (int)TextureNames.kTexture_LevelButtonCheck, (int)TextureNames.kTexture_LevelButtonCheck, position, level);
				}
			}
			
			position.X = 416;
			position.Y = 480;
			Buttons.CreateButton( (int)TextureNames.kTexture_CalibrateButton, (int)TextureNames.kTexture_CalibrateButton, position, 600 );
		}
		
		public static void OnEnterLevelSelectMenu()
		{
			_state = kState_LevelSelectMenu;

			LoadTexture((int)TextureNames.kTexture_MenuBack,"menuback");
			LoadTexture((int)TextureNames.kTexture_LevelButton,"levelbutton");
			LoadTexture((int)TextureNames.kTexture_LevelButtonCheck,"levelbuttoncheck");
			LoadTexture((int)TextureNames.kTexture_Lock,"lock");
			LoadTexture((int)TextureNames.kTexture_CalibrateButton,"calibratebutton");

			MakeLevelSelectMenuButtons();
			
			PressedMenu = -1;
			FadeIn();
		}
		
		public static void OnLeaveLevelSelectMenu()
		{
			Buttons.RemoveAllButtons();

			DeleteTexture((int)TextureNames.kTexture_MenuBack);
			DeleteTexture((int)TextureNames.kTexture_LevelButton);
			DeleteTexture((int)TextureNames.kTexture_LevelButtonCheck);
			DeleteTexture((int)TextureNames.kTexture_Lock);
			DeleteTexture((int)TextureNames.kTexture_CalibrateButton);
		}
		
		public static void InputLevelSelectMenu(int positionx, int positiony)
		{
			if(Fading == true || FadeFinished == true)
				return;

			// A tap on a locked level is ignored and starts no fade.
			PressedMenu = Buttons.SelectedButton;
			
			if(PressedMenu == 600)	// calibrate
			{
				FadeOut();
			}
			else if(PressedMenu != -1 && LevelLocked[PressedMenu] != 1)
			{
				StartEffect( (int)SoundNames.kSound_MenuClick);
				FadeOut();
			}
		}
		
		public static void RenderLevelSelectMenu()
		{
			if(FadeFinished == true)
			{
				// Ids 0..99 are level indexes; any other id falls through to the switch.
				if( PressedMenu < 100 && PressedMenu >= 0)
				{
					CurrentLevel = PressedMenu;
					OnLeaveLevelSelectMenu();
					OnEnterInGame();
					return;
				}
				switch(PressedMenu)
				{
					case 600:
						OnLeaveLevelSelectMenu();
						OnEnterCalibrateMenu();
						return;
						
					case 999:
						OnLeaveMainMenu();
						return;
				}
				
				FadeFinished = false;
			}
			
			Textures[(int)TextureNames.kTexture_MenuBack].drawAtPoint(halfscreenWidth,halfscreenHeight);
			
			Buttons.Update(dTime);
			Buttons.Draw();
			
			SampleDraw.DrawSprites();
			
			UpdateFade(dTime);
		}
		
		public static bool SaveGameExists(string filename)
		{
			isSaveFileExist  = File.Exists(filename);
			return isSaveFileExist;
		}
		
		public static void DeleteSaveFile(string filename)
		{
			isSaveFileExist = File.Exists(filename);
			
			if(isSaveFileExist)
			{
				File.Delete(filename);
			}
		}
		
		/// <summary>
		/// The file layout is 1000 Int32 lock states, 1000 Single best times, then 3 Single
		/// calibration values (8012 bytes), and it must match SaveGame's write order. When no file
		/// exists, the defaults set in LoadContent remain.
		/// </summary>
		public static void LoadGame(string filename)
		{
			isSaveFileExist = File.Exists(filename);
			
			if(!isSaveFileExist)
				return;
			
			using (FileStream fs = File.Open(filename, FileMode.Open))
			{
				BinaryReader reader = new BinaryReader(fs);
			 	
				for(int i = 0; i < 1000; i++) 
				{
					LevelLocked[i] = reader.ReadInt32();
				}
				
				for(int i = 0; i < 1000; i++) 
				{
					BestLevelTime[i] = reader.ReadSingle();
				}
				
				 Calibration[0] = reader.ReadSingle();
				 Calibration[1] = reader.ReadSingle();
				 Calibration[2] = reader.ReadSingle();
			}
		}
		
		public static void SaveGame(string filename)
		{
			// Clears any leftover temporary file before writing a new one.
			if(File.Exists(SAVETMP_FILE))
				File.Delete(SAVETMP_FILE);
			
			using (FileStream fs = File.Open(SAVETMP_FILE, FileMode.Create))
			{
				BinaryWriter writer = new BinaryWriter(fs);
				
				for(int i = 0; i < 1000; i++) 
				{
					writer.Write(LevelLocked[i]);
				}
				
				for(int i = 0; i < 1000; i++) 
				{
					writer.Write(BestLevelTime[i]);
				}
				writer.Write(Calibration[0]);
				writer.Write(Calibration[1]);
				writer.Write(Calibration[2]);
				
				// Closing before the move ensures the temporary file is complete and no longer
				// held open.
				fs.Close();
			}
			
			if(File.Exists(filename))
				File.Delete(filename);
			
			File.Move(SAVETMP_FILE,filename);
		}
		public static void MakeCalibrateMenuButtons()
		{
			Buttons.RemoveAllButtons();
		}
		
		public static void OnEnterCalibrateMenu()
		{
			_state = kState_CalibrateMenu;

			// The calibration screen draws its readout as text, so existing sprites such as the
			// level labels are cleared first.
			SampleDraw.ClearSprite();

			LoadTexture((int)TextureNames.kTexture_CalibrateBack,"calibrateback");

			MakeCalibrateMenuButtons();
			
			PressedMenu = -1;
			FadeIn();
		}
		
		public static void OnLeaveCalibrateMenu()
		{
			// Redraws the level labels that OnEnterCalibrateMenu cleared, before level select is
			// shown again.
			Buttons.RemoveAllButtons();

			DeleteTexture((int)TextureNames.kTexture_CalibrateBack);
			
			SampleDraw.ClearSprite();
			MakeLevelNumbers();
		}
		
		public static void InputCalibrateMenu(int positionx, int positiony)
		{
			if(Fading == true || FadeFinished == true)
				return;

			// Any tap confirms. Update skips the calibration correction in this state, so
			// _accelerometer holds the smoothed uncorrected tilt that becomes the new reference;
			// it is written to disk on the next SaveGame.
			PressedMenu = 1;
			
			if(PressedMenu != -1)
			{
				Calibration[0] = _accelerometer[0];
				Calibration[1] = _accelerometer[1];
				Calibration[2] = _accelerometer[2];
				StartEffect((int)SoundNames.kSound_MenuClick);
				FadeOut();
			}
		}
		
		public static void RenderCalibrateMenu()
		{
			if(FadeFinished == true)
			{
				switch(PressedMenu)
				{
					case 1:
						OnLeaveCalibrateMenu();
						OnEnterLevelSelectMenu();
						return;
				}
				
				FadeFinished = false;
			}
			
			Textures[(int)TextureNames.kTexture_CalibrateBack].drawAtPoint(halfscreenWidth,halfscreenHeight);
			
			Buttons.Update(dTime);
			Buttons.Draw();
			
			SampleDraw.SetFont(SampleDraw.mediumFont);
			// Shows the live smoothed readings so the player can hold the device still before
			// tapping.
			string str = String.Format("X:{0:0.00} Y:{1:0.00} Z:{2:0.00}",_accelerometer[0], _accelerometer[1],_accelerometer[2]);
			SampleDraw.DrawText(str, 0xffffffff, 480, 314);
			
			UpdateFade(dTime);
		}
		
		public static void StartEffect(int num)
		{
			// Volume is set on every play, so changes to SoundVolume apply to the next effect.
			soundPlayer[num].Play();
			soundPlayer[num].Volume = SoundVolume;
		}
		
		public static void StopEffect(int num)
		{
			soundPlayer[num].Stop();
		}
		
		public static void LoadTexture(int texnum, string name)
		{
			// Tries a .png asset first, then a .jpg, and sets clamping and linear filtering before
			// GameTexture.Init.
			Textures[texnum] = new GameTexture();
			
			string str = "Application/assets/" + name + ".png";
			string str2 = "/Application/assets/" + name + ".jpg";
			
			bool bExist = File.Exists(str);
			if(bExist)
				Textures[texnum].Texture = new Texture2D(str, false);
			else
			{
				bExist = File.Exists(str2);
				if(bExist)
					Textures[texnum].Texture = new Texture2D(str2, false);
			}
			
			Textures[texnum].Texture.SetWrap(TextureWrapMode.ClampToEdge);
			Textures[texnum].Texture.SetFilter(TextureFilterMode.Linear);
			Textures[texnum].Init();
		}
		
		public static void LoadLevel(string name)
		{
			// Looks for a .png first, then a .jpg. The decoded bytes are indexed by Scan and
			// GetWall as 4 bytes per pixel at a width of 960.
			string str = "Application/assets/" + name + ".png";
			string str2 = "/Application/assets/" + name + ".jpg";
			
			Image imgBuffer = null;
			bool bExist = File.Exists(str);
			if(bExist)
				imgBuffer = new Image(str);
			else
			{
				bExist = File.Exists(str2);
				if(bExist)
					imgBuffer = new Image(str2);
			}
			
			imgBuffer.Decode();
			LevelBuffer = imgBuffer.ToBuffer();
		}
		
		public static void LoadSound(int soundnum, string name)
		{
			string str = "/Application/assets/" + name + ".wav";

			sounds[soundnum] = new Sound(str);
			soundPlayer[soundnum] = sounds[soundnum].CreatePlayer();
		}
		
		public static void LoadSounds()
		{
			LoadSound((int)SoundNames.kSound_LoseBall,"loseball");
			LoadSound((int)SoundNames.kSound_NewBall,"newball");
			LoadSound((int)SoundNames.kSound_GoalSound,"goalsound");
			LoadSound((int)SoundNames.kSound_MenuClick,"menuclick");
		}
		
		public static void DeleteTexture(int texnum)
		{
			// An empty slot returns at once, so freeing a slot a second time does nothing.
			if(Textures[texnum] == null)
				return;
			
			Textures[texnum].sprite.Dispose();
			Textures[texnum].Texture.Dispose();
			Textures[texnum].Texture = null;
			Textures[texnum] = null;
		}
		
		static void LoadTextures()
		{
			// These textures stay loaded across screens; the fade overlay reuses the menu
			// background drawn in black.
			LoadTexture((int)TextureNames.kTexture_Fade,"menuback");
			LoadTexture((int)TextureNames.kTexture_QuitButton,"quitbutton");
			LoadTexture((int)TextureNames.kTexture_ResumeButton,"resumebutton");
		}
		
		public static void FadeOut()
		{
			// Moves FadeValue from 1 to 0, raising the overlay alpha from 0 to 255 so the screen
			// darkens.
			Fading = true;
			FadeFinished = false;
			FadeDirection = -1.0f;
			FadeValue = 1.0f;
		}
		
		public static void FadeIn()
		{
			Fading = true;
			FadeFinished = false;
			FadeDirection = 1.0f;
			FadeValue = 0.0f;
		}
		
		public static void UpdateFade(float ticks)
		{
			if(Fading == true)
			{
				// Advances at 4 units per second, so a fade lasts about 0.25 s, roughly 15 frames
				// at 60 fps.
				FadeValue += FadeDirection * ticks * 4;
				if(FadeDirection > 0.0f)
				{
					if(FadeValue > 1.0f)
					{
						FadeFinished = true;
						FadeValue = 1.0f;
						Fading = false;
					}
				}
				else
				{
					if(FadeValue < 0.0f)
					{
						FadeFinished = true;
						FadeValue = 0.0f;
						Fading = false;
					}
				}
		
				// The alpha follows the fade: FadeValue 0.25 gives an alpha of 191.
				Textures[(int)TextureNames.kTexture_Fade].drawInRectColor(0,0,screenWidth,screenHeight,0x00000000,0x00000000,0x00000000,(uint)((1.0f-FadeValue)*255));	// fade in or fade out
			}
		}
		
		static void Main (string[] args)
		{
		    // dT is the work time of the previous pass (its end minus its start); the first pass
		    // uses 0.016. Update and Render receive dT uncapped, while the screen methods read the
		    // capped dTime.
		    float time = 0.0f;
		    float currentTime = 0.016f;
		
		    Init();

			stopwatch.Start();
		    while (loop) 
			{
				float dT = currentTime - time;
				time = stopwatch.ElapsedMilliseconds/1000.0f;

				SystemEvents.CheckEvents();

				dTime = dT;
				if(dTime > 0.3f)
					dTime = 0.3f;

		        Update(dT);
		        Render(dT);
				currentTime = stopwatch.ElapsedMilliseconds/1000.0f;
		    }
		    Term();
		}

		static void LoadContent()
		{
			// Defaults are set before LoadGame so saved values override them, and only level 0
			// starts unlocked.
			Textures = new GameTexture[(int)TextureNames.kNumTextures];
			
			Buttons = new ButtonSystem();
			Particles = new ParticleSystem();
			
			_state = kState_MainMenu;
			
			randNum = new System.Random();

			screenWidth = SampleDraw.Width;
			screenHeight = SampleDraw.Height;
			halfscreenWidth = screenWidth/2;
			halfscreenHeight = screenHeight/2;
			
			ScreenWidthFactor = 320.0f/960.0f;
			ScreenHeightFactor = 480.0f/544.0f;

			LoadSounds();
			LoadTextures();
			
			// set default level and level times
			for(int i=0;i<1000;i++)
			{
				LevelLocked[i] = 1;
			}
			for(int i=0;i<1000;i++)
			{
				BestLevelTime[i] = 5999.0f;
			}
			
			LevelLocked[0] = 0;

			LoadGame("/Documents/lab.sav");
			MakeLevelNumbers(); // how many level buttons are unlocked
			
			OnEnterMainMenu();
		}

		static bool Init ()
		{
			// SampleDraw must be initialised before LoadContent, which reads SampleDraw.Width and
			// Height.
			graphics = new GraphicsContext();
			SampleDraw.Init(graphics);
			
			MusicVolume = 0.5f;
			SoundVolume = 1.0f;
			
			LoadContent();

			return true;
		}
		
		static void Term ()
		{
			// finalize draw utility
			SampleDraw.Term();
			// terminate graphics
			graphics.Dispose();
		}
		
		public static float RadianToDegree (float angle)
		{
		    return angle * 180.0f / (float)Math.PI;
		}

		static bool Update (float dT)
		{
		    // An all-zero acceleration is treated as no sensor data and skips the correction.
		    // Otherwise each axis is turned into an angle with asin and the calibration angle is
		    // subtracted: reading 0.7 (about 44.4°) with calibration 0.5 (30°) gives sin(14.4°) ≈
		    // 0.249.
		    MotionData motionData = Motion.GetData(0);
			GamePadData data = GamePad.GetData(0);

			Vector3 accelData = motionData.Acceleration;			
			if(!(motionData.Acceleration.X == 0.0f && 
				motionData.Acceleration.Y == 0.0f && 
				motionData.Acceleration.Z == 0.0f) &&
				_state != kState_CalibrateMenu)	// yes - calibrate
			{
				if(accelData.X < -1.0) accelData.X = -1.0f;
				if(accelData.X >  1.0) accelData.X =  1.0f;
				if(accelData.Y < -1.0) accelData.Y = -1.0f;
				if(accelData.Y >  1.0) accelData.Y =  1.0f;
				if(accelData.Z < -1.0) accelData.Z = -1.0f;
				if(accelData.Z >  1.0) accelData.Z =  1.0f;

				accelData.X = (float)Math.Sin (Math.Asin(accelData.X) -  Math.Asin(Calibration[0]));
				accelData.Y = (float)Math.Sin (Math.Asin(accelData.Y) -  Math.Asin(Calibration[1]));

				if(accelData.Z > 0.0f)
				{
					accelData.Y = -accelData.Y;		// psvita screen faces down
				}
			}
			// The left stick adds a quarter-weight push, so the game is also playable without
			// tilting.
			accelData.X += data.AnalogLeftX * 0.25f;
			accelData.Y += -data.AnalogLeftY * 0.25f;
			
			if(accelData.X < -1.0) accelData.X = -1.0f;
			if(accelData.X >  1.0) accelData.X =  1.0f;
			if(accelData.Y < -1.0) accelData.Y = -1.0f;
			if(accelData.Y >  1.0) accelData.Y =  1.0f;
			if(accelData.Z < -1.0) accelData.Z = -1.0f;
			if(accelData.Z >  1.0) accelData.Z =  1.0f;
			
			// Exponential smoothing keeps 90% of the old value; after a step change about 90% of
			// the new value is reached in 22 frames (0.9^22 ≈ 0.098).
			_accelerometer[0] = _accelerometer[0] * 0.9f + accelData.X*0.1f;
			_accelerometer[1] = _accelerometer[1] * 0.9f + accelData.Y*0.1f;
			_accelerometer[2] = _accelerometer[2] * 0.9f + accelData.Z*0.1f;
		    
		    return true;
		}
		
		public static void handleTap(int positionx, int positiony)
		{
			switch(_state)
			{
				case kState_MainMenu:
					InputMainMenu(positionx,positiony);
					break;

				case kState_LevelSelectMenu:
					InputLevelSelectMenu(positionx,positiony);
					break;

				case kState_CalibrateMenu:
					InputCalibrateMenu(positionx,positiony);
					break;

				case kState_InGame:
					InputInGame(positionx,positiony);
					break;
			}
			
			// Resetting after dispatch stops the next tap from reusing this selection.
			Buttons.SelectedButton = -1;
		}
		
		public static void handleMove(int positionx, int positiony)
		{
			switch(_state)
			{
				case kState_CalibrateMenu:
				case kState_InGame:
				case kState_MainMenu:
				case kState_LevelSelectMenu:
					// Move events only update button highlighting; they never trigger a screen
					// change.
					Buttons.CheckHighlight(positionx,positiony);
					break;
			}
		}

		static bool Render (float dT)
		{
			// clear screen
		    graphics.SetClearColor(0.0f, 0.0f, 0.0f, 0.0f);
		    graphics.Clear();

			SampleDraw.projectionMatrix = Matrix4.Ortho(0.0f, SampleDraw.Width, 0.0f, SampleDraw.Height, 0.0f, 32768.0f);

			int locX = 0, locY = 0;

			// check for touch events...
			foreach (TouchData touch in Touch.GetData(0)) 
			{
				// Touch coordinates run from -0.5 to 0.5, so adding 0.5 and scaling gives pixels:
				// touch.X 0 maps to 480 on a 960-wide screen.
				locX = (int)(((touch.X +0.5f) * SampleDraw.Width));
				locY = (int)(((touch.Y +0.5f) * SampleDraw.Height));
				
				if(touch.Status == TouchStatus.Down)
					handleTap(locX,locY);
				
				if(touch.Status == TouchStatus.Move)
				{
					handleMove(locX,locY);
				}
			}
			
			// In game and on the calibration screen, sprites are cleared on every 31st frame, when
			// FrameCount passes 30.
			if(_state == kState_InGame || _state == kState_CalibrateMenu)
			{
				FrameCount++;
				if(FrameCount>30)
				{
					SampleDraw.ClearSprite();
					FrameCount = 0;
				}
			}
			
			switch(_state)
			{
				case kState_MainMenu:
					RenderMainMenu();
					break;
				
				case kState_InGame:
					RenderInGame();
					break;
				
				case kState_LevelSelectMenu:
					RenderLevelSelectMenu();
					break;
				
				case kState_CalibrateMenu:
					RenderCalibrateMenu();
					break;
			}

			// present buffer
		    graphics.SwapBuffers();

	    	return true;
		}
	}
}
