// Stand-in for HOTween (Holoville.HOTween): CookyMapUI imports the namespace and calls nothing in it, so no tween is
// made; this one type only makes the namespace exist.
namespace Holoville.HOTween
{
    public static class HOTween { }
}
