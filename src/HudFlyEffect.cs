/// <summary>What flies to the HUD (HudManager.PlayFlyEffect).</summary>
public enum HudFlyEffect
{
    Gold,
    Heart,
    PetPoint,
}
