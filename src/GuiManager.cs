using UnityEngine;

/// <summary>
/// Per-frame hook for scripts: fills MouseState, hands queued errors to ErrorLog and lets the
/// scripts draw in OnGUI.
/// </summary>
public class GuiManager : MonoBehaviour {
	private bool mHasLast = false;

	public static void init() {
		GameObject tObj = new GameObject("GuiManager");
		tObj.AddComponent<GuiManager>();
	}

	void Update() {
		// Unity's mouse y grows upward; MouseState's y runs from 0 at the top to 1 at the bottom.
		float x = Input.mousePosition.x / Screen.width;
		float y = 1 - Input.mousePosition.y / Screen.height;
		MouseState.deltaX = mHasLast ? x - MouseState.x : 0;
		MouseState.deltaY = mHasLast ? y - MouseState.y : 0;
		MouseState.x = x;
		MouseState.y = y;
		MouseState.down = Input.GetMouseButton(0);
		mHasLast = true;
		LuaManager.UpdatePushError();
	}

	void OnGUI() {
		LuaManager.CallFunction("OnGUI");
	}
}
