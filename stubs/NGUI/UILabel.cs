// Stands in for NGUI's UILabel: a label component holding its text and draw depth.
using UnityEngine;

public class UILabel : MonoBehaviour {
	public string text;
	public int depth;
}
