/*
 * Restyles the UILabel on the same object when the language is Thai: outline, gradient, size 42
 * and no letter spacing.
 */
using UnityEngine;

public class LabelFont3Localize : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
		if(GameEnviroment.Instance.CurLanguage == Language.Thailand)
		{
			var uiLabel = this.GetComponent<UILabel>();
			uiLabel.effectStyle = UILabel.Effect.Outline;
			uiLabel.fontSize = 42;
			uiLabel.spacingX = 0;
			// Moves the label 8 units down from where it starts; because this is done only in
			// Start, the shift happens once per instance.
			uiLabel.transform.localPosition = new Vector3(uiLabel.transform.localPosition.x, uiLabel.transform.localPosition.y-8, uiLabel.transform.localPosition.z);
			uiLabel.effectColor = new Color(0.2f, 0.149f, 0.07f);
			uiLabel.gradientTop = new Color(1f, 1f, 1f);
			uiLabel.gradientBottom = new Color(0.854f, 0.66f, 0.27f);
			uiLabel.applyGradient = true;
		}
	}
}
