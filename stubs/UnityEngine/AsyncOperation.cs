// Stand-in for UnityEngine.AsyncOperation (Unity engine): a finished-or-not operation a coroutine can wait on.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
