using Microsoft.Xna.Framework;

namespace PENKUdroid
{
	public static class Program
	{
		/// <summary>
		/// Creates the game in a 480x800 portrait window that stands in for the phone's screen, with the
		/// phone's finger and Back key.
		/// </summary>
		public static Game1 CreateGame()
		{
			Game1 game = new Game1();
			GraphicsDeviceManager graphics = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
			graphics.IsFullScreen = false;
			graphics.PreferredBackBufferWidth = 480;
			graphics.PreferredBackBufferHeight = 800;
			game.Components.Add(new PhoneInput(game));
			return game;
		}

		static void Main()
		{
			using (Game1 game = CreateGame())
			{
				game.Run();
			}
		}
	}
}
