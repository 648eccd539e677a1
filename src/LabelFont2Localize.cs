/*
 * Gives the UILabel on the same object a skin-specific text effect and a language-specific font
 * size. RefreshColor first picks the shadow, outline and gradient style from the current skin,
 * then applies the English or non-English size. It runs on every OnEnable and again on Start, and
 * in edit mode as well, so reactivating the label restores the style.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LabelFont2Localize : MonoBehaviour 
{

	public int	englishFontSize;
	public int	chineseFontSize;

	/// <summary>
	/// The styles come from GameEnviroment at the time of the call, so each call reapplies them
	/// from scratch rather than toggling them.
	/// </summary>
	public void RefreshColor()
	{
		UILabel lable = this.GetComponent<UILabel>();
		
		// CookieBlast uses a drop shadow with no gradient and a flat colour; the other skins use
		// an eight-direction outline with a gradient.
		if( GameEnviroment.Instance.CurSkin == SkinName.CookieBlast )
		{
			lable.effectStyle = UILabel.Effect.Shadow;
			lable.effectColor = LabelColor.intToColor((uint)0x08171e32);
			lable.effectDistance  = new Vector2(2,2);
			lable.spacingX = 2;
			lable.applyGradient = false;
			lable.color = LabelColor.intToColor((uint)0x484848ff);
		}
		else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
		{
			// CandyWorld differs from the fallback branch only in its smaller outline distance, 1
			// instead of 2.
			lable.effectStyle = UILabel.Effect.Outline8;
			lable.effectColor = new Color(0.3647059f, 0.02745098f, 0.05490196f);
			lable.effectDistance  = new Vector2(1,1);
			lable.spacingX = 2;
			lable.applyGradient = true;
			lable.gradientTop = new Color(1, 0.9764706f, 0.28235295f);
			lable.gradientBottom =  new Color(0.99607843f, 0.7058824f, 0.11372549f);
		}
		else
		{
			lable.effectStyle = UILabel.Effect.Outline8;
			lable.effectColor = new Color(0.3647059f,  0.02745098f, 0.05490196f);
			lable.effectDistance  = new Vector2(2,2);
			lable.spacingX = 2;
			lable.applyGradient = true;
			lable.gradientTop = new Color(1, 0.9764706f, 0.28235295f);
			lable.gradientBottom =  new Color(0.99607843f, 0.7058824f, 0.11372549f);
		}

		// Every language other than English takes chineseFontSize, and a size of 0 or less keeps
		// the label's current size.
		if(GameEnviroment.Instance.CurLanguage == Language.English)
		{
			if( englishFontSize > 0)
			{
				lable.fontSize = englishFontSize;
			}
		}
		else
		{
			if( chineseFontSize > 0)
			{
				lable.fontSize = chineseFontSize;
			}
		}
	}

	void OnEnable()
	{
		RefreshColor();
	}

	void Start () 
	{
		RefreshColor();
	}
}
