// Stand-in for AOT.MonoPInvokeCallbackAttribute (Unity's iOS AOT marker for native callbacks, imported by WeChatBinding
// on iOS builds): only marks a method; there is no native pay SDK to call it.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
