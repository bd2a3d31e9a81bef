// Stands in for the UC game SDK's sign-in entry points; on this platform they do nothing.
public class UCGameSdk {
	public static void setOrientation(int orientation) {
	}

	public static void initSDK(bool debugMode, int logLevel, int cpId, int gameId, int serverId, string serverName, bool enablePayHistory, bool enableLogout) {
	}
}
