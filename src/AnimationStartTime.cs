/*
 * On Start, moves the named animation state to StartTime seconds.
 */
using UnityEngine;

public class AnimationStartTime : MonoBehaviour {
	public string AnimationName;
	public float StartTime;

	void Start () {
		animation [AnimationName].time = StartTime;
	}
}
