/*
 * Styles the UILabel on the same object from a fixed table keyed by the current skin and the
 * label's ColorEnum role. RefreshColor reads GameEnviroment.Instance.CurSkin once per branch test
 * and sets color, gradient, outline or effect colour, depending on the role. Colours are written
 * as packed 0xRRGGBBAA integers and converted by intToColor, which LabelFont2Localize also uses.
 * SkinColor keeps a copy of the label colour for some role and skin pairs. Start applies the table
 * once, and ExecuteInEditMode makes that happen in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LabelColor : MonoBehaviour
{
    public Color SkinColor;

    /// <summary>
    /// Role of this label; RefreshColor picks the style it applies from this value together with
    /// the current skin.
    /// </summary>
    public ColorEnum MyColor;

    /// <summary>
    /// Unpacks a 32-bit 0xRRGGBBAA value into a Color with each channel scaled to 0–1: for
    /// 0x11223344, r = 17/255 ≈ 0.067, g = 34/255 ≈ 0.133, b = 51/255 = 0.2, a = 68/255 ≈ 0.267.
    /// </summary>
    public static Color intToColor(uint val)
    {
        // Because val is unsigned, shifting by 24 leaves only the top byte, so no mask is needed
        // here.
        float r = (float)(val >> 24) / 255;
        // After each shift, % 256 keeps only the lowest byte, which isolates one channel.
        float g = (float)((val >> 16) % 256) / 255;
        float b = (float)((val >> 8) % 256) / 255;
        float a = (float)(val % 256) / 255;

        return new Color(r, g, b, a);
    }

    public void RefreshColor()
    {        
        // A UILabel must be on the same object, because every branch below writes to it.
        UILabel label = this.GetComponent<UILabel>();

        // Only these four skins are handled; for any other skin, or for a role that has no case,
        // the label is left as it is.
        if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
        {
            switch (MyColor)
            {
                // The CandyWorld main button gets an outlined, gradient-filled style and keeps its
                // base colour, and SkinColor is not updated for it.
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.Outline;
                    label.applyGradient = true;
                    label.gradientTop = intToColor((uint)0xFFFFFFFF);
                    label.gradientBottom = intToColor((uint)0xFFCD00FF);
                    label.effectColor = intToColor((uint)0x520000C7);
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor((uint)0x954330FF);
                    // SkinColor is updated only where the code copies label.color into it; MainBtn
                    // never updates it, and BaseColor updates it only in this skin.
                    SkinColor = label.color;
                    break;
                case ColorEnum.BoardText:
                    label.gradientTop = intToColor((uint)0xffffffff);
                    label.gradientBottom = intToColor((uint)0xffb800ff);
                    label.applyGradient = true;
                    label.effectColor = intToColor((uint)0x340000bc);
                    label.color = intToColor((uint)0xffffffff);
                    SkinColor = label.color;
                    break;
                case ColorEnum.BoardText2:
                    label.color = intToColor((uint)0xFFF2DBFF);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0x4E1313FF);
                    break;
            }
        }       
        else if (GameEnviroment.Instance.CurSkin == SkinName.CookieCrush)
        {
            // In the CookieCrush skin, the main button loses its outline and gradient, so its
            // plain label colour shows.
            switch (MyColor)
            {
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.None;
                    label.applyGradient = false;
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor((uint)0xFFFDCAFF);
                    break;
                case ColorEnum.BoardText:
                    label.color = intToColor((uint)0x702a00ff);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0xffe98eff);
                    break;
                case ColorEnum.BoardText2:
                    label.color = intToColor((uint)0xffffffff);
                    // Gradient ends are set before applyGradient is switched on, so the gradient
                    // is drawn with this skin's colours.
                    label.gradientTop = intToColor((uint)0x592100ff);
                    label.gradientBottom = intToColor((uint)0x722900ff);
                    label.applyGradient = true;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0xFFE8C4FF);
                    break;
            }
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            switch (MyColor)
            {
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.None;
                    label.applyGradient = false;
                    break;
                case ColorEnum.BaseColor:
                    // DessertCrush matches CookieCrush except for BaseColor, which here uses the
                    // same colour as BoardText.
                    label.color = intToColor((uint)0x702a00ff);
                    break;
                case ColorEnum.BoardText:
                    label.color = intToColor((uint)0x702a00ff);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0xffe98eff);
                    break;
                case ColorEnum.BoardText2:
                    label.color = intToColor((uint)0xffffffff);
                    label.gradientTop = intToColor((uint)0x592100ff);
                    label.gradientBottom = intToColor((uint)0x722900ff);
                    label.applyGradient = true;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0xFFE8C4FF);
                    break;
            }   
        }     
        else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            // FishCrush uses exactly the same values as CookieCrush for all four roles.
            switch (MyColor)
            {
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.None;
                    label.applyGradient = false;
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor((uint)0xFFFDCAFF);
                    break;
                case ColorEnum.BoardText:
                    label.color = intToColor((uint)0x702a00ff);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0xffe98eff);
                    break;
                case ColorEnum.BoardText2:
                    label.color = intToColor((uint)0xffffffff);
                    label.gradientTop = intToColor((uint)0x592100ff);
                    label.gradientBottom = intToColor((uint)0x722900ff);
                    label.applyGradient = true;
                    SkinColor = label.color;
                    label.effectColor = intToColor((uint)0xFFE8C4FF);
                    break;
            }
        }        
    }

    /// <summary>
    /// Runs in the editor too because of ExecuteInEditMode; changing skins later needs another call
    /// to RefreshColor.
    /// </summary>
    void Start()
    {
        RefreshColor();
    }
    // Update is called once per frame
    void Update()
    {

    }
}
