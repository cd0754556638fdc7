/// <summary>
/// The values of GlobalManager.current_mode for the network modes; 2 is the solo challenge.
/// </summary>
public static class GameMode {
	public const int Run = 0;
	public const int Stop = 1;
}
