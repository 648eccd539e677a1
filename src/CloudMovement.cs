/*
 * Moves the object right each frame at a randomly chosen speed and wraps it back to the left edge
 * once it passes the right.
 */
using UnityEngine;

/// <summary>
/// Cloud movement.
/// </summary>
public class CloudMovement : MonoBehaviour
{
    private static readonly int FromX = -35;
    private static readonly int ToX = 35;
    private float speedX;
	
	public void Start()
	{
		// Random.Range with floats gives a speed between 1.4 and 1.6 local units per second.
		speedX = 1f + Random.Range(0.4f, 0.6f);
	}
	
	public void Update()
	{
		Vector3 pos = transform.localPosition;
		pos.x += Time.deltaTime * speedX;
		if (pos.x > ToX ) 
			pos.x = FromX;
		
		transform.localPosition = pos;
	}
}
