using UnityEngine;

public class CameraFlow : MonoBehaviour {
    public Transform target;

    Vector3 offset;

    bool flowed;

    // Use this for initialization
    void Start ()
    {

    }

    public void StartFlow() {
        // The offset is captured once at start, so the camera keeps the same relative position to
        // the target while following.
        offset = target.position-transform.position;
        flowed = true;
    }

    public void StopFlow() {
        flowed = false;
    }

	// Update is called once per frame
	void Update () {
		if(flowed) {
            // Subtracting the fixed offset moves the camera by exactly as much as the target
            // moved.
            transform.position = target.position-offset;
        }
    }
}
