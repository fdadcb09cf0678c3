// Stand-in: the phone platform's sign-in service type, which MonoGame does not serve. Game1's Game Center
// helpers only name it; nothing signs in here.
namespace Microsoft.Xna.Framework.GamerServices
{
	public class SignedInGamer
	{
	}
}
