/// <summary>How a FlyEffectManager fly effect draws its sprite.</summary>
public enum EffectSprite
{
    UISIngleSprite,
    UISingleSpriteOnUI,
    UIBoardSpriteOnUI,
}
