// Stands in for the game's UC SDK settings, with plain values.
public class UCConfig {
	public static bool debugMode = false;
	public static int cpid = 0;
	public static int gameid = 0;
	public static int serverid = 0;
	public static string servername = "";
}
