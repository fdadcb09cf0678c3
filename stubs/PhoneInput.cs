// Stand-in for the phone's touch screen and Back key: MonoGame's desktop platform feeds neither TouchPanel
// nor GamePad Back. The left mouse button is one finger: its press, moves and release go to MonoGame's own
// TouchPanel (and so to its gesture recogniser). Escape holds the Back button of an SDL virtual game
// controller for one frame per press.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace PENKUdroid
{
	public class PhoneInput : GameComponent
	{
		static readonly MethodInfo addEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, null,
			new Type[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

		[DllImport("libSDL2-2.0.so.0")]
		static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
		[DllImport("libSDL2-2.0.so.0")]
		static extern IntPtr SDL_JoystickOpen(int deviceIndex);
		[DllImport("libSDL2-2.0.so.0")]
		static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
		[DllImport("libSDL2-2.0.so.0")]
		static extern void SDL_JoystickUpdate();
		[DllImport("libSDL2-2.0.so.0")]
		static extern uint SDL_GetMouseState(out int x, out int y);

		IntPtr joystick;
		bool fingerDown;
		Vector2 fingerAt;
		bool escapeHeld;
		bool backPressed;

		public PhoneInput(Game game) : base(game)
		{
			// 1 is a game controller; its button 4 is BACK.
			joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
			// The window's key events, so that a press shorter than a frame still counts; a held key counts once.
			game.Window.KeyDown += (sender, e) => { if (e.Key == Keys.Escape && !escapeHeld) { escapeHeld = backPressed = true; } };
			game.Window.KeyUp += (sender, e) => { if (e.Key == Keys.Escape) { escapeHeld = false; } };
		}

		public override void Update(GameTime gameTime)
		{
			// SDL's own record of the mouse in the window, kept from its events: the X server's pointer, which
			// Mouse.GetState reads, can stand still while a button is held.
			int x, y;
			bool down = (SDL_GetMouseState(out x, out y) & 1) != 0;
			Vector2 at = new Vector2(x, y);
			if (down != fingerDown || (down && at != fingerAt))
			{
				Finger(down ? (fingerDown ? TouchLocationState.Moved : TouchLocationState.Pressed) : TouchLocationState.Released, at);
			}
			fingerDown = down;
			fingerAt = at;
			Back(backPressed);
			backPressed = false;
			base.Update(gameTime);
		}

		public void Finger(TouchLocationState state, Vector2 position)
		{
			addEvent.Invoke(null, new object[] { 1, state, position, false });
		}

		public void Back(bool pressed)
		{
			SDL_JoystickSetVirtualButton(joystick, 4, (byte)(pressed ? 1 : 0));
			// Makes the new state readable at once, even by an Update that runs before the next event pump.
			SDL_JoystickUpdate();
		}
	}
}
