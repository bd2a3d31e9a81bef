/// <summary>
/// An error waiting to be handed to the script's ErrorLog by LuaManager.UpdatePushError.
/// </summary>
public class LuaError {
	public string error;
	public string traceBack;
}
