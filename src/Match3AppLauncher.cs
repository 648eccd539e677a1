/// <summary>The scene's launcher component (on "GlobalObject"): starts the match-3 application.</summary>
public class Match3AppLauncher : BaseAppLauncher
{
    protected override BaseApplication CreateApp()
    {
        return new Match3Application();
    }
}
