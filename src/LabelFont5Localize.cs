/*
 * Sets the line spacing of the same object's UILabel to 12 once at start, but only for Thai.
 */
using UnityEngine;

public class LabelFont5Localize : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		if(GameEnviroment.Instance.CurLanguage == Language.Thailand)
		{
			var uiLabel = this.GetComponent<UILabel>();
			uiLabel.spacingY = 12;
		}
	}
}
