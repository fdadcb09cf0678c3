/*
 * Runs a portrait falling-pair puzzle: a two-block piece hangs at the top while the player moves
 * and rotates it, then it falls into a six-column board, and any same-colour group holding at
 * least two star blocks is cleared and scored, with cascades raising a chain multiplier. All state
 * lives in fields of the single game class, and Update drives a menu (gamemode 0) and a play mode
 * (gamemode 100) whose gamestate runs 1 aim, 2 fall, 3 match check, 4 settle, back to 3 or 1, or
 * to 5 on game over. Draw renders from those same fields, though it also counts down the landing
 * squash of each cell. Effects, particles and burst points live in fixed-size parallel arrays in
 * which a zero life or zero x marks a free slot. The high score, rating flag and tutorial flag
 * persist through IsolatedStorageSettings and are loaded before the first game is set up.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System.IO.IsolatedStorage;

namespace PENKUdroid
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class Game1 : Game
	{
		/// <summary>
		/// Display strings, all assigned by localmytext during Initialize; Draw measures them to
		/// centre them, so they must be set before the first frame.
		/// </summary>
		string highscoreText;
		string scoreText;
		string levelupText;
		string chainText;
		string comboText;
		string swipeText;
		string flickText;
		string tapText;
		string fadeText;
		string connectText;
		string connectText2;
		string quitText;
		string lastscoreText;
		string backText;
		string rateText;
		string swipe2Text;
		string flick2Text;
		string swipemodeText;
		string tapmodeText;
		string dropSwipeText;
		string dropTapText;

		GraphicsDeviceManager graphics;
		SpriteBatch _spriteBatch;
		SpriteFont myFont;
		int vheight;
		int vwidth;
		/// <summary>
		/// 0 shows the menu or help page and 100 is play; Draw treats any value from 100 to 199 as
		/// play, Update only 100.
		/// </summary>
		int gamemode = 0;
		bool tutorialcomplete = false;

		/// <summary>
		/// dragtotal accumulates horizontal finger travel in pixels between column steps (positive
		/// means leftward) and is also the offset of the faint copy of the piece; lastY and
		/// flicktotal track downward flick speed.
		/// </summary>
		int dragtotal;
		int lastY;
		int flicktotal;
		/// <summary>
		/// doingFX is raised by type 1 effects and holds the settle step in gamestate 4, passiveFX
		/// covers the other types; either one makes Update call updateFX, which recomputes both
		/// from the live slots.
		/// </summary>
		bool passiveFX = false;
		int fingerX;
		int fingerY;
		bool movepiece;


		/// <summary>
		/// bandalpha is the opacity of the band above the piece and drops by speed once per delayer
		/// cycle; the piece falls on its own once it is under 0.05. delayer cycles from 30 down to
		/// 0 and paces effects, pulse and the band.
		/// </summary>
		float bandalpha;
		float speed;
		int delayer = 0;
		/// <summary>
		/// Screen shake offsets added to board drawing; quake counts the frames of random shake,
		/// each offset from -8 to 7 pixels.
		/// </summary>
		int bqx = 0, bqy = 0, quake = 0;

		/// <summary>
		/// score is what is shown; scored is earned but not yet shown, and Update moves it into
		/// score a little per frame. tot and totspecial are the size and star count of the group
		/// last flood-filled.
		/// </summary>
		int score = 0;
		int tot = 0;
		int totspecial = 0;
		int scored = 0;
		int highscore = 0;

		/// <summary>
		/// phase is the chain multiplier: it starts at 1 for each placed piece and rises once per
		/// match pass that clears something. combo counts the groups cleared during that piece's
		/// chain.
		/// </summary>
		int phase = 1, combo = 0;
		/// <summary>
		/// border is the screen x of board column 2.
		/// </summary>
		int level = 1, border;
		/// <summary>
		/// Cell codes 1 to 6 are colours; adding 90 marks a star of that colour, and 99 marks a
		/// wall.
		/// </summary>
		int shape1, shape2;
		int next1, next2;
		/// <summary>
		/// Board coordinates of the two blocks of the active piece; a block that has landed gets x
		/// 9, a wall column, which both stops it falling further and hides it in Draw.
		/// </summary>
		int px1, py1, px2, py2;
		bool foundArea = false;
		bool doingFX = false;
		/// <summary>
		/// Fifty effect slots held as parallel arrays; a slot is free while its FXlife is 0.
		/// FXframe is an animation counter for most types but a fixed sideways drift for type 5.
		/// </summary>
		int[] FXtype = new int[50];
		int[] FXxx = new int[50];
		int[] FXyy = new int[50];
		int[] FXvalue = new int[50];
		int[] FXlife = new int[50];
		int[] FXframe = new int[50];

		int lastX, offsetY;
		/// <summary>
		/// ss is the pixel size of one cell in the sprite sheet; es1 to es3 are the widths of the
		/// three sliding game-over bars.
		/// </summary>
		int ss, es1, es2, es3;
		/// <summary>
		/// Extra thickness of the background stripes after a clear, counted down every other frame.
		/// </summary>
		int pulse = 0;
		/// <summary>
		/// Two hundred falling particles; PTx 0 marks a free slot and PTseed offsets each one's
		/// sideways sway.
		/// </summary>
		int[] PTx = new int[200];
		int[] PTy = new int[200];
		int[] PTcolour = new int[200];
		int[] PTseed = new int[200];
		/// <summary>
		/// Two hundred expanding ring points: centre, current position, index on a 16-step circle
		/// and radius; BPpx 0 marks a free slot.
		/// </summary>
		int[] BPcx = new int[200];
		int[] BPcy = new int[200];
		int[] BPpx = new int[200];
		int[] BPpy = new int[200];
		int[] BPpn = new int[200];
		int[] BPpr = new int[200];

		int flickrcount;
		float flickr = 0.01f;
		/// <summary>
		/// Opacity of the red warning line, bouncing between about 0.5 and 0.9 in steps of 0.05.
		/// </summary>
		float glow = 0.0f;
		float glowdir = 0.05f;

		/// <summary>
		/// paused freezes play and shows the option panel, and pausedexit swaps it for a quit
		/// prompt. trackfinger selects the move mode in which the piece jumps to a touched column
		/// instead of stepping per swipe.
		/// </summary>
		bool paused = false;
		bool pausedexit = false;
		bool trackfinger = false;
		Color PenkuP = new Color(126, 107, 120);
		/// <summary>
		/// rot counts down the frames of the rotation slide; the rot offsets are pixel
		/// displacements of each drawn block, eased back to 0 by Update.
		/// </summary>
		int rot, rot1x, rot1y, rot2x, rot2y;
		int vpheight;
		int vpwidth;
		/// <summary>
		/// tutorial is the current tutorial stage 1 to 7, or 0 when off; tutdir and tutcount drive
		/// the scripted finger and the stage timer.
		/// </summary>
		int tutorial = 1, tutdir = 1, tutcount = 1;
		float ts;
		Random rnd = new Random();

		Texture2D blockTexture;
		Texture2D penkuSheet;
		Texture2D blockTrans;
		Texture2D logoTexture;
		Texture2D vignette;
		Texture2D helpimage;
		Texture2D looklogo;

		/// <summary>
		/// Play substate: 1 aim, 2 fall, 3 check matches, 4 settle, 5 game over. lev counts placed
		/// pieces toward the next level.
		/// </summary>
		int gamestate = 1, lev = 1;

		bool dropping;
		int arcadeLevel = 1;
		int arcadeUnlocked = 1;
		int swipespeed = 20;
		int colorscheme = 0;
		int offsetStep = 10;
		/// <summary>
		/// Board cell size on screen in pixels, set to a sixteenth of the screen height in
		/// LoadContent.
		/// </summary>
		int bs = 80;


		/// <summary>
		/// vertical is true while the piece is stacked in one column; swipedrop enables dropping
		/// the piece with a downward flick.
		/// </summary>
		bool vertical = true;
		bool swipedrop = true;

		/// <summary>
		/// Board of cell codes indexed [column, row]: columns 2 to 7 and rows 0 to 14 are playable,
		/// while columns 0, 1, 8, 9 and row 15 hold walls of 99.
		/// </summary>
		public int[,] gamearray = new int[10, 25];
		/// <summary>
		/// Marks of the current flood fill: 1 for a plain block, 90 for a star.
		/// </summary>
		public int[,] delete = new int[10, 25];
		/// <summary>
		/// Frames left of the squash drawn on a block that has just landed.
		/// </summary>
		public int[,] drawblockfx = new int[10, 25];
		public int[,] shapes = new int[2, 2];
		Sound clink;
		Sound tone;
		Sound crystal;
		Sound pop;
		Sound levsound;
		Sound oversound;
		Sound vibe;
		bool mute = false;
		bool hasrated = false;
		/// <summary>
		/// Frames left showing the level-up text, which also rises as this counts down.
		/// </summary>
		int levelup = 0;
		bool howtoplay = false;


		/// <summary>
		/// Locks the game to full-screen portrait and sets the content folder used by every
		/// Content.Load call.
		/// </summary>
		public Game1()
		{
			graphics = new GraphicsDeviceManager(this);
			graphics.SupportedOrientations = DisplayOrientation.PortraitDown;
			graphics.IsFullScreen = true;
			Content.RootDirectory = "Content";
		}
		/// <summary>
		/// Fills every display string; it must run before Draw, which measures them.
		/// </summary>
		public void localmytext() {
			highscoreText = "HIGHSCORE";
			scoreText = "SCORE";
			levelupText = "LEVEL UP ";
			chainText = "CHAIN X";
			comboText = "COMBO X";
			swipeText = "SWIPE TO MOVE";
			flickText = "FLICK TO DROP";
			tapText = "TAP TO ROTATE";
			fadeText = "DROPS ON FADE";
			connectText = "CONNECT 2 STARS";
			connectText2 = "TO SCORE";
			quitText = "QUIT GAME";
			backText = "BACK";
			lastscoreText = "Last Score";
			rateText = "RATE";
			swipe2Text = "OR JUMP TO FINGER";
			flick2Text = "OR TAP TOP BAR AREA";
			swipemodeText = "MOVE: SWIPE";
			tapmodeText = "MOVE: TAP";
			dropSwipeText = "DROP: FLICK";
			dropTapText = "DROP: TAP TOP";

			
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			// Only these gestures are reported, so Update's gesture loops see taps, drags and drag
			// ends; the viewport and display sizes read here are needed by LoadContent.
			TouchPanel.EnabledGestures = GestureType.Tap | GestureType.DragComplete | GestureType.HorizontalDrag | GestureType.VerticalDrag;
			vheight = graphics.GraphicsDevice.Viewport.Height;
			vwidth = graphics.GraphicsDevice.Viewport.Width;
			vpwidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
			vpheight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
			localmytext ();
			

			base.Initialize();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			// Create a new SpriteBatch, which can be used to draw textures.
			_spriteBatch = new SpriteBatch(GraphicsDevice);
			clink = new Sound(Content.Load<SoundEffect>("magicmallet_c"), 1.0f);
			tone = new Sound(Content.Load<SoundEffect>("tonal_collisions_organic_C_octave"), 1.0f);
			crystal = new Sound(Content.Load<SoundEffect>("magic_crystal_interface_29"), 1.0f);
			pop = new Sound(Content.Load<SoundEffect>("pop_19"), 1.0f);
			levsound = new Sound(Content.Load<SoundEffect>("levelup_03"), 1.0f);
			oversound = new Sound(Content.Load<SoundEffect>("ice_freeze_crack_10"), 1.0f);
			vibe = new Sound(Content.Load<SoundEffect>("velvet_vibe_C"), 1.0f);
			// loadState below replaces this with the stored value.
			hasrated = true;

			myFont = Content.Load<SpriteFont>("segoe");

			// Chooses cell size, sheet cell size and text scale by screen height; the assignments
			// below then replace all three.
			if (vheight > 1300) { bs = 120; ss = 120; ts = 1.5f; }
			else
				if (vheight > 1000) { bs = 80; ss = 80; ts = 1f; }
				else { bs = 50; ss = 50; ts = 0.62f; }


			//--------------- its a hd tablet
			penkuSheet = Content.Load<Texture2D>("Textures/penkusheetV2paper1600");
			// The sheet is cut into 200-pixel cells, so ss is fixed whatever the branch above
			// chose.
			ss = 200;


			// Sixteen rows fill the height: fifteen board rows plus the score row. For a
			// 1280-pixel screen bs is 80, ts is 1.0 and swipespeed is 26.
			bs = vheight / 16;
			ts = bs / 80f;
			swipespeed = (bs / 3);
			blockTexture = Content.Load<Texture2D>("Textures/block");
			blockTrans = Content.Load<Texture2D>("Textures/trans");
			logoTexture = Content.Load<Texture2D>("Textures/logo720");
			vignette = Content.Load<Texture2D>("Textures/vignette");
			helpimage = Content.Load<Texture2D>("Textures/penkuinfo");
			looklogo = Content.Load<Texture2D>("Textures/looklogo");
			// State is loaded before setupGame because setupGame reads tutorialcomplete to decide
			// whether the tutorial runs.
			loadState();
			setupGame();
			flickrcount = 100;
		}

		/// <summary>
		/// Are we signed in for Game Center?
		/// </summary>
		public static bool IsSignedIntoGameCenter() {
			return false;
		}
		
		/// <summary>
		/// Get the currently signed in gamer.
		/// </summary>
		public static SignedInGamer GetSignedInGamer() {
			return null;
		}
		/// <summary>
		/// Save score to Game Center.
		/// </summary>
		public static void SaveScoreToIosGameCenter(string category, long hscore) {
		}
		/// <summary>
		/// Promotes the preview pair to the active piece, starting vertically in column 4 with
		/// block 1 in row 0, and rolls a new preview. rnd.Next(1, maxshapes) excludes the upper
		/// bound, so colours are 1 to 4 on level 1, 1 to 5 on level 2, 1 to 6 later, and only 1
		/// during the tutorial. It also restarts the band fade and the game-over bar widths.
		/// </summary>
		public void newShapes() {
			px1 = 4; py1 = 0;
			px2 = 4; py2 = 1;
			int maxshapes = 7;
			shape1 = next1;
			shape2 = next2;
			es1 = es2 = es3 = 0;

			if (level == 1) {
				maxshapes = 5;
			}
			if (level == 2) {
				maxshapes = 6;
			}
			int chance1 = rnd.Next(1, 100);
			int chance2 = rnd.Next(1, 100);

			if (tutorial > 0) {
				maxshapes = 2;	
			}
			
			next1 = rnd.Next(1, maxshapes);
			next2 = rnd.Next(1, maxshapes);
			// Each roll is 1 to 99, so a preview block becomes a star on 61 to 99, 39 values in
			// 99.
			if (chance1 > 60) {
				next1 += 90;
			}
			if (chance2 > 60) {
				next2 += 90;
			}
			offsetY = 0;
			vertical = true;
			bandalpha = 1.0f;
			lastX = 0;
		}
		/// <summary>
		/// Resets every counter for a new game, picks one of ten colour schemes, centres the board
		/// and rebuilds the walls.
		/// </summary>
		public void setupGame() {
			tutdir = 1;
			tutcount = 0;
			if (tutorialcomplete) {
				tutorial = 0;
			} else {
				tutorial = 1;
			}
			fingerX = vwidth / 2 - (bs / 2);
			fingerY = bs * 4;
			passiveFX = false;
			level = 1;
			lev = 0;
			phase = 1;
			combo = 0;
			pulse = 0;
			bqx = 0;
			colorscheme = rnd.Next(0, 10);
			bqy = 0;
			quake = 0;
			score = 0;
			tot = 0;
			totspecial = 0;
			scored = 0;
			speed = 0.07f;
			glow = 0.7f;
			glowdir = 0.05f;
			rot = 0;
			// Three cells left of centre puts the six playable columns in the middle of the
			// screen.
			border = vwidth / 2 - (bs * 3);
			vertical = true;
			px1 = 3; py1 = 0;
			px2 = 3; py2 = 1;
			shape1 = 1; shape2 = 2;
			next1 = 3; next2 = 4;
			// Called twice so that both the active piece and the preview come from random rolls
			// rather than the fixed starting values above.
			newShapes();
			newShapes();
			gamestate = 1;
			offsetY = 0;
			// While falling the piece moves bs/5 pixels per frame, so one row takes about six
			// frames (bs 80: 16, 32, 48, 64, 80, 96 > 80).
			offsetStep = bs / 5;
			// Clears rows 0 to 15 and writes 99 into columns 0, 1, 8 and 9 and the floor row 15;
			// 99 never equals a colour or a colour plus 90, so walls never join a group.
			for (int x = 0; x < 10; x++) {
				for (int y = 0; y < 16; y++) {
					drawblockfx[x, y] = 0;
					gamearray[x, y] = 0;
					if (y > 14) { gamearray[x, y] = 99; }
					gamearray[0, y] = 99; gamearray[1, y] = 99; gamearray[8, y] = 99; gamearray[9, y] = 99;
				}
			}
			

		}

		/// <summary>
		/// One frame of gravity after a clear. offsetY grows by half the falling step; until it
		/// passes bs only the drawing shifts and dropping stays true. When it passes, every block
		/// with an empty cell below moves down one row, scanning each column from row 13 upward so
		/// a hanging stack moves together by exactly one row. The caller clears dropping first, so
		/// a step that moves nothing leaves it false and ends settling.
		/// </summary>
		public void dropBlocks() {
			offsetY+= (offsetStep/2);

			if (offsetY > bs) {
				offsetY = 0;
				for (int x = 0; x < 10; x++) {
					for (int y = 13; y > 1; y--) {
						if (gamearray[x, y + 1] == 0 && gamearray[x, y] > 0) {
							dropping = true;
							gamearray[x, y + 1] = gamearray[x, y];
							gamearray[x, y] = 0;
							// Plays the landing tone when the moved block now rests on something.
							if (gamearray[x, y + 2] > 0 && !mute) {
								tone.Play();
							}
						}
					}
				}
			} else { dropping = true; }
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Clears flood-fill marks over the playable area only, the only cells a fill can reach.
		/// </summary>
		public void clearDelete() {
			for (int x = 2; x < 8; x++) {
				for (int y = 0; y < 15; y++) {

					delete[x, y] = 0;
				}
			}
		}

		/// <summary>
		/// Recursive flood fill that marks every 4-connected cell of the same colour, plain or
		/// star. Stars are marked 90 and plain blocks 1 so parseArea can count both. Rightward and
		/// downward steps need no bounds checks because the wall columns and floor row hold 99,
		/// which matches no colour; the xx &gt; 0 and yy &gt; 0 tests guard the array edges. The
		/// mark set before recursing stops a cell being visited twice.
		/// </summary>
		public void parseSquare(int xx, int yy) {
			int colr = gamearray[xx, yy];
			delete[xx, yy] = 1;
			// An empty cell is marked but not grown.
			if (colr == 0) { return; }
			// A star is compared by its base colour, so plain and star blocks of one colour link.
			if (colr > 90) {
				delete[xx, yy] = 90;
				colr -= 90;
			}

			if (gamearray[xx + 1, yy] == colr || gamearray[xx + 1, yy] == colr + 90) {
				if (delete[xx + 1, yy] == 0) { parseSquare(xx + 1, yy); }
			}
			if (xx > 0) {
				if (gamearray[xx - 1, yy] == colr || gamearray[xx - 1, yy] == colr + 90) {
					if (delete[xx - 1, yy] == 0) { parseSquare(xx - 1, yy); }
				}
			}

			if (gamearray[xx, yy + 1] == colr || gamearray[xx, yy + 1] == colr + 90) {
				if (delete[xx, yy + 1] == 0) { parseSquare(xx, yy + 1); }
			}
			if (yy > 0) {
				if (gamearray[xx, yy - 1] == colr || gamearray[xx, yy - 1] == colr + 90) {
					if (delete[xx, yy - 1] == 0) { parseSquare(xx, yy - 1); }
				}
			}
		}

		/// <summary>
		/// Counts marked cells into tot and marked stars into totspecial; checkArea reads both
		/// right after each fill.
		/// </summary>
		public void parseArea() {
			tot = 0;
			totspecial = 0;
			for (int x = 2; x < 8; x++) {
				for (int y = 0; y < 15; y++) {

					if (delete[x, y] > 0) { tot++; }
					if (delete[x, y] == 90) { totspecial++; }
				}
			}
		}

		/// <summary>
		/// Removes every marked cell, leaving a tumbling block effect (type 5) with a random
		/// sideways drift of -10 to 9 pixels per tick, and for a star also a flying star (type 2);
		/// positions are screen pixels from the board column and row.
		/// </summary>
		public void deleteArea() {
			int shine = 0;
			for (int x = 2; x < 8; x++) {
				for (int y = 0; y < 15; y++) {
					shine++;
					if (shine > 3) { shine = 0; }
					if (delete[x, y] > 0)
					{
						if (gamearray[x, y] < 90)
						{
							addFX(5, ((x - 2) * bs) + border, y * bs, gamearray[x, y], 100, rnd.Next(-10, 10));
						}
						else
						{
							addFX(2, ((x - 2) * bs) + border, y * bs, gamearray[x, y] - 90, 50, 0);
							addFX(5, ((x - 2) * bs) + border, y * bs, gamearray[x, y] - 90, 100, rnd.Next(-10, 10));
						}
						gamearray[x, y] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Flood-fills from each occupied cell and scores any group holding at least two stars,
		/// clearing marks after every cell. At phase 1 a group of 7 with 2 stars earns 70 plus 20
		/// for the blocks past 5, so 90; with 3 stars it adds 150 more, and at phase 2 every term
		/// doubles. A group of 13 adds another 40 and shakes the screen. foundArea tells Update
		/// whether to run gravity and check again.
		/// </summary>
		public void checkArea() {
			clearDelete();
			foundArea = false;
			for (int x = 2; x < 8; x++) {
				for (int y = 0; y < 15; y++) {
					if (gamearray[x, y] > 0) { parseSquare(x, y); }

					// Runs even when no fill started, giving tot 0 and totspecial 0, so nothing is
					// scored for empty cells.
					parseArea();
					if (totspecial > 1) {
						combo++;
						// Thickens the background stripes, more for later chain passes.
						pulse = 8 * phase;
						foundArea = true;
						if (!mute) { crystal.Play(); }
						scored += ((tot * 10) * phase);
						if (totspecial > 2) { scored += ((totspecial * 50) * phase); }
						if (tot > 5) {
							scored += (((tot - 5) * 10) * phase);
							if (tot > 5) {
								addFX(6, border + ((x - 1) * bs), y * bs, tot, 90, 1);
								addBurst(border + ((x - 1) * bs), y * bs, 1, (bs / 2));
								if (!mute) { pop.Play(); }
							}
						}
						if (tot > 11) {

							scored += (((tot - 11) * 20) * phase);
							quake = 40;

						}
						// Deleting inside the scan means cells later in the scan see the cleared
						// board.
						deleteArea();
					}
					// Marks are cleared after each start cell, so a group that did not score is
					// simply filled again from each of its cells.
					clearDelete();
				}
			}
		}

		/// <summary>
		/// Stores an effect in the first free slot (FXlife 0) and raises both effect flags so
		/// Update starts calling updateFX; when all 50 slots are live the effect is dropped.
		/// </summary>
		public void addFX(int type, int xx, int yy, int value, int life, int frame) {
			doingFX = true;
			passiveFX = true;
			int hole = 0;
			bool foundhole = false;
			while (!foundhole) {
				if (FXlife[hole] == 0) {
					foundhole = true;
					FXlife[hole] = life;
					FXxx[hole] = xx;
					FXyy[hole] = yy;
					FXvalue[hole] = value;
					FXtype[hole] = type;
					FXframe[hole] = frame;
				}
				hole++;
				if (hole == 50) { foundhole = true; }
			}
		}

		/// <summary>
		/// Ages every live effect by one tick, moves it by type and rebuilds doingFX and passiveFX
		/// from what is still alive, so Update stops calling once every slot has expired. Update
		/// calls it on every other frame.
		/// </summary>
		public void updateFX(GameTime gameTime) {
			if (paused) { return; }
			doingFX = false;
			passiveFX = false;
			for (int i = 0; i < 50; i++) {
				if (FXlife[i] > 0) {
					FXlife[i]--;
					// Types 3 and 4 are the chain and combo banners; Draw times their slide in and
					// out from FXlife alone.
					if (FXtype[i] == 3 || FXtype[i] == 4) { passiveFX = true; }
					// Type 6, the group size number, rises one pixel a tick while FXframe feeds
					// its text scale.
					if (FXtype[i] == 6) {
						passiveFX = true;
						FXframe[i]++;
						FXyy[i]--;

					}
					// Type 5 falls a quarter cell per tick and drifts sideways by its fixed
					// FXframe.
					if (FXtype[i] == 5) {
						passiveFX = true;
						FXyy[i] = FXyy[i] + (bs / 4);
						FXxx[i] = FXxx[i] + FXframe[i];

					}
					// Type 1 steps its sheet frame up to 7 during its last five ticks and is the
					// only type that sets doingFX.
					if (FXtype[i] == 1) {
						doingFX = true;
						if (FXlife[i] < 6) {
							if (FXframe[i] < 7) {
								FXframe[i]++;
							}
						}
					}
					if (FXtype[i] == 2) {
						//flying star animation
						passiveFX = true;
						// Sways sideways with the game clock and rises a quarter cell per tick.
						double newx = FXxx[i] - (2 * (float)Math.Sin(((float)gameTime.TotalGameTime.TotalSeconds * Math.PI) / 1));
						FXxx[i] = (int)newx;
						FXyy[i] = FXyy[i] - (bs / 4);
						// Undoes the decrement above, so a flying star lives until it leaves the
						// screen at the top or either side.
						FXlife[i]++;
						if (FXxx[i] > vwidth + bs) { FXlife[i] = 0; }
						if (FXxx[i] < -bs) { FXlife[i] = 0; }
						if (FXyy[i] < -bs) { FXlife[i] = 0; }
						FXframe[i]++;

						// Rolls 1 to 99 and sheds a particle on 76 to 99, about one tick in four.
						int par = rnd.Next(1, 100);
						if (par > 75) {
							addParticle(FXxx[i] + rnd.Next(1, bs), FXyy[i] + bs, FXvalue[i]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds 16 points evenly spaced on a circle of the given radius around (x, y); updateBurst
		/// then pushes them outward.
		/// </summary>
		public void addBurst(int x, int y, int colr, int radius) {
			int steps = 16;
			double angleStep = 2 * Math.PI / steps;
			for (int i = 0; i < steps; i++) {

				double angle = angleStep * i;
				int newX = (int)(x + radius * Math.Cos(angle));
				int newY = (int)(y + radius * Math.Sin(angle));

				addBurstPoint(x, y, newX, newY, i, radius);
			}
		}

		/// <summary>
		/// Stores one ring point in the first slot whose BPpx is 0; with all 200 in use the point
		/// is dropped.
		/// </summary>
		public void addBurstPoint(int cx, int cy, int px, int py, int pn, int pr) {
			int hole = 0;
			bool foundhole = false;
			while (!foundhole) {
				if (BPpx[hole] == 0) {
					foundhole = true;
					BPcx[hole] = cx;
					BPcy[hole] = cy;
					BPpx[hole] = px;
					BPpy[hole] = py;
					BPpn[hole] = pn;
					BPpr[hole] = pr;
				}
				hole++;
				if (hole == 200) { foundhole = true; }
			}
		}

		/// <summary>
		/// Grows each live point's radius by bs/8 per frame and recomputes its position from
		/// centre, index and radius; a point that leaves the screen is freed by zeroing BPpx.
		/// </summary>
		public void updateBurst() {
			if (paused) { return; }
			for (int i = 0; i < 200; i++) {
				if (BPpx[i] > 0) {
					double angleStep = 2 * Math.PI / 16;
					double angle = angleStep * BPpn[i];
					BPpr[i] = BPpr[i] + (bs / 8);
					BPpx[i] = (int)(BPcx[i] + BPpr[i] * Math.Cos(angle));
					BPpy[i] = (int)(BPcy[i] + BPpr[i] * Math.Sin(angle));

					if (BPpx[i] < 1 || BPpx[i] > vwidth || BPpy[i] < 1 || BPpy[i] > vheight) { BPpx[i] = 0; }
				}
			}
		}

		/// <summary>
		/// Stores a particle in the first slot with PTx 0, with a seed of 1 to 99 that offsets its
		/// sway phase; with all 200 in use it is dropped.
		/// </summary>
		public void addParticle(int x, int y, int colr) {
			int hole = 0;
			bool foundhole = false;
			while (!foundhole) {
				if (PTx[hole] == 0) {
					foundhole = true;
					PTseed[hole] = rnd.Next(1, 100);
					PTx[hole] = x;
					PTy[hole] = y;
					PTcolour[hole] = colr;
				}
				hole++;
				if (hole == 200) { foundhole = true; }
			}
		}

		/// <summary>
		/// Moves each particle down bs/8 per frame with a sideways sine sway offset by its seed,
		/// and frees it once it is a cell below the screen.
		/// </summary>
		public void updateParticles(GameTime gameTime) {
			if (paused) { return; }
			for (int i = 0; i < 200; i++) {
				if (PTx[i] > 0) {
					PTy[i] = PTy[i] + (bs / 8);
					double newx = PTx[i] - (1.2 * (float)Math.Sin(((float)gameTime.TotalGameTime.TotalSeconds + PTseed[i]) * Math.PI) / 1);
					PTx[i] = (int)newx;
					if (PTy[i] > vheight + bs) { PTx[i] = 0; }
				}
			}
		}
		/// <summary>
		/// Moves the active piece horizontally from a finger x. In swipe mode the travel since the
		/// last call adds to dragtotal and the piece steps one column once it exceeds 0.7 of a
		/// cell: with bs 80, a finger going from x 300 to 240 adds 60, over 56, so both blocks move
		/// one column left. In finger mode the target column is (dtx - border) / bs and the piece
		/// jumps there keeping its layout. Either way the blocks are then clamped into columns 2 to
		/// 7.
		/// </summary>
		public void dragShapes(int dtx) {
			// lastX 0 marks the start of a drag, so the first call adds no travel.
			if (lastX == 0) { lastX = dtx; }
			dragtotal += (lastX - dtx);
			lastX = dtx;
			movepiece = false;
			int oldpx1 = px1;
			int oldpx2 = px2;
			if (trackfinger) {
				// Moves only when the target differs from the column of the leftmost block of the
				// piece.
				if ((((dtx - border) / bs != px1) && ((px1 < px2) || (px1 == px2))) || (((dtx - border) / bs != px2) && (px2 < px1)))
				{
					movepiece = true;
				}
			}
			if (!trackfinger) {
				if (dragtotal > (bs * 0.7) || dragtotal < (0 - (bs * 0.7))) { movepiece = true; }
			}
			if (movepiece) {
				if (trackfinger) {
					if (px1 != px2) {
						if (px1 < px2) {
							// The leftmost block goes to the target column and the other one
							// column to its right, whichever of the two is block 1.
							px2 = ((dtx - border) / bs + 1);  px1 = (dtx - border) / bs;
						}
						else {
							px2 = ((dtx - border) / bs);  px1 = (dtx - border) / bs + 1;
						}
					}
					else {
						px2 = ((dtx - border) / bs);  px1 = (dtx - border) / bs;
					}
				}
				else
				{
					if (dragtotal > 0) { px1--; px2--; } else { px1++; px2++; }
				}
				dragtotal = 0;


				//THIS IS A KEY FEATURE. MAKE SURE THE SHAPES DIDNT MOVE OFF THE GRID
				if (px1 != px2)
				{
					// A horizontal pair is shifted back as a whole so its blocks stay in
					// neighbouring columns, e.g. columns 1 and 2 become 2 and 3.
					if (px1 < px2)
					{
						if (px1 < 2) { px1 = 2; px2 = 3; dragtotal = 0; }
						if (px2 > 7) { px2 = 7; px1 = 6; dragtotal = 0; }
					}
					else
					{
						if (px2 < 2) { px2 = 2; px1 = 3; dragtotal = 0; }
						if (px1 > 7) { px1 = 7; px2 = 6; dragtotal = 0; }
					}
				}
				else
				{
					if (px1 < 2) { px1 = 2; dragtotal = 0; }
					if (px1 > 7) { px1 = 7; dragtotal = 0; }
					if (px2 < 2) { px2 = 2; dragtotal = 0; }
					if (px2 > 7) { px2 = 7; dragtotal = 0; }
				}

			}
			// In finger mode movepiece reports only real moves.
			if (trackfinger && oldpx1 == px1 && oldpx2 == px2) { movepiece = false; }
		}
		/// <summary>
		/// Turns the piece a quarter turn, cycling block 1 above 2, 1 right of 2, 2 above 1, 2
		/// right of 1. The pair stays in rows 0 and 1 while aiming, so only columns and rows 0/1
		/// change, and a pair pushed past column 7 is shifted left instead. The rot offsets start a
		/// moved block three quarters of a cell away and Update eases them back.
		/// </summary>
		public void rotateShapes() {
			if (py1 != py2)
			{
				vertical = false;
				if (py1 < py2)
				{
					py1 = 1;
					px1 = px2 + 1;
					// Offsets are written as (bs/4)*3 so that easing by bs/4 per frame lands
					// exactly on 0: with bs 80 the offset goes -60, -40, -20, 0.
					rot1x = -(bs/4)*3;
					rot1y = -(bs/4)*3;
					if (px1 > 7)
					{
						px1 = 7; px2 = 6;
						rot2x = (bs/4)*3;
						rot1y = -(bs/4)*3;
					}
				}
				else
				{
					py2 = 1;
					px2 = px1 + 1;
					rot2x = -(bs/4)*3;
					rot2y = -(bs/4)*3;
					if (px2 > 7)
					{
						px2 = 7; px1 = 6;
						rot1x = (bs/4)*3;
						rot2y = -(bs/4)*3;
					}
				}
			}
			else //vertical
			{
				vertical = true;
				if (px1 > px2)
				{
					px1 = px2;
					py2 = 0;
					rot1x = (bs/4)*3;
					rot2y = (bs/4)*3;
				}
				else
				{
					py1 = 0;
					px2 = px1;
					rot2x = (bs/4)*3;
					rot1y = (bs/4)*3;
				}
			}
			// Final clamp into the playable columns.
			if (px1 < 2) { px1 = 2; }
			if (px1 > 7) { px1 = 7; }
			if (px2 < 2) { px2 = 2; }
			if (px2 > 7) { px2 = 7; }

			// Four frames of easing, one more than the three steps the offsets need.
			rot = 4;
		}


		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			//--- do this all the time the game runs
			if (paused) {
				// While paused only the panel's taps and the Back button are handled, and the
				// early return freezes play, effects and timers.
				GestureSample gesture;
				while (TouchPanel.IsGestureAvailable)
				{
					gesture = TouchPanel.ReadGesture();
					switch (gesture.GestureType) {
					case GestureType.DragComplete:
						lastX = 0;
						break;
					case GestureType.Tap:
						// The top-right cell is the pause button and also resumes.
						if (gesture.Position.X > vwidth - bs && gesture.Position.Y < bs) { paused = false; }
						// The left button toggles finger mode and the right button toggles
						// flick-to-drop.
						if (gesture.Position.X > vwidth/4 - bs && gesture.Position.X < vwidth/4 - bs + (bs * 2) && gesture.Position.Y > bs * 9 && gesture.Position.Y < (bs * 11))
						{
							if(trackfinger) { trackfinger = false; } else { trackfinger = true; }
							
						}
						if (gesture.Position.X > vwidth/4 * 3 - bs && gesture.Position.X < vwidth/4 * 3 - bs + (bs * 2) && gesture.Position.Y > bs * 9 && gesture.Position.Y < (bs * 11))
						{
							if(swipedrop) { swipedrop = false; } else { swipedrop = true; }
						}
						// The middle button resumes and closes the quit prompt.
						if (gesture.Position.X > vwidth/2 - bs && gesture.Position.X < vwidth/2 - bs + (bs * 2) && gesture.Position.Y > bs * 7 && gesture.Position.Y < (bs * 9))
						{
							if(pausedexit) { pausedexit = false; }
							paused = false;

						}
						// The upper middle button quits to the menu while the quit prompt shows,
						// and otherwise toggles mute.
						if (gesture.Position.X > vwidth/2 - bs && gesture.Position.X < vwidth/2 - bs + (bs * 2) && gesture.Position.Y > bs * 5 && gesture.Position.Y < (bs * 7))
						{
							if (pausedexit) 
								{
									paused = false; 
									pausedexit = false; 
									gamemode = 0;
								}
							else
							{
									if(mute) { mute = false; } else { mute = true; }
									
							}
						}
						break;
					case GestureType.HorizontalDrag:
						
						break;
					case GestureType.VerticalDrag:
						
						break;
					}
				}
				GamePadState gamePadState = GamePad.GetState(PlayerIndex.One);
				GamePadButtons gamePadButtons = gamePadState.Buttons;
				// Back while paused opens the quit prompt, and a second press closes it.
				if (gamePadButtons.Back == ButtonState.Pressed) { if (pausedexit) { pausedexit = false; } else { if (paused) { pausedexit = true; } else { paused = true; } } }
				base.Update(gameTime);
				return;
			}

			if (levelup > 0) { levelup--; }

			updateParticles(gameTime);
			updateBurst();

			// delayer counts 30 down to 0 and wraps, a 31-frame cycle.
			delayer--;
			if (delayer < 0) { delayer = 30; }

			if (doingFX || passiveFX)
			{
				if (delayer % 2 == 0) { updateFX(gameTime); }
			}
			// Earned points flow into the shown score 5 per frame, plus 100 per frame while over
			// 1000 remain; every award is a multiple of 5, so scored drains to exactly 0.
			if (scored > 0) { score += 5; scored -= 5; }
			if (scored > 1000) { score += 100; scored -= 100; }
			if (pulse > 0) { if (delayer % 2 == 0) { pulse--; } }
			if (quake > 0)
			{
				bqy = rnd.Next(-8, 8);
				bqx = rnd.Next(-8, 8);
				quake--;
			}
			else
			{
				bqy = 0;
				bqx = 0;
			}

			glow += glowdir;
			if (glow > 0.9) { glowdir = 0 - glowdir; }
			if (glow < 0.5) { glowdir = 0 - glowdir; }

			// Eases each rotation offset toward 0 by a quarter cell per frame.
			if (rot > 0)
			{
				rot--;
				if (rot1x < 0) { rot1x += bs/4; }
				if (rot1y < 0) { rot1y += bs/4; }
				if (rot2x < 0) { rot2x += bs/4; }
				if (rot2y < 0) { rot2y += bs/4; }
				if (rot1x > 0) { rot1x -= bs/4; }
				if (rot1y > 0) { rot1y -= bs/4; }
				if (rot2x > 0) { rot2x -= bs/4; }
				if (rot2y > 0) { rot2y -= bs/4; }
			}
			if (flickrcount > 0) { flickr += rnd.Next(-8, 8) / 10; } else { flickr = 0; }
			// Menu taps: any tap closes the help page; the band from row 7 to 9 sets the rated
			// flag once the high score is at least 2000; the three bottom buttons toggle mute,
			// start a game and open help.
			if (gamemode == 0)
			{
				GestureSample gesture;
				while (TouchPanel.IsGestureAvailable)
				{
					gesture = TouchPanel.ReadGesture();
					switch (gesture.GestureType)
					{
					case GestureType.Tap:
						if (howtoplay) 
							{	
								howtoplay = false;
							}
						else

							{
								if (gesture.Position.Y > bs * 7 && gesture.Position.Y < (bs * 9))
								{
									if (hasrated == false && highscore > 1999)
									{
										hasrated = true;
										saveState();
									}

								}

								if (gesture.Position.X > vwidth/4 - bs && gesture.Position.X < vwidth/4 - bs + (bs * 2) && gesture.Position.Y > (vheight - (bs * 2)))
								{
									if(mute) { mute = false; } else { mute = true; }
								
								}
								if (gesture.Position.X > vwidth/4 * 3 - bs && gesture.Position.X < vwidth/4 * 3 - bs + (bs * 2) && gesture.Position.Y > (vheight - (bs * 2)))
								{
									howtoplay = true;
								}
								if (gesture.Position.X > vwidth/2 - bs && gesture.Position.X < vwidth/2 - bs + (bs * 2) && gesture.Position.Y > (vheight - (bs * 2)))
								{
									setupGame();
									gamemode = 100;
								}
							}
						break;

					}
				}


			}

			// Match pass after a piece lands or gravity finishes: a clear sends play to gravity
			// with phase raised, otherwise the chain ends. One clear scores at phase 1 and the
			// next, empty pass runs at phase 2 with no chain bonus; a second clear in the cascade
			// scores at phase 2 and the final pass at phase 3 shows chain 2 and adds 200.
			if (gamemode == 100 && gamestate == 3)
			{
				checkArea();
				if (foundArea) { phase++; gamestate = 4; }
				else
				{
					newShapes();
					// A chain past 2 adds 100 per chain step shown (CHAIN X phase - 1).
					if (phase > 2) { addFX(3, vwidth / 2, vheight / 2, phase - 1, 80, 1); scored += (100 * (phase - 1)); }
					if (combo > 1)
					{
						addBurst(vwidth / 2, vheight / 2, 1, bs);
						addBurst(vwidth / 2, vheight / 2, 1, 2);
						addBurst(vwidth / 2, vheight / 2, 1, (bs / 2));
						if (!mute) { pop.Play(); }
						// More than one group in the chain earns 50 per group.
						addFX(4, vwidth / 2, vheight / 4 * 3, combo, 100, 1); scored += (50 * combo);
					}
					phase = 1; combo = 0;




					// Any block left in rows 0 to 2 ends the game: pending points are added at
					// once and a new high score is saved.
					gamestate = 1;
					for (int x = 2; x < 8; x++)
					{
						for (int y = 0; y < 3; y++)
						{
							if (gamearray[x, y] > 0) { 
								if (!mute) { oversound.Play();}
							gamestate = 5;
							score += scored;
							scored = 0;
							if (score > highscore) { highscore = score; saveState(); }
							quake = 50;
							}
						}
					}


				}
			}


			// Settling waits for type 1 effects, then runs dropBlocks each frame with dropping
			// cleared first; a step that moves nothing returns to the match pass, so gravity and
			// matching alternate until the board is still.
			if (gamemode == 100 && gamestate == 4)
			{
				if (doingFX == false)
				{
					dragtotal = 0;
					dropping = false;
					dropBlocks();
					if (!dropping) { gamestate = 3; }

				}
			}

			// Game over: the three bars slide in at different speeds and any tap returns to the
			// menu.
			if (gamemode == 100 && gamestate == 5)
			{
				if (es1 < vwidth) { es1 += 20; }
				if (es2 < vwidth) { es2 += 40; }
				if (es3 < vwidth) { es3 += 60; }

				GestureSample gesture;
				while (TouchPanel.IsGestureAvailable)
				{
					gesture = TouchPanel.ReadGesture();
					switch (gesture.GestureType)
					{
					case GestureType.Tap:
						gamemode = 0;
						break;
					}
				}
			}
			// Aiming: the piece hangs in rows 0 and 1 while the tutorial script, the band timer
			// and touch input act on it.
			if (gamemode == 100 && gamestate == 1)
			{
				if (tutorial > 0)
				{
					// Each tutorial stage lasts 301 frames; after stage 7 the tutorial is marked
					// complete, which is stored on the next saveState.
					tutcount++;
					if (tutcount > 300) { tutcount = 0; tutorial++; if (tutorial > 7) { tutorial = 0; tutorialcomplete = true; } }
					if (tutorial == 1)
					{
						// Stage 1 sweeps the demo finger between one and four cells right of
						// border and feeds it to dragShapes as a swipe.
						fingerX += ((bs / 20) * tutdir);
						if (fingerX > border + (bs * 4)) { tutdir = -1; }
						if (fingerX < border + bs) { tutdir = 1; }
						dragShapes(fingerX);
					}
					if (tutorial == 3)
					{
						fingerX = vwidth / 2;
						// Folds the 0 to 300 timer into a 0 to 100 cycle, e.g. 257 becomes 57; the
						// finger then taps at 57 and 97, rotating the piece, and returns at 58 and
						// 98.
						int t = tutcount;
						if(t > 200)
						{
							t -= 200;
						}
						if(t > 100) { t -= 100; }
						if(t > 90 || (t > 50 && t < 58)) { fingerY += (bs / 10); }
						if(t == 97 || t == 57) { rotateShapes(); }
						if(t == 98 || t == 58) { fingerY = bs * 4; }
					}
					if (tutorial == 5)
					{
						// Stage 5 slides the finger down after 90 and drops the piece at 97.
						fingerX = vwidth / 2;
						int t = tutcount;
						if(t > 200)
						{
							t -= 200;
						}
						if(t > 100) { t -= 100; }
						if(t > 90) { fingerY += (bs / 3); }
						if(t == 97) { dragtotal = 0; gamestate = 2; }
						if(t == 98) { fingerY = bs * 4; }
					}
				}
				if (delayer == 0)
				{
					// The band fades only outside the tutorial or in its last stage; from 1.0 at
					// speed 0.07 it takes 14 steps of 31 frames, about 434 frames, to pass below
					// 0.05 and drop the piece.
					if (tutorial == 7 || tutorial == 0) { bandalpha -= speed; }
				}
				if (bandalpha < 0.05f) { gamestate = 2; }
				bool dragstarted = false;
				TouchCollection touches = TouchPanel.GetState();
				foreach (TouchLocation t in touches)
				{
					// In finger mode a fresh touch below row 3 goes to dragShapes with border
					// added, since dragShapes subtracts it; a touch between rows 1 and 3, away
					// from the pause column, drops the piece.
					if (t.State == TouchLocationState.Pressed && tutorial != 1 && trackfinger)
					{
						if (t.Position.Y > bs * 3)
						{
							dragShapes((int)t.Position.X + border);
						}
						else
						{
							if (t.Position.X < vwidth - bs && t.Position.Y > bs)
							{
								dragtotal = 0;
								gamestate = 2;
							}
						}
					}
				}
				// dragstarted records whether any gesture arrived this frame.
				while (TouchPanel.IsGestureAvailable)
				{
					GestureSample gesture = TouchPanel.ReadGesture();
					dragstarted = true;

					switch (gesture.GestureType)
					{
					case GestureType.DragComplete:
						dragtotal = 0;
						flicktotal = 0;
						lastX = 0;
						lastY = -1;
						break;
					case GestureType.Tap:
						if (gesture.Position.X > vwidth - bs && gesture.Position.Y < bs) { paused = true; }
						else
						{
							// Until the tutorial passes stage 3, taps other than pause do nothing.
							if (tutorial <= 3 && tutorial != 0) { break; }
							if (gesture.Position.Y < bs * 3)
							{
								dragtotal = 0;
								flicktotal = 0;
								gamestate = 2;
							}
							else
							{
								rotateShapes();
							}
						}
						break;
					case GestureType.VerticalDrag:
						// A flick is a run of vertical drag deltas that keep growing; once their
						// sum passes two cells the piece drops, if the tutorial is past stage 5
						// and flick-to-drop is on. A slowing or upward drag resets the sum.
						if (gesture.Delta.Y > lastY)
						{
							
							flicktotal += (lastY + (int)gesture.Delta.Y);
							lastY = (int)gesture.Delta.Y;
							if (flicktotal > bs * 2)
							{
								if (tutorial > 5 || tutorial == 0)
								{
									if (swipedrop)
									{
									dragtotal = 0;
									gamestate = 2;
									}
								}
							}
						}
						else
						{
							flicktotal = 0;
						}
						break;
					case GestureType.HorizontalDrag:
						// In finger mode border is added to match what dragShapes subtracts; swipe
						// mode uses the raw x since only differences matter.
						int shapeto = (int)(Math.Round(gesture.Position.X));
						if (tutorial != 1) {
							if(trackfinger) { shapeto = (int)gesture.Position.X + border; }
							dragShapes(shapeto);
						}
						break;
					}
				}
				// With no gesture this frame the leftover swipe travel drains by 1 per frame, so
				// small drags do not add up across pauses and the faint copy slides back.
				if (!dragstarted)
				{
					if (dragtotal != 0)
					{
						if (dragtotal > 0) { dragtotal--; } else { dragtotal++; }
					}
				}
			}
			// Falling: input is limited to pause, and the piece descends bs/5 pixels per frame,
			// moving one row each time offsetY passes bs.
			if (gamemode == 100 && gamestate == 2)
			{
				dragtotal = 0;
				lastX = 0;
				GestureSample gesture;
				while (TouchPanel.IsGestureAvailable)
				{
					gesture = TouchPanel.ReadGesture();
					switch (gesture.GestureType)
					{
					case GestureType.Tap:
						if (gesture.Position.X > vwidth - bs && gesture.Position.Y < bs) { paused = true; }
						break;
					case GestureType.Flick:
						break;
					}
				}
				offsetY += offsetStep;

				if (offsetY > bs)
				{
					offsetY = 0;
					// A horizontal pair falls block by block: each stops and is written into the
					// board once the cell under it is filled, while the other keeps falling.
					if (vertical == false)
					{
						if (gamearray[px1, py1 + 1] == 0)
						{
							py1 += 1;
							if (gamearray[px1, py1 + 1] > 0)
							{
								gamearray[px1, py1] = shape1;
								drawblockfx[px1, py1] = 5;
								// Column 9 is a wall, so this block no longer falls and Draw no
								// longer draws it.
								px1 = 9;

								if (!mute) { clink.Play(); }
							}
						}
						if (gamearray[px2, py2 + 1] == 0)
						{
							py2 += 1;
							if (gamearray[px2, py2 + 1] > 0)
							{
								drawblockfx[px2, py2] = 5;
								gamearray[px2, py2] = shape2;
								px2 = 9;
								if (!mute) { clink.Play(); }
							}
						}
					}
					else
					{
						// A vertical pair falls together, tested below its lower block; block 1 is
						// lower when py1 is greater.
						if (py1 > py2)
						{
							if (gamearray[px1, py1 + 1] == 0)
							{
								py1 += 1;
								py2 += 1;
								if (gamearray[px1, py1 + 1] > 0)
								{
									drawblockfx[px1, py1] = 5;
									drawblockfx[px2, py2] = 5;
									gamearray[px1, py1] = shape1;
									px1 = 9;
									gamearray[px2, py2] = shape2;
									px2 = 9;
									if (!mute) { clink.Play(); }
								}
							}
						}
						else
						{
							if (gamearray[px2, py2 + 1] == 0)
							{
								py1 += 1;
								py2 += 1;
								if (gamearray[px2, py2 + 1] > 0)
								{
									drawblockfx[px1, py1] = 5;
									drawblockfx[px2, py2] = 5;
									gamearray[px1, py1] = shape1;
									px1 = 9;
									gamearray[px2, py2] = shape2;
									px2 = 9;
									if (!mute) { clink.Play(); }
								}
							}
						}
					}

					// Both blocks are placed: every 21 pieces raise the level, and from level 5 on
					// each level shortens the band wait.
					if (px2 == 9 && px1 == 9)
					{
						lev++;
						if (lev > 20) { if (!mute) { levsound.Play(); } lev = 0; level++; levelup = 80; if (level > 4) { speed += 0.005f; } }
						gamestate = 3;
					}
				}

			}



			// Back on the menu closes the help page; in play it toggles pause.
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
			{
				if (gamemode == 0 && howtoplay) { howtoplay = false; }
				if(gamemode == 100) { if (paused) { paused = false; } else { paused = true; } }
			}

			base.Update(gameTime);
		}
		/// <summary>
		/// Writes the three persisted values as strings, adding each key the first time, then saves
		/// the settings store.
		/// </summary>
		public void saveState()
		{
			var settings = IsolatedStorageSettings.ApplicationSettings;
			if (settings.Contains("highscore"))
			{
				settings["highscore"] = highscore.ToString();
			}
			else
			{
				settings.Add("highscore", highscore.ToString());
			}
			if (settings.Contains("hasrated"))
			{
				settings["hasrated"] = hasrated.ToString();
			}
			else
			{
				settings.Add("hasrated", hasrated.ToString());
			}
			if (settings.Contains("tutorialcomplete"))
			{
				settings["tutorialcomplete"] = tutorialcomplete.ToString();
			}
			else
			{
				settings.Add("tutorialcomplete", tutorialcomplete.ToString());
			}
			settings.Save();
		}
		/// <summary>
		/// Converts the strings written by saveState back into a number and flags; a missing key
		/// gives 0 or false.
		/// </summary>
		public void loadState()
		{
			var settings = IsolatedStorageSettings.ApplicationSettings;
			
			if (settings.Contains("highscore"))
			{
				highscore = Convert.ToInt32(settings["highscore"]);
			}
			else
			{
				highscore = 0;
			}
			if (settings.Contains("hasrated"))
			{
				hasrated = Convert.ToBoolean(settings["hasrated"]);
			}
			else
			{
				hasrated = false;
			}
			if (settings.Contains("tutorialcomplete"))
			{
				tutorialcomplete = Convert.ToBoolean(settings["tutorialcomplete"]);
			}
			else
			{
				tutorialcomplete = false;
			}
		}
		/// <summary>
		/// Ten schemes of six block colours: colour c in scheme k uses index c + 6k, and with 61
		/// entries scheme 9 colour 6 reaches index 60, the last.
		/// </summary>
		public static Color[] Colors = 
		{
            new Color(226, 207, 220),
			new Color(154, 194, 194),
			new Color(159, 194, 154),
			new Color(194, 187, 154),
			new Color(194, 154, 154),
			new Color(194, 154, 194),
			new Color(154, 154, 194),
            new Color(157, 233, 240),
            new Color(194, 249, 157),
            new Color(243, 244, 157),
            new Color(244, 184, 157),
            new Color(240, 157, 231),
            new Color(159, 157, 240),
            new Color(227, 205, 83),
            new Color(164, 43, 76),
			new Color(92, 98, 130),
			new Color(176, 170, 146),
			new Color(58, 84, 57),
			new Color(116, 67, 59),
			new Color(239, 210, 121),
			new Color(149, 203, 233),
			new Color(2, 71, 105),
			new Color(175, 215, 117),
			new Color(44, 87, 0),
			new Color(222, 157, 127),
			new Color(138, 87, 22),
			new Color(249, 155, 33),
			new Color(20, 4, 0),
			new Color(250, 220, 181),
            new Color(179, 52, 1),
			new Color(162, 125, 110),
            new Color(255, 0, 229),
            new Color(249, 255, 9),
			new Color(172, 209, 171),
			new Color(143, 143, 143),
			new Color(0, 0, 0),
			new Color(0, 228, 247),
            new Color(153, 153, 204),
            new Color(255, 255, 204),
            new Color(153, 204, 153),
            new Color(204, 204, 153),
			new Color(169, 125, 93),
			new Color(92, 117, 94),
			new Color(103, 46, 107),
			new Color(207, 196, 196),
			new Color(112, 121, 70),
			new Color(206, 198, 128),
			new Color(79, 152, 179),
			new Color(77, 196, 137),
			new Color(85, 150, 9),
			new Color(97, 245, 236),
			new Color(61, 70, 79),
			new Color(177, 251, 2),
			new Color(175, 203, 231),
			new Color(6, 75, 100),
			new Color(191, 233, 255),
			new Color(247, 240, 234),
			new Color(40, 43, 60),
			new Color(151, 122, 108),
			new Color(121, 28, 49),
			new Color(240, 164, 174)
        };
		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			graphics.GraphicsDevice.Clear(Color.LightGray);
			int logow, logoh;
			// Logo size by screen height; the two upper branches give the same size.
			if (vheight > 1300) { logow = 720; logoh = 200; }
			else
				if (vheight > 1000) { logow = 720; logoh = 200; }
				else
				{ logow = 480; logoh = 133; if (vwidth < 400) { logow = 300; logoh = 80; } }
			_spriteBatch.Begin();
			// Menu: logo, high score, last score and the mute, play and help buttons, placed to
			// match the menu tap areas in Update.
			if (gamemode == 0 && howtoplay == false)
			{
				//intro
				_spriteBatch.Draw(logoTexture, new Rectangle((vwidth / 2 - logow / 2), bs * 2, logow, logoh), null, Color.White);
				Vector2 vec1 = new Vector2(vwidth / 2, vheight - (bs*4));
				Vector2 size = myFont.MeasureString(highscoreText + " " + highscore) / 2;
				_spriteBatch.DrawString(myFont, highscoreText + " " + highscore, vec1, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
				Vector2 vec2 = new Vector2(vwidth / 2, vheight - (bs*5));
				Vector2 size2 = myFont.MeasureString(lastscoreText + " " + score) / 2;
				_spriteBatch.DrawString(myFont, lastscoreText + " " + score, vec2, PenkuP, 0f, size2, ts, SpriteEffects.None, 0.5f);

				if (mute == true)
				{
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 4) - bs, (int) (vheight - (bs * 2)), bs*2, bs*2), new Rectangle(5 * ss, 2 * ss, ss, ss), Color.White);
				}
				else
				{
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 4) - bs, (int) (vheight - (bs * 2)), bs*2, bs*2), new Rectangle(4 * ss, 2 * ss, ss, ss), Color.White);
				}
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 2) - bs, (int) (vheight - (bs *2)), bs*2, bs*2), new Rectangle(4 * ss, ss, ss, ss), Color.White);
				_spriteBatch.Draw(penkuSheet, new Rectangle(((vwidth / 4)*3) - bs, (int) (vheight - (bs *2)), bs*2, bs*2), new Rectangle(3 * ss, ss, ss, ss), Color.White);
			}
			// Help page with the back caption; any tap in Update closes it.
			if (gamemode == 0 && howtoplay == true)
			{
				_spriteBatch.Draw(helpimage, new Rectangle(0, 100, vwidth, vwidth), null, Color.White);
				_spriteBatch.Draw(looklogo, new Rectangle((vwidth / 2) - (logow / 2), vheight - (logoh / 2), logow, logoh / 2), null, Color.White);
				Vector2 vec1 = new Vector2(vwidth / 2, vheight - (bs*3));
				Vector2 size = myFont.MeasureString(backText) / 2;
				_spriteBatch.DrawString(myFont, backText, vec1, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
			}

			// Play screen, drawn back to front: stripes, board, column guide, band, settled
			// blocks, active piece, shadows, preview, particles, bursts, effects, banners and
			// score.
			if (gamemode > 99 && gamemode < 200)
			{
				// Four diagonal stripes, rotated about a quarter of pi radians, get thicker lower
				// down and swell with pulse after a clear.
				int xpos = (int) (bs / 11);
				// score backing
				for (int loop = -200; loop < vwidth+100; loop += bs)
				{
					Rectangle sourcerectangle = new Rectangle(loop, (int)bs - pulse / 2, vwidth, xpos + pulse);
					_spriteBatch.Draw(blockTexture, sourcerectangle, null, PenkuP, 0.785f, new Vector2(0, 0), SpriteEffects.None, 1.0f);
				}
				for (int loop = -200; loop < vwidth+100; loop += bs)
				{
					Rectangle sourcerectangle = new Rectangle(loop, (int)(bs * 5) - pulse, vwidth, xpos * 2 + pulse * 2);
					_spriteBatch.Draw(blockTexture, sourcerectangle, null, PenkuP, 0.785f, new Vector2(0, 0), SpriteEffects.None, 1.0f);
				}
				for (int loop = -200; loop < vwidth+100; loop += bs)
				{
					Rectangle sourcerectangle = new Rectangle(loop, (int)(bs * 9) - (pulse * 3) / 2, vwidth, xpos * 3 + pulse * 3);
					_spriteBatch.Draw(blockTexture, sourcerectangle, null, PenkuP, 0.785f, new Vector2(0, 0), SpriteEffects.None, 1.0f);
				}
				for (int loop = -215; loop < vwidth+100; loop += bs)
				{
					Rectangle sourcerectangle = new Rectangle(loop, (int)(bs * 12) - pulse*2, vwidth, xpos * 4 + pulse * 4);
					_spriteBatch.Draw(blockTexture, sourcerectangle, null, PenkuP, 0.785f, new Vector2(0, 0), SpriteEffects.None, 1.0f);
				}

				//blocks inside

				for (int x = 2; x < 8; x++)
				{
					for (int y = 0; y < 15; y++)
					{
						// Background cells pick a sheet cell from row 0 by position: plain, left
						// edge or right edge, each with a bottom-row variant.
						int colour = 2; //grey blocks
						if (y == 14) { colour = 5; } //medium grey at bottom of grid
						if (gamearray[x - 1, y] == 99) { if (y == 14) { colour = 4; } else { colour = 1; } } //lighter left hand border
						if (gamearray[x + 1, y] == 99) { if (y == 14) { colour = 6; } else { colour = 3; } } //darker greyright hand border
						Rectangle sourceRectangle = new Rectangle(colour * ss, 0, ss, ss);

						Rectangle destinationRectangle = new Rectangle((x - 2) * bs + border + bqx, y * bs + bqy, bs, bs);

						_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Color.White);
					}
				}
				if (gamemode == 100 && gamestate == 1)
				{
					// In finger mode a translucent column marks where the piece will fall, two
					// cells wide for a horizontal pair.
					if (trackfinger)
					{
						if (px1 == px2)
						{
							Rectangle sourcerectangle = new Rectangle((px1 - 2) * bs + border, 0, bs, vheight);
							_spriteBatch.Draw(blockTexture, sourcerectangle, null, Color.LightGray * 0.7f);
						}
						else
						{
							Rectangle sourcerectangle = new Rectangle((px1 - 2) * bs + border, 0, bs * 2, vheight);
							if (px1 < px2)
							{
								sourcerectangle = new Rectangle((px1 - 2) * bs + border, (int)0, bs * 2, vheight);
							}
							else
							{
								sourcerectangle = new Rectangle((px2 - 2) * bs + border, (int)0, bs * 2, vheight);
							}
							_spriteBatch.Draw(blockTexture, sourcerectangle, null, Color.LightGray * 0.7f);
						}
					}
				}

				// curtain drop
				if (gamemode == 100 && gamestate == 1)
				{

					// The band fades with bandalpha, showing the time left before the piece drops.
					Rectangle sourcerectangle = new Rectangle(bqx, (int)bs * 2 + bqx, vwidth, bs);
					_spriteBatch.Draw(blockTexture, sourcerectangle, null, PenkuP * bandalpha);
				}
				//static blocks
				int colr = 0; int colr2 = 0;
				// Settled blocks are drawn bottom-up per column; while dropping, once a block with
				// a gap under it is met, colr2 keeps offsetY, so it and every block above it are
				// drawn slid down, matching dropBlocks.
				for (int x = 2; x < 8; x++)
				{
					colr2 = 0;
					for (int y = 14; y > 1; y--)
					{
						colr = gamearray[x, y];
						// Walls become 9 here and fail the test below, so they are skipped.
						if (colr > 89) { colr -= 90; }
						if (colr < 7)
						{
							Rectangle sourceRectangle = new Rectangle(0, ss, ss, ss);
							if (dropping) { if (gamearray[x, y + 1] == 0) { if (gamearray[x, y] > 0) { colr2 = offsetY; } } }
							Rectangle destinationRectangle = new Rectangle((x - 2) * bs + border + bqx, y * bs + colr2 + bqy, bs, bs);
							// A landing squash draws the block 90% tall and a tenth of a cell
							// lower, lower again if the block under it is squashing too; counting
							// down here makes it last five drawn frames.
							if (drawblockfx[x, y] > 0)
							{
								destinationRectangle.Height = (int)(destinationRectangle.Height * 0.9f);
								destinationRectangle.Y = destinationRectangle.Y + bs / 10;
								if (drawblockfx[x, y + 1] > 0) { destinationRectangle.Y = destinationRectangle.Y + bs / 10; }
								drawblockfx[x, y]--;

							}
							if (colr > 0)
							{
								_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Colors[colr + (colorscheme * 6)]);
								// Connector pieces from sheet row 2 join the block to each
								// same-colour neighbour, plain or star.
								if (colr == gamearray[x, y - 1] || colr + 90 == gamearray[x, y - 1])
								{
									_spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(0, 2 * ss, ss, ss), Colors[colr + (colorscheme * 6)]);
								}
								if (colr == gamearray[x, y + 1] || colr + 90 == gamearray[x, y + 1])
								{
									_spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(2 * ss, 2 * ss, ss, ss), Colors[colr + (colorscheme * 6)]);
								}
								if (colr == gamearray[x - 1, y] || colr + 90 == gamearray[x - 1, y])
								{
									_spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(3 * ss, 2 * ss, ss, ss), Colors[colr + (colorscheme * 6)]);
								}
								if (colr == gamearray[x + 1, y] || colr + 90 == gamearray[x + 1, y])
								{
									_spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(ss, 2 * ss, ss, ss), Colors[colr + (colorscheme * 6)]);
								}
								// Star overlay from the last cell of sheet row 0.
								if (gamearray[x, y] > 89) { _spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(7 * ss, 0, ss, ss), Color.White); }

							}
						}
					}
				}
				colr = shape1;
				if (colr > 89) { colr -= 90; }
				int colr2b = shape2;
				if (colr2b > 89) { colr2b -= 90; }
				// Active blocks are drawn at their board cells plus rotation offsets, and a faint
				// copy shifted by -dragtotal shows the swipe pull; landed blocks have px 9 and are
				// skipped.
				Rectangle destR1 = new Rectangle(((px1 - 2) * bs + border) + rot1x, (py1 * bs) + offsetY + rot1y, bs, bs);
				Rectangle destR2 = new Rectangle(((px2 - 2) * bs + border) + rot2x, (py2 * bs) + offsetY + rot2y, bs, bs);
				if (px1 < 8) { _spriteBatch.Draw(penkuSheet, new Rectangle(((px1 - 2) * bs + border) + rot1x - dragtotal, (py1 * bs) + offsetY + rot1y, bs, bs), new Rectangle(0, ss, ss, ss), Colors[colr + (colorscheme * 6)] * 0.3f); }
				if (px2 < 8) { _spriteBatch.Draw(penkuSheet, new Rectangle(((px2 - 2) * bs + border) + rot2x - dragtotal, (py2 * bs) + offsetY + rot2y, bs, bs), new Rectangle(0, ss, ss, ss), Colors[colr2b + (colorscheme * 6)] * 0.3f); }
				if (px1 < 8) { _spriteBatch.Draw(penkuSheet, destR1, new Rectangle(0, ss, ss, ss), Colors[colr + (colorscheme * 6)]); if (shape1 > 89) { _spriteBatch.Draw(penkuSheet, destR1, new Rectangle(7 * ss, 0, ss, ss), Color.White); } }
				if (px2 < 8) { _spriteBatch.Draw(penkuSheet, destR2, new Rectangle(0, ss, ss, ss), Colors[colr2b + (colorscheme * 6)]); if (shape2 > 89) { _spriteBatch.Draw(penkuSheet, destR2, new Rectangle(7 * ss, 0, ss, ss), Color.White); } }

				// Shadow rows: the first row r whose next row is filled. A block in row 0 sits
				// above its partner in the same column, so it tests two rows down and its shadow
				// lands one row higher.
				if (gamestate == 1)
				{
					//shadows
					bool found = false;
					int xx1 = shape1, xx2 = shape2;
					int miny1 = py1, miny2 = py2;
					if (xx1 > 89) { xx1 -= 90; }
					if (xx2 > 89) { xx2 -= 90; }
					if (py1 > 0)
					{
						for (int r = 0; r < 16; r++)
						{
							if (gamearray[px1, r + 1] > 0)
							{
								if (found == false)
								{
									found = true;
									miny1 = r;
								}
							}
						}
					}
					if (py1 == 0)
					{
						for (int r = 0; r < 16; r++)
						{
							if (gamearray[px1, r + 2] > 0)
							{
								if (found == false)
								{
									found = true;
									miny1 = r;
								}
							}
						}
					}
					found = false;
					if (py2 > 0)
					{
						for (int r = 0; r < 16; r++)
						{
							if (gamearray[px2, r + 1] > 0) { if (found == false) { found = true; miny2 = r; } }
						}
					}
					else
					{
						for (int r = 0; r < 16; r++)
						{
							if (gamearray[px2, r + 2] > 0) { if (found == false) { found = true; miny2 = r; } }
						}
					}
					//if we are in the early stages draw shadow
					if (level < 5)
					{
						Rectangle sourceRectangle = new Rectangle(ss, ss, ss, ss);
						Rectangle destinationRectangle = new Rectangle(((px1 - 2) * bs + border), (miny1 * bs + offsetY), bs, bs);
						_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Colors[xx1 + (colorscheme * 6)]);
						if (shape1 > 89) { _spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(7 * ss, 0, ss, ss), Colors[xx1 + (colorscheme * 6)]); }

						sourceRectangle = new Rectangle(ss, ss, ss, ss);
						destinationRectangle = new Rectangle(((px2 - 2) * bs + border), (miny2 * bs + offsetY), bs, bs);
						_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Colors[xx2 + (colorscheme * 6)]);
						if (shape2 > 89) { _spriteBatch.Draw(penkuSheet, destinationRectangle, new Rectangle(7 * ss, 0, ss, ss), Colors[xx2 + (colorscheme * 6)]); }
					}
					//red lines if the pieces are nearly at the top
					if (miny1 < 3)
					{
						// A landing row under 3 would end the game, so a glowing red line warns of
						// it.
						Rectangle sourcerectangle = new Rectangle((int)bqx, (int)(bs * 3) + bqx, vwidth, bs / 10);
						_spriteBatch.Draw(blockTrans, sourcerectangle, null, Color.Red * glow);
					}
					if (miny2 < 3)
					{
						Rectangle sourcerectangle = new Rectangle((int)bqx, (int)(bs * 3) + bqx, vwidth, bs / 10);
						_spriteBatch.Draw(blockTrans, sourcerectangle, null, Color.Red * glow);
					}
				}
				// The preview pair is drawn at half size in the left margin.
				colr = next1;
				if (colr > 89) { colr -= 90; }
				Rectangle sourceRectangleNxt = new Rectangle(0, ss, ss, ss);
				Rectangle destinationRectangleNxt = new Rectangle((border / 2) - (bs / 4), (bs / 2), bs / 2, bs / 2);
				_spriteBatch.Draw(penkuSheet, destinationRectangleNxt, sourceRectangleNxt, Colors[colr + (colorscheme * 6)]);
				if (next1 > 89)
				{
					_spriteBatch.Draw(penkuSheet, destinationRectangleNxt, new Rectangle(7 * ss, 0, ss, ss), Color.White);
				}
				colr = next2;
				if (colr > 89) { colr -= 90; }
				Rectangle sourceRectangleNxt2 = new Rectangle(0, ss, ss, ss);
				Rectangle destinationRectangleNxt2 = new Rectangle((border / 2) - (bs / 4), (bs), bs / 2, bs / 2);
				_spriteBatch.Draw(penkuSheet, destinationRectangleNxt2, sourceRectangleNxt2, Colors[colr + (colorscheme * 6)]);
				if (next2 > 89) { _spriteBatch.Draw(penkuSheet, destinationRectangleNxt2, new Rectangle(7 * ss, 0, ss, ss), Color.White); }



				// Particles take the scheme colour of the star that shed them.
				for (int p = 0; p < 200; p++)
				{
					if (PTx[p] > 0)
					{
						Rectangle sourceRectangle = new Rectangle(0, 0, ss, ss);

						Rectangle destinationRectangle = new Rectangle(PTx[p], PTy[p], bs, bs);

						_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Colors[PTcolour[p] + (colorscheme * 6)]);
					}
				}
				// Burst points always use colour index 4.
				for (int p = 0; p < 200; p++)
				{
					if (BPpx[p] > 0)
					{
						Rectangle sourceRectangle = new Rectangle(0, 0, ss, ss);
						Rectangle destinationRectangle = new Rectangle(BPpx[p], BPpy[p], bs, bs);
						_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Colors[4]);
					}
				}
				if (doingFX || passiveFX)
				{
					for (int f = 0; f < 50; f++)
					{
						if (FXlife[f] > 0)
						{
							if (FXtype[f] == 1)
							{
								Rectangle sourceRectangle = new Rectangle(FXframe[f] * ss, ss, ss, ss);
								Rectangle destinationRectangle = new Rectangle(FXxx[f], FXyy[f], bs, bs);
								_spriteBatch.Draw(penkuSheet, destinationRectangle, sourceRectangle, Colors[FXvalue[f]]);
							}
							// Type 5 draws a flake and the block turned by a fixed FXframe
							// degrees, so its tilt matches its drift.
							if (FXtype[f] == 5)
							{
								Rectangle sourceRectangle = new Rectangle(0, ss, ss, ss);
								Rectangle flakerect = new Rectangle(7 * ss, 2 * ss, ss, ss);
								float a = (float)((Math.PI * FXframe[f]) / 180);
								double newx = FXxx[f] + (bs/10);
								_spriteBatch.Draw(penkuSheet, new Vector2((int)newx, FXyy[f] + (bs/10)), flakerect, Color.White, a, new Vector2((bs / 2), (bs / 2)), (float)bs / (float)ss, SpriteEffects.None, 1f);
								_spriteBatch.Draw(penkuSheet, new Vector2((int)FXxx[f], FXyy[f]), sourceRectangle, Colors[FXvalue[f] + (colorscheme * 6)], a, new Vector2((bs / 2), (bs / 2)), (float)bs / (float)ss, SpriteEffects.None, 1f);
							}
							// Type 2 turns one degree per update at twice the block size.
							if (FXtype[f] == 2)
							{
								Rectangle flakerect = new Rectangle(7 * ss, 0, ss, ss);
								float a = (float)((Math.PI * FXframe[f]) / 180);
								float bsss = (float)bs / (float)ss * 2;
								_spriteBatch.Draw(penkuSheet, new Vector2((int)FXxx[f], FXyy[f]), flakerect, Colors[FXvalue[f] + (colorscheme * 6)], a, new Vector2((bs / 2), (bs / 2)), bsss, SpriteEffects.None, 1f);
							}
							// Chain banner over its 80 ticks: for the first 10 it widens by a
							// tenth of the screen per tick, then it holds with the text, and for
							// the last 10 its left edge slides right off screen. The text is drawn
							// twice, offset, as a shadow.
							if (FXtype[f] == 3)
							{
								int dys = (int)vwidth / 10;
								if (FXlife[f] > 69) { _spriteBatch.Draw(blockTrans, new Rectangle(0, FXyy[f], (80 - FXlife[f]) * dys, bs), null, Colors[2 + (colorscheme * 6)]); }
								if (FXlife[f] < 70 && FXlife[f] > 10) { _spriteBatch.Draw(blockTrans, new Rectangle(0, FXyy[f], vwidth, bs), null, Colors[2 + (colorscheme * 6)]); }
								if (FXlife[f] < 11) { _spriteBatch.Draw(blockTrans, new Rectangle((10 - FXlife[f]) * dys, FXyy[f], vwidth, bs), null, Colors[2 + (colorscheme * 6)]); }
								if (FXlife[f] < 70 && FXlife[f] > 10)
								{
									Vector2 size = myFont.MeasureString(chainText + FXvalue[f]) / 2;
									_spriteBatch.DrawString(myFont, chainText + FXvalue[f], new Vector2(FXxx[f] - 2, FXyy[f] + (bs / 2) - 2), Color.LightGray, 0f, size, ts, SpriteEffects.None, 0.5f);
									_spriteBatch.DrawString(myFont, chainText + FXvalue[f], new Vector2(FXxx[f], FXyy[f] + (bs / 2)), Color.DarkSlateGray, 0f, size, ts, SpriteEffects.None, 0.5f);
								}
							}
							// The scale is 1 + FXframe/50 in integer division, so the number grows
							// by 1 after 50 ticks.
							if (FXtype[f] == 6)
							{
								Vector2 size = myFont.MeasureString("" + FXvalue[f]) / 2;
								_spriteBatch.DrawString(myFont, "" + FXvalue[f], new Vector2(FXxx[f], FXyy[f]), Color.LightGray, 0f, size, 1 + (FXframe[f] / 50), SpriteEffects.None, 0.5f);
								_spriteBatch.DrawString(myFont, "" + FXvalue[f], new Vector2(FXxx[f] + 3, FXyy[f] + 3), PenkuP, 0f, size, 1 + (FXframe[f] / 50), SpriteEffects.None, 0.5f);

							}
							// Combo banner, timed like the chain banner but over 100 ticks.
							if (FXtype[f] == 4)
							{
								int dys = (int)vwidth / 10;
								if (FXlife[f] > 89) { _spriteBatch.Draw(blockTrans, new Rectangle(0, FXyy[f], (100 - FXlife[f]) * dys, bs), null, Colors[1 + (colorscheme * 6)]); }
								if (FXlife[f] < 90 && FXlife[f] > 10) { _spriteBatch.Draw(blockTrans, new Rectangle(0, FXyy[f], vwidth, bs), null, Colors[1 + (colorscheme * 6)]); }
								if (FXlife[f] < 11) { _spriteBatch.Draw(blockTrans, new Rectangle((10 - FXlife[f]) * dys, FXyy[f], vwidth, bs), null, Colors[1 + (colorscheme * 6)]); }
								if (FXlife[f] < 90 && FXlife[f] > 10)
								{
									Vector2 size = myFont.MeasureString(comboText + FXvalue[f]) / 2;
									_spriteBatch.DrawString(myFont, comboText + FXvalue[f], new Vector2(FXxx[f] - 2, FXyy[f] + (bs / 2)), Color.LightGray, 0f, size, ts, SpriteEffects.None, 0.5f);
									_spriteBatch.DrawString(myFont, comboText + FXvalue[f], new Vector2(FXxx[f], FXyy[f] + (bs / 2)), Color.DarkSlateGray, 0f, size, ts, SpriteEffects.None, 0.5f);
								}
							}
						}
					}
				}
				// Game-over bars grow with es1 to es3 behind the caption.
				if (gamestate == 5)
				{
					_spriteBatch.Draw(blockTrans, new Rectangle(0, 0, es1, (bs)), null, Colors[1 + (colorscheme * 6)]);
					_spriteBatch.Draw(blockTrans, new Rectangle(0, (bs), es2, (bs)), null, Colors[2 + (colorscheme * 6)]);
					_spriteBatch.Draw(blockTrans, new Rectangle(0, (bs * 2), es3, (bs)), null, Color.Red);

					Vector2 vec1 = new Vector2(vwidth / 2, (bs) + (bs / 2));
					Vector2 vec2 = new Vector2((vwidth / 2) + 3, (bs) + (bs / 2) + 3);
					Vector2 size = myFont.MeasureString("GAME OVER") / 2;
					_spriteBatch.DrawString(myFont, "GAME OVER", vec1, Color.LightGray, 0f, size, ts, SpriteEffects.None, 0.5f);
					_spriteBatch.DrawString(myFont, "GAME OVER", vec2, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
				}
				if (levelup > 0)
				{
					// The level-up text rises as levelup counts down from 80.
					Vector2 vec4 = new Vector2(vwidth / 2, (bs * 6) + levelup);
					Vector2 size = myFont.MeasureString(levelupText + " " + level) / 2;
					_spriteBatch.DrawString(myFont, levelupText + " " + level, vec4, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
				}

				// Shown score in the row under the board, with an offset shadow copy.
				Vector2 vec3 = new Vector2(vwidth / 2, (bs * 15) + (bs / 2));
				Vector2 vec4b = new Vector2((vwidth / 2) + 3, (bs * 15) + (bs / 2) + 3);
				Vector2 size2 = myFont.MeasureString("" + score) / 2;
				_spriteBatch.DrawString(myFont, "" + score, vec3, Color.LightGray, 0f, size2, ts, SpriteEffects.None, 0.5f);
				_spriteBatch.DrawString(myFont, "" + score, vec4b, PenkuP, 0f, size2, ts, SpriteEffects.None, 0.5f);
				// Pause button in the top-right cell, matching its tap area.
				_spriteBatch.Draw(penkuSheet, new Rectangle(vwidth - bs, bs / 8, bs, bs), new Rectangle(4 * ss, 3 * ss, ss, ss), Color.White);
			}
			// Vignette over everything drawn so far.
			_spriteBatch.Draw(vignette, new Rectangle(0, 0, vwidth, vheight), null, Color.White * (0.4f + flickr));
			// Tutorial captions by stage; stages 2 and 4 keep the caption of the stage before but
			// without the demo finger.
			if (tutorial == 1 || tutorial == 2)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(blockTrans, new Rectangle(0, bs * 5, (int)vwidth, bs * 3), null, Color.White * 0.5f);
					Vector2 vec3 = new Vector2((vwidth / 2), (bs * 6));
					Vector2 size = myFont.MeasureString(swipeText) / 2;
					_spriteBatch.DrawString(myFont, swipeText, vec3, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
					Vector2 vec4 = new Vector2((vwidth / 2), (bs * 7));
					Vector2 size2 = myFont.MeasureString(swipe2Text) / 2;
					_spriteBatch.DrawString(myFont, swipe2Text, vec4, Color.White, 0f, size2, ts, SpriteEffects.None, 0.5f);
				}

			}
			if (tutorial == 3 || tutorial == 4)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(blockTrans, new Rectangle(0, bs * 5, (int)vwidth, bs*2), null, Color.White * 0.5f);
					Vector2 vec3 = new Vector2((vwidth / 2), (bs * 6));
					Vector2 size = myFont.MeasureString(tapText) / 2;
					_spriteBatch.DrawString(myFont, tapText, vec3, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);

				}
			}
			if (tutorial == 5)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(blockTrans, new Rectangle(0, bs * 5, (int)vwidth, bs * 3), null, Color.White * 0.5f);
					Vector2 vec3 = new Vector2((vwidth / 2), (bs * 6));
					Vector2 size = myFont.MeasureString(flickText) / 2;
					_spriteBatch.DrawString(myFont, flickText, vec3, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
					Vector2 vec4 = new Vector2((vwidth / 2), (bs * 7));
					Vector2 size2 = myFont.MeasureString(flick2Text) / 2;
					_spriteBatch.DrawString(myFont, flick2Text, vec4, Color.White, 0f, size2, ts, SpriteEffects.None, 0.5f);
				}
			}
			if (tutorial == 7)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(blockTrans, new Rectangle(0, (bs * 3), (int)vwidth, (bs * 2)), null, Color.White * 0.5f);
					Vector2 vec3 = new Vector2((vwidth / 2), (bs * 4));
					Vector2 size = myFont.MeasureString(fadeText) / 2;
					_spriteBatch.DrawString(myFont, fadeText, vec3, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
				}
			}
			if (tutorial == 3)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(penkuSheet, new Rectangle((fingerX - (int)bs), (int)bs * 4, bs * 2, bs * 2), new Rectangle(6 * ss, 2 * ss, ss, ss), Color.White);
				}
			}
			if (tutorial == 1 || tutorial == 3 || tutorial == 5)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(penkuSheet, new Rectangle((fingerX - (int)bs), (int)fingerY - (int)bs, bs * 2, bs * 2), new Rectangle(7 * ss, ss, ss, ss), Color.White);
				}
			}
			if (tutorial == 6)
			{
				if (gamemode == 100)
				{
					_spriteBatch.Draw(blockTrans, new Rectangle(0, bs * 5, (int)vwidth, bs * 3), null, Color.White * 0.5f);
					Vector2 vec3 = new Vector2((vwidth / 2), (bs * 6));
					Vector2 size = myFont.MeasureString(connectText) / 2;
					_spriteBatch.DrawString(myFont, connectText, vec3, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
					Vector2 vec4 = new Vector2((vwidth / 2), (bs * 7));
					Vector2 size2 = myFont.MeasureString(connectText2) / 2;
					_spriteBatch.DrawString(myFont, connectText2, vec4, PenkuP, 0f, size2, ts, SpriteEffects.None, 0.5f);

				}
			}
			// Pause panel: move-mode and drop-mode buttons with captions, mute toggle and resume,
			// placed to match the paused tap areas.
			if (paused == true && pausedexit == false)
			{
				_spriteBatch.Draw(blockTrans, new Rectangle(0, (int)(bs * 5), vpwidth + 100, (int)(bs * 8)), null, Color.LightGray);
				if (trackfinger) {
					_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth/4)-bs, (bs * 9), bs*2, bs*2), new Rectangle(0, 3 * ss, ss, ss), Color.White);
					Vector2 vec4 = new Vector2(vwidth/4, (bs * 12));
					Vector2 size2 = myFont.MeasureString(tapmodeText) / 2;
					_spriteBatch.DrawString(myFont, tapmodeText, vec4, PenkuP, 0f, size2, ts / 2f, SpriteEffects.None, 0.5f);	
				}
				else { 
					_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth/4)-bs, (bs * 9), bs*2, bs*2), new Rectangle(1 * ss, 3 * ss, ss, ss), Color.White);
					Vector2 vec4 = new Vector2(vwidth/4, (bs * 12));
					Vector2 size2 = myFont.MeasureString(swipemodeText) / 2;
					_spriteBatch.DrawString(myFont, swipemodeText, vec4, PenkuP, 0f, size2, ts / 2f, SpriteEffects.None, 0.5f);	
				}
				if (swipedrop) {
					_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth/4)*3-bs, (bs * 9), bs*2, bs*2), new Rectangle(ss*2, 3 * ss, ss, ss), Color.White);
					Vector2 vec4 = new Vector2((vwidth/4)*3, (bs * 12));
					Vector2 size2 = myFont.MeasureString(dropSwipeText) / 2;
					_spriteBatch.DrawString(myFont, dropSwipeText, vec4, PenkuP, 0f, size2, ts / 2f, SpriteEffects.None, 0.5f);	
				}
				else { 
					_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth/4)*3-bs, (bs * 9), bs*2, bs*2), new Rectangle(ss*3, 3 * ss, ss, ss), Color.White);
					Vector2 vec4 = new Vector2((vwidth/4)*3, (bs * 12));
					Vector2 size2 = myFont.MeasureString(dropTapText) / 2;
					_spriteBatch.DrawString(myFont, dropTapText, vec4, PenkuP, 0f, size2, ts / 2f, SpriteEffects.None, 0.5f);	
				}

				if (mute == true)
				{
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 2) - bs, (int)bs * 5, bs * 2, bs * 2), new Rectangle(5 * ss, 2 * ss, ss, ss), Color.White);
				}
				else
				{
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 2) - bs, (int)bs * 5, bs * 2, bs * 2), new Rectangle(4 * ss, 2 * ss, ss, ss), Color.White);
				}
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 2) - bs, (int)bs * 7, bs * 2, bs * 2), new Rectangle(4 * ss, ss, ss, ss), Color.White);
			}
			// Quit prompt, whose two buttons reuse the mute and resume tap areas.
			if (pausedexit == true)
			{
				_spriteBatch.Draw(blockTrans, new Rectangle(0, (int)(bs * 3), vpwidth + 100, (int)(bs * 7)), null, Color.LightGray);
				Vector2 vec3 = new Vector2(vwidth / 2, (bs * 4));
				Vector2 size = myFont.MeasureString(quitText) / 2;
				_spriteBatch.DrawString(myFont, quitText, vec3, PenkuP, 0f, size, ts, SpriteEffects.None, 0.5f);
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 2) - bs, (int)bs * 5, bs * 2, bs * 2), new Rectangle(5 * ss, ss, ss, ss), Color.White);
				_spriteBatch.Draw(penkuSheet, new Rectangle((vwidth / 2) - bs, (int)bs * 7, bs * 2, bs * 2), new Rectangle(6 * ss, ss, ss, ss), Color.White);
			}


			_spriteBatch.End();


			base.Draw(gameTime);
		}
	}
}
