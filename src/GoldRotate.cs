using UnityEngine;

public class GoldRotate : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Spins around the local Z axis at 40 degrees per second, independent of frame rate.
        transform.Rotate(new Vector3(0, 0, 40) * Time.deltaTime);
	}
}
