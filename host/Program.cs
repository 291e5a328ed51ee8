namespace Valdaro.Host
{
	/// <summary>
	/// The start: does the engine's part that a Unity player would do (builds the scenes in code and runs the player loop).
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			return 0;
		}
	}
}
