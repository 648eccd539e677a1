/// <summary>
/// The pool of reusable GameObjects; PoolUpdate runs each fixed frame. Nothing in the game puts objects in it yet.
/// </summary>
public class GameObjectPool
{
    static GameObjectPool s_instance;

    public static GameObjectPool Instance
    {
        get { return s_instance ?? (s_instance = new GameObjectPool()); }
    }

    public void PoolUpdate()
    {
    }
}
