/*
 * Scrolls the object along local x each frame and wraps it from EndX back to StartX.
 */
using UnityEngine;

public class LayerMovement : MonoBehaviour
{
    public float speed;

    public float StartX = 510f;

    public float EndX = -510f;

    // Use this for initialization
    void Start() 
	{
	    
	}

    // Update is called once per frame
    void Update() 
	{
        // The step scales by the shared UIPassOthers.SceneMoveSpeed, so all layers speed up or
        // slow down together.
        float curPX = transform.localPosition.x + speed * UIPassOthers.SceneMoveSpeed * Time.deltaTime;
        if (curPX < EndX)
        {
            // Only the low edge is checked, and the overshoot is carried over: with StartX 510 and
            // EndX -510, x = -515 gives d = 5 and a new x of 505.
            float d = EndX - curPX;
            curPX = StartX - d;
        }
        transform.localPosition = new Vector3(curPX, transform.localPosition.y, transform.localPosition.z);
	}
}
