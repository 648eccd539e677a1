/// <summary>Plays effect animations. Nothing in the game starts one, so no instance is made and
/// BaseApplication's null check skips its Update.</summary>
public class EffectAnimationManager
{
    public static EffectAnimationManager Singleton { get; private set; }

    public void Update()
    {
    }
}
