using UnityEngine;

public class AutoHide : MonoBehaviour
{
    public bool hideWhenLowMem = false;
	// Use this for initialization
	void Start () {
        if (hideWhenLowMem && GlobalVars.LowMemMode)
        {
            gameObject.SetActive(false);
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
