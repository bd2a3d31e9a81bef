public class MouseState {
	/// <summary>
	/// 鼠标当前位置x。0左，1右。
	/// </summary>
	public static float x;
	/// <summary>
	/// 鼠标当前位置y。0上，1下。
	/// </summary>
	public static float y;
	/// <summary>
	/// 鼠标左键是否按住。
	/// </summary>
	public static bool down = false;
	/// <summary>
	/// 按键数量。伪安卓中只有0和1。
	/// </summary>
	public static int touchCount {
		get {
			return down ? 1 : 0;
		}
	}
	/// <summary>
	/// 鼠标x移动量。鼠标松开后为0。
	/// </summary>
	public static float deltaX {
		// While the button is up this reads 0, but the stored value stays and returns once down is
		// true again unless it is reset.
		get {
			if (down)
				return _deltaX;
			else
				return 0;
		}
		set {
			_deltaX = value;
		}
	}
	/// <summary>
	/// 鼠标y移动量。鼠标松开后为0。
	/// </summary>
	public static float deltaY {
		get {
			if (down)
				return _deltaY;
			else
				return 0;
		}
		set {
			_deltaY = value;
		}
	}
	private static float _deltaX;
	private static float _deltaY;
}
