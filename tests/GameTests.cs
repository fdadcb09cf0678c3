/*
 * Drives Game1 the way a player would and checks the result. Each test gets a new game from
 * Program.CreateGame, steps it frame by frame with RunOneFrame, and sends finger and Back events
 * through its PhoneInput component. The string indexer reads and writes Game1's private fields by
 * reflection, so a test can set up a board or state directly and then assert on it. The settings
 * store, the static settings cache and SoundEffect's system state outlive a single game, so the
 * constructor and Start reset them, and tests do not run in parallel. Tests that need in-game
 * input call Play first; Counted swaps a sound field for a counter.
 */
using System;
using System.Collections;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using PENKUdroid;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs Game1 as Program joins it, in its 480x800 window (bs = 50, the board from x = 90), with an empty
	/// settings store, fed through the phone's stand-in.
	/// </summary>
	public class GameTests : IDisposable
	{
		/// <summary>
		/// Replaced by Start, so a test that restarts disposes the old game before calling it.
		/// </summary>
		Game1 game;
		/// <summary>
		/// The PhoneInput that CreateGame adds. Tests call its Finger and Back directly, not
		/// through the mouse or the Escape key.
		/// </summary>
		PhoneInput input;

		public GameTests()
		{
			// Removing the user store also removes settings.txt, so every test begins with no
			// saved high score or flags.
			IsolatedStorageFile.GetUserStoreForApplication().Remove();
			Start();
		}

		public void Dispose()
		{
			game.Dispose();
		}

		void Start()
		{
			// A new start reads the settings file again, and opens the sound system that the last game shut down.
			typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			FieldInfo soundSystem = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
			soundSystem.SetValue(null, Enum.Parse(soundSystem.FieldType, "NotInitialized"));
			game = Program.CreateGame();
			// With a variable time step, each RunOneFrame runs one update and one draw without
			// waiting for the target frame time, so frame counts in the tests stay exact.
			game.IsFixedTimeStep = false;
			input = game.Components.OfType<PhoneInput>().Single();
			// These first frames initialise the game and load its content, which
			// StartShowsTheTitleWithItsContent then checks.
			Frames(2);
		}

		/// <summary>
		/// Values come back boxed, so callers cast them or compare them as objects.
		/// </summary>
		object this[string field]
		{
			get { return typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game); }
			set { typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value); }
		}

		(int, int, int, int) Pair()
		{
			// Gives the two blocks' columns and rows as one tuple, first block then second, so a
			// whole pair can be compared at once.
			return ((int)this["px1"], (int)this["py1"], (int)this["px2"], (int)this["py2"]);
		}

		int Blocks()
		{
			int count = 0;
			// Counts only columns 2 to 7 and rows 0 to 14. The 99 cells at column 1 and row 15,
			// which PlayStartsAGameAfterTheTutorialSteps checks, fall outside this range.
			for (int x = 2; x < 8; x++)
				for (int y = 0; y < 15; y++)
					if (game.gamearray[x, y] > 0) { count++; }
			return count;
		}

		void Frames(int count)
		{
			for (int i = 0; i < count; i++) { game.RunOneFrame(); }
		}

		void Until(Func<bool> done)
		{
			// Stops after 600 frames and asserts, so a condition that never comes true fails the
			// test instead of hanging it.
			for (int i = 0; i < 600 && !done(); i++) { game.RunOneFrame(); }
			Assert.True(done());
		}

		void Touch(TouchLocationState state, int x, int y)
		{
			// Each event gets its own frame, so the game sees every touch state in a separate
			// update.
			input.Finger(state, new Vector2(x, y));
			Frames(1);
		}

		void Tap(int x, int y)
		{
			Touch(TouchLocationState.Pressed, x, y);
			Touch(TouchLocationState.Released, x, y);
		}

		/// <summary>Presses at the first point, moves through the others and lifts at the last.</summary>
		void Drag(params int[] xys)
		{
			// The arguments are x, y pairs. For example, Drag(240, 500, 260, 500, 320, 500)
			// presses at (240, 500), moves to (260, 500) and then (320, 500), and lifts at (320,
			// 500), taking four frames.
			Touch(TouchLocationState.Pressed, xys[0], xys[1]);
			for (int i = 2; i < xys.Length; i += 2) { Touch(TouchLocationState.Moved, xys[i], xys[i + 1]); }
			Touch(TouchLocationState.Released, xys[xys.Length - 2], xys[xys.Length - 1]);
		}

		void Back()
		{
			// PhoneInput's own Update sets the button back to released on every frame that has no
			// pending Escape press, so each call counts as one press.
			input.Back(true);
			Frames(1);
		}

		/// <summary>Plays from the title as a player who has done the tutorial.</summary>
		void Play()
		{
			// With the flag set, the Play tap at (240, 775) skips the tutorial steps, as
			// ScoresAndFlagsAreReadBackAtTheNextStart shows.
			this["tutorialcomplete"] = true;
			Tap(240, 775);
		}

		void DropPair(int shape1, int shape2, int endstate = 1)
		{
			this["shape1"] = shape1;
			this["shape2"] = shape2;
			// The tap at (200, 120) drops the pair. An endstate of 1 means the next pair is ready,
			// and 5 means the game ended, as in
			// APairLandingInTheTopRowsEndsTheGameAndATapReturnsToTheTitle.
			Tap(200, 120);
			Assert.Equal(2, this["gamestate"]);
			Until(() => (int)this["gamestate"] == endstate);
		}

		/// <summary>
		/// A Sound with no effect that only counts calls to Play.
		/// </summary>
		class Counting : Sound
		{
			public int Plays;

			public Counting() : base(null, 0f)
			{
			}

			public override void Play(float volume, float pan = 0f, float? pitch = null)
			{
				Plays++;
			}
		}

		Counting Counted(string sound)
		{
			Counting counting = new Counting();
			// Replaces the named Game1 field, so every later play of that sound is counted instead
			// of heard.
			this[sound] = counting;
			return counting;
		}

		[Fact]
		public void StartShowsTheTitleWithItsContent()
		{
			Assert.Equal(0, this["gamemode"]);
			Assert.Equal(false, this["howtoplay"]);
			Assert.NotNull(this["myFont"]);
			Assert.Equal(1600, ((Texture2D)this["penkuSheet"]).Width);
			Assert.False(((Sound)this["vibe"]).IsDisposed);
			Assert.Equal(0, this["highscore"]);
			Assert.Equal(0, this["score"]);
		}

		[Fact]
		public void LoadStateOnAnEmptyStoreClearsScoreAndFlags()
		{
			// These values are set first so the test shows that loadState overwrites them with
			// defaults when the store is empty.
			this["highscore"] = 900;
			this["hasrated"] = true;
			this["tutorialcomplete"] = true;
			game.loadState();
			Assert.Equal(0, this["highscore"]);
			Assert.Equal(false, this["hasrated"]);
			Assert.Equal(false, this["tutorialcomplete"]);
		}

		[Fact]
		public void MuteOnTheTitleSilencesTheGame()
		{
			Tap(120, 775);
			Assert.Equal(true, this["mute"]);
			Tap(120, 775);
			Assert.Equal(false, this["mute"]);
			// Three taps leave the game muted, so the landing below must not play clink.
			Tap(120, 775);
			Counting clink = Counted("clink");
			Play();
			DropPair(1, 2);
			Assert.Equal(2, game.gamearray[4, 14]);
			Assert.Equal(0, clink.Plays);
		}

		[Fact]
		public void HowToPlayShowsTheHelpUntilATapOrBack()
		{
			// (360, 775) opens the help, and a tap at (240, 775) closes it without starting a
			// game.
			Tap(360, 775);
			Assert.Equal(true, this["howtoplay"]);
			Tap(240, 775);
			Assert.Equal(false, this["howtoplay"]);
			Assert.Equal(0, this["gamemode"]);
			Tap(360, 775);
			Back();
			Assert.Equal(false, this["howtoplay"]);
		}

		[Fact]
		public void RateTapSetsAndSavesTheFlagOncePastTheScore()
		{
			// The threshold is 2000: at 1999 the tap changes nothing.
			this["highscore"] = 1999;
			Tap(240, 400);
			Assert.Equal(false, this["hasrated"]);
			this["highscore"] = 2000;
			Tap(240, 400);
			Assert.Equal(true, this["hasrated"]);
			Assert.Equal("True", IsolatedStorageSettings.ApplicationSettings["hasrated"]);
		}

		[Fact]
		public void PlayStartsAGameAfterTheTutorialSteps()
		{
			// A block placed before the game starts must be cleared by the Play tap.
			game.gamearray[3, 5] = 1;
			Tap(240, 775);
			Assert.Equal(100, this["gamemode"]);
			Assert.Equal(1, this["gamestate"]);
			Assert.Equal(0, Blocks());
			Assert.Equal(99, game.gamearray[1, 5]);
			Assert.Equal(99, game.gamearray[4, 15]);
			Assert.Equal(1, this["tutorial"]);
			Frames(300);
			Assert.Equal(2, this["tutorial"]);
			// Taps neither drop nor turn the pair in the first three steps.
			Tap(200, 120);
			Tap(240, 500);
			Assert.Equal(1, this["gamestate"]);
			Assert.Equal(true, this["vertical"]);
			// Step 7 with its count at 300 ends the tutorial on the next frame.
			this["tutorial"] = 7;
			this["tutcount"] = 300;
			Frames(1);
			Assert.Equal(0, this["tutorial"]);
			Assert.Equal(true, this["tutorialcomplete"]);
		}

		[Fact]
		public void DragsMoveThePairInSwipeModeAndATouchJumpsItInTapMode()
		{
			Play();
			// An 80-pixel drag to the right moves the pair one column, from 4 to 5.
			Drag(240, 500, 260, 500, 280, 500, 300, 500, 320, 500);
			Assert.Equal((5, 0, 5, 1), Pair());
			this["trackfinger"] = true;
			Touch(TouchLocationState.Pressed, 340, 500);
			Assert.Equal((6, 0, 6, 1), Pair());
		}

		[Fact]
		public void ATapBelowTheBarTurnsThePair()
		{
			Play();
			// The first block swings around the second: (4,0,4,1) becomes (5,1,4,1) and then
			// (4,1,4,0).
			Tap(240, 500);
			Assert.Equal(false, this["vertical"]);
			Assert.Equal((5, 1, 4, 1), Pair());
			Tap(240, 500);
			Assert.Equal(true, this["vertical"]);
			Assert.Equal((4, 1, 4, 0), Pair());
		}

		[Fact]
		public void TheBarAFlickOrTheFadeDropsThePairWhichLands()
		{
			Play();
			Counting clink = Counted("clink");
			DropPair(1, 2);
			Assert.Equal(1, game.gamearray[4, 13]);
			Assert.Equal(2, game.gamearray[4, 14]);
			Assert.Equal(1, clink.Plays);
			// A horizontal pair's blocks land on their own.
			Tap(240, 500);
			// Block 3 at column 5 falls to the empty bottom row 14. Block 4 at column 4 stops at
			// row 12, above the 1 and 2 already there.
			DropPair(3, 4);
			Assert.Equal(3, game.gamearray[5, 14]);
			Assert.Equal(4, game.gamearray[4, 12]);
			// A steady drag down does not drop; one that keeps speeding up does.
			Drag(240, 300, 240, 320, 240, 340, 240, 360, 240, 380);
			Assert.Equal(1, this["gamestate"]);
			Drag(240, 300, 240, 305, 240, 315, 240, 335, 240, 375, 240, 455);
			Assert.Equal(2, this["gamestate"]);
			Until(() => (int)this["gamestate"] == 1);
			this["bandalpha"] = 0.04f;
			Frames(1);
			Assert.Equal(2, this["gamestate"]);
		}

		[Fact]
		public void ALandingThatJoinsTwoStarsClearsTheGroupAndScores()
		{
			Play();
			// The pair's lower block, a 91, lands at row 13 on the 91 at row 14, and the 1 above
			// it shares the stars' colour (91 % 90). Three blocks with two stars score 30, as in
			// the first row of the theory below.
			game.gamearray[4, 14] = 91;
			DropPair(1, 91);
			Until(() => (int)this["scored"] == 0);
			Assert.Equal(30, this["score"]);
			Assert.Equal(0, Blocks());
		}

		[Theory]
		[InlineData(3, 2, 1, 30)]
		[InlineData(3, 3, 1, 180)]
		[InlineData(7, 2, 2, 180)]
		[InlineData(13, 2, 1, 250)]
		[InlineData(4, 1, 1, 0)]
		public void CheckAreaClearsAndScoresGroupsWithTwoStarsOrMore(int blocks, int stars, int phase, int scored)
		{
			// Fills six cells per row from column 2, starting at the bottom row. The first `stars`
			// blocks are 91. For example, 7 blocks take all of row 14 and column 2 of row 13.
			for (int i = 0; i < blocks; i++) { game.gamearray[2 + i % 6, 14 - i / 6] = i < stars ? 91 : 1; }
			this["phase"] = phase;
			game.checkArea();
			Assert.Equal(scored, this["scored"]);
			Assert.Equal(scored == 0 ? blocks : 0, Blocks());
			// Only the 13-block group, over 11 blocks, sets quake.
			Assert.Equal(blocks > 11 ? 40 : 0, this["quake"]);
		}

		[Fact]
		public void ARoundPastAChainOfTwoAddsAHundredPerChainStepAndCombosAddFifty()
		{
			Play();
			this["phase"] = 3;
			this["combo"] = 2;
			this["scored"] = 105;
			this["gamestate"] = 3;
			Frames(1);
			// The shown score takes 5 first; what is left is pending.
			Assert.Equal(105 + 100 * 2 + 2 * 50, (int)this["score"] + (int)this["scored"]);
			Assert.Equal(1, this["phase"]);
		}

		[Fact]
		public void ParseSquareJoinsStarsWithPlainBlocksOfTheirColourUpToTheBorder()
		{
			game.gamearray[2, 14] = 91;
			game.gamearray[3, 14] = 1;
			game.gamearray[2, 13] = 1;
			game.gamearray[4, 14] = 92;
			game.gamearray[3, 13] = 2;
			// The star at (2,14) is marked 90. The 1s of its colour are marked 1. The 92 and the
			// 2, which are another colour, stay 0, and so do the border cells at column 1 and row
			// 15.
			game.parseSquare(3, 14);
			Assert.Equal(90, game.delete[2, 14]);
			Assert.Equal(1, game.delete[3, 14]);
			Assert.Equal(1, game.delete[2, 13]);
			Assert.Equal(0, game.delete[4, 14]);
			Assert.Equal(0, game.delete[3, 13]);
			Assert.Equal(0, game.delete[1, 14]);
			Assert.Equal(0, game.delete[2, 15]);
		}

		[Fact]
		public void DropBlocksSettlesOneRowAStepAndEndsWhenNothingMoves()
		{
			game.gamearray[3, 12] = 2;
			game.gamearray[3, 11] = 3;
			int steps = 0;
			this["dropping"] = true;
			// dropping is cleared before each call, and dropBlocks sets it again while anything
			// still moves. A call that leaves offsetY at 0 finishes a one-row step, and the two
			// blocks take two such steps to reach rows 13 and 14.
			for (int i = 0; i < 100 && (bool)this["dropping"]; i++)
			{
				this["dropping"] = false;
				game.dropBlocks();
				if ((int)this["offsetY"] == 0 && (bool)this["dropping"])
				{
					steps++;
					Assert.Equal(2, game.gamearray[3, 12 + steps]);
					Assert.Equal(3, game.gamearray[3, 11 + steps]);
				}
			}
			Assert.Equal(false, this["dropping"]);
			Assert.Equal(2, steps);
			Assert.Equal(2, Blocks());
		}

		[Theory]
		[InlineData(false, 1, 7, 7, 7, 7)]
		[InlineData(false, 1, 6, 7, 6, 7)]
		[InlineData(false, -1, 2, 3, 2, 3)]
		[InlineData(false, -1, 3, 2, 3, 2)]
		[InlineData(true, -1, 4, 4, 2, 2)]
		[InlineData(true, 1, 4, 5, 6, 7)]
		[InlineData(true, 1, 5, 4, 7, 6)]
		public void DragShapesKeepsThePairInColumnsTwoToSeven(bool tapMode, int direction, int px1, int px2, int newpx1, int newpx2)
		{
			this["trackfinger"] = tapMode;
			this["px1"] = px1;
			this["px2"] = px2;
			int border = (int)this["border"];
			// In tap mode one call lands at 240 ± 240 plus the border, past either screen edge. In
			// swipe mode two calls 100 pixels apart make a drag. Either way the pair is held
			// within columns 2 to 7 and keeps its gap.
			if (tapMode)
			{
				game.dragShapes(240 + 240 * direction + border);
			}
			else
			{
				game.dragShapes(240);
				game.dragShapes(240 + 100 * direction);
			}
			Assert.Equal(newpx1, this["px1"]);
			Assert.Equal(newpx2, this["px2"]);
		}

		[Theory]
		[InlineData(0, 1, 7, 6)]
		[InlineData(1, 0, 6, 7)]
		public void RotateShapesAtTheRightEdgeKeepsThePairOnTheBoard(int py1, int py2, int px1, int px2)
		{
			this["px1"] = 7;
			this["px2"] = 7;
			this["py1"] = py1;
			this["py2"] = py2;
			// The turn would put a block in column 8, so the pair moves back to columns 6 and 7.
			game.rotateShapes();
			Assert.Equal((px1, 1, px2, 1), Pair());
		}

		[Fact]
		public void EveryTwentyFirstPairRaisesTheLevel()
		{
			Play();
			Counting levsound = Counted("levsound");
			// lev at 20 means this drop is the 21st pair. It raises level 4 to 5, resets lev, and
			// sets speed to 0.075.
			this["lev"] = 20;
			this["level"] = 4;
			DropPair(1, 2);
			Assert.Equal(5, this["level"]);
			Assert.Equal(0, this["lev"]);
			Assert.True((int)this["levelup"] > 0);
			Assert.Equal(1, levsound.Plays);
			Assert.Equal(0.075f, (float)this["speed"], 4);
		}

		[Theory]
		[InlineData(1, 4)]
		[InlineData(2, 5)]
		[InlineData(3, 6)]
		public void NewPairsUseFewerColoursOnLevelsOneAndTwo(int level, int colours)
		{
			this["tutorial"] = 0;
			this["level"] = level;
			int most = 0;
			for (int i = 0; i < 300; i++)
			{
				game.newShapes();
				// % 90 gives the same colour for a star and a plain block, and 300 draws make it
				// likely that the highest colour turns up.
				most = Math.Max(most, (int)this["next1"] % 90);
			}
			Assert.Equal(colours, most);
		}

		[Fact]
		public void APairLandingInTheTopRowsEndsTheGameAndATapReturnsToTheTitle()
		{
			Play();
			// Alternating 2 and 3 from row 3 down never makes a group, so the pair lands in rows 1
			// and 2 and ends the game.
			for (int y = 3; y < 15; y++) { game.gamearray[4, y] = 2 + y % 2; }
			this["score"] = 300;
			DropPair(1, 4, 5);
			Assert.Equal(300, this["highscore"]);
			Tap(240, 400);
			Assert.Equal(0, this["gamemode"]);
		}

		[Theory]
		[InlineData(2, 500, 520)]
		[InlineData(2, 50, 100)]
		[InlineData(3, 500, 100)]
		public void ABlockInRowsZeroToTwoEndsTheGameAndSavesOnlyANewHighScore(int row, int score, int highscore)
		{
			Play();
			game.gamearray[3, row] = 1;
			this["score"] = score;
			this["scored"] = 20;
			this["highscore"] = 100;
			this["gamestate"] = 3;
			Frames(1);
			// A block in row 2 ends the game. The pending 20 is added first: 500 + 20 = 520 beats
			// the high score of 100, but 50 + 20 does not, and only a new high score is saved.
			Assert.Equal(row < 3 ? 5 : 1, this["gamestate"]);
			Assert.Equal(highscore, this["highscore"]);
			Assert.Equal(highscore > 100, IsolatedStorageSettings.ApplicationSettings.Contains("highscore"));
		}

		[Fact]
		public void TheCornerOrBackPausesAndTheOverlaySetsTheControls()
		{
			Play();
			// The top-right corner pauses. While paused, the fade does not drop the pair.
			Tap(470, 20);
			Assert.Equal(true, this["paused"]);
			this["bandalpha"] = 0.04f;
			Frames(2);
			Assert.Equal(1, this["gamestate"]);
			// The overlay's buttons: (240, 300) mute, (120, 500) tap mode, (360, 500) swipe drop,
			// and (240, 400) resume.
			Tap(240, 300);
			Assert.Equal(true, this["mute"]);
			Tap(120, 500);
			Assert.Equal(true, this["trackfinger"]);
			Tap(360, 500);
			Assert.Equal(false, this["swipedrop"]);
			Tap(240, 400);
			Assert.Equal(false, this["paused"]);
			Back();
			Assert.Equal(true, this["paused"]);
			Tap(470, 20);
			Assert.Equal(false, this["paused"]);
		}

		[Fact]
		public void BackWhilePausedAsksToQuit()
		{
			Play();
			Back();
			Back();
			Assert.Equal(true, this["pausedexit"]);
			// While quit is asked, Back goes back to the pause. (240, 400) then declines, and
			// after two more Backs, (240, 300) confirms and returns to the title.
			Back();
			Assert.Equal(false, this["pausedexit"]);
			Assert.Equal(true, this["paused"]);
			Back();
			Tap(240, 400);
			Assert.Equal(false, this["paused"]);
			Assert.Equal(false, this["pausedexit"]);
			Assert.Equal(100, this["gamemode"]);
			Back();
			Back();
			Tap(240, 300);
			Assert.Equal(false, this["paused"]);
			Assert.Equal(0, this["gamemode"]);
		}

		[Fact]
		public void ScoresAndFlagsAreReadBackAtTheNextStart()
		{
			this["highscore"] = 2500;
			this["hasrated"] = true;
			this["tutorialcomplete"] = true;
			game.saveState();
			// Disposing and starting again acts as a restart that has to read the saved file.
			game.Dispose();
			Start();
			Assert.Equal(2500, this["highscore"]);
			Assert.Equal(true, this["hasrated"]);
			Tap(240, 775);
			Assert.Equal(0, this["tutorial"]);
		}

		[Fact]
		public void SoundsPlayWithinThePitchShiftUnlessAPitchIsGiven()
		{
			// MonoGame's list of playing instances, used to read the pitch each Play set.
			IList playing = (IList)typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
				.GetField("_playingInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// 4410 bytes of 16-bit mono at 22050 Hz is 2205 samples, a tenth of a second.
			SoundEffect effect = new SoundEffect(new byte[4410], 22050, AudioChannels.Mono);
			Sound sound = new Sound(effect, 0.5f);
			float[] pitches = new float[20];
			for (int i = 0; i < pitches.Length; i++)
			{
				sound.Play();
				pitches[i] = ((SoundEffectInstance)playing[playing.Count - 1]).Pitch;
			}
			Assert.All(pitches, pitch => Assert.InRange(pitch, -0.5f, 0.5f));
			// More than one distinct pitch shows the pitch is varied and not fixed.
			Assert.True(pitches.Distinct().Count() > 1);
			sound.Play(1f, 0f, 0.25f);
			Assert.Equal(0.25f, ((SoundEffectInstance)playing[playing.Count - 1]).Pitch);
			sound.Dispose();
			Assert.True(sound.IsDisposed);
			// Disposing the Sound also disposes the effect it holds.
			Assert.True(effect.IsDisposed);
		}
	}
}
