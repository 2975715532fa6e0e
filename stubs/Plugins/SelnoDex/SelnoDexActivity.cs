// Stands in for the game's Android activity, Java class com.SelnoDex.player.SelnoDexActivity, as the game reaches it
// through getCurrentActivity for the advertising id. This machine has no advertising service: the id is empty and ad
// tracking is off.
namespace com.SelnoDex.player
{
	public class SelnoDexActivity
	{
		private static readonly SelnoDexActivity s_current = new SelnoDexActivity();

		public static SelnoDexActivity getCurrentActivity() { return s_current; }

		public string GetAdvertisingId() { return string.Empty; }

		public bool IsAdTrackingEnabled() { return false; }
	}
}
