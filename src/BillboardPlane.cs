/*
 * Each frame, turns this object toward the main camera, along the camera's view direction, or
 * along a fixed vector, depending on Mode. It can then flip the object, force chosen local Euler
 * angles, and snap the position to a followed object plus an offset.
 */
using UnityEngine;

public class BillboardPlane : MonoBehaviour
{
	public enum EMode
	{
		FACE_CAMERA,
		FACE_VIEWPORT,
		LOCK_X,
		CUSTOM_VECTOR
	};
	public EMode Mode;
	public bool Invert = false;
	public Vector3 SelfRotation = Vector3.zero;
	public Vector3 FollowDistance = new Vector3(0,0,0);
	public Vector3 CustomVector = new Vector3(0,1,0);
	
	public GameObject FollowObject = null;

	/// <summary>
	/// Applies the orientation once before the first Update runs.
	/// </summary>
	void Start()
	{
		Update();
	}

	public void ForceUpdate()
	{
		Update();
	}
	
	void Update()
	{
		switch(Mode)
		{
		case EMode.FACE_CAMERA:
			{
				transform.LookAt(Camera.main.transform);
			}
			break;
		case EMode.LOCK_X:
			{
				transform.LookAt(Camera.main.transform);
				// Zeroing the local X angle removes pitch, so a LookAt result of (30, 45, 0)
				// becomes (0, 45, 0).
				Vector3 euler = transform.localRotation.eulerAngles;
				euler.x = 0;
				transform.localRotation = Quaternion.Euler(euler);
			}
			break;
		case EMode.FACE_VIEWPORT:
			{
				// Looks at a point one unit back along the camera's forward, so this object's
				// forward matches the camera's and it faces the view plane. The follow position is
				// used here because the transform is only moved there at the end.
				if (FollowObject != null)
				transform.LookAt(FollowObject.transform.position + FollowDistance - Camera.main.transform.forward, Camera.main.transform.up);
				else
				transform.LookAt(transform.position - Camera.main.transform.forward, Camera.main.transform.up);
			}
			break;
		case EMode.CUSTOM_VECTOR:
			{
				// Normalizing in place writes the unit vector back into the field.
				CustomVector.Normalize();
				transform.LookAt(transform.position + CustomVector);
			}
			break;
		}

		if (Invert)
		{
			transform.forward = -transform.forward;
		}

		Vector3 localRotation = transform.localEulerAngles;
		// Only non-zero components override, so an angle of exactly 0 can't be forced here.
		if (SelfRotation.x != 0) localRotation.x = SelfRotation.x;
		if (SelfRotation.y != 0) localRotation.y = SelfRotation.y;
		if (SelfRotation.z != 0) localRotation.z = SelfRotation.z;
		
		transform.localRotation = Quaternion.Euler(localRotation);
		
		if (FollowObject != null)
		transform.position = FollowObject.transform.position + FollowDistance;
	}
}
