/*
 * Shows a bar's fill by setting the object's local x scale to scale, keeping y and z at 1.
 */
using UnityEngine;

public class HpBar : MonoBehaviour {

	private Transform _transform;

	private Vector3 _vector3 = new Vector3(0, 0, 0);

	public void SetHpBar(float scale)
	{
		if(_transform == null)
		{
			_transform = transform;
		}
		_vector3.Set(scale, 1, 1);
		_transform.localScale = _vector3;
	}
}
