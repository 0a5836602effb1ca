/*
 * Each frame, including in edit mode, turns this object to face the same way as the assigned
 * camera. When the distance is positive, it first places the object that far along the camera's
 * forward axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Billboarding : MonoBehaviour
{

	[SerializeField]
    private Camera _camera = null;

    [SerializeField]
    private float _distance = 0.0f;
    
	void Update ()
    {
		UpdateBillboarding();
	}


    private void UpdateBillboarding()
    {
        if (_camera == null) return;

        if (_distance > 0)
        {
            transform.position = _camera.transform.position + _camera.transform.forward * _distance;
        }

        transform.LookAt(transform.position + this._camera.transform.rotation * Vector3.forward,
                this._camera.transform.rotation * Vector3.up);
    }
}
