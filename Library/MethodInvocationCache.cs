/*
 * Declares nested helper types for a partial class: a hashable key pairing a reflected method with
 * a boolean, an empty marker class, a struct holding one toggle, and two delegate signatures, one
 * taking the cache and a context, the other a target and argument array.
 */
using System;
using System.Reflection;

internal sealed partial class MethodInvocationCache
{
    private struct MethodCacheKey : IEquatable<MethodCacheKey>
    {
        private readonly MethodBase method;
        private readonly bool flag;

        public MethodCacheKey(MethodBase method, bool flag)
        {
            this.method = method;
            this.flag = flag;
        }

        public readonly MethodBase GetMethod()
        {
            return method;
        }

        public readonly bool GetFlag()
        {
            return flag;
        }

        public override int GetHashCode()
        {
            // The key must hold a non-null method: hashing calls GetHashCode on it, and a null
            // method throws here.
            return GetMethod().GetHashCode() ^ GetFlag().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null or any object that is not this key type compares unequal.
            if (obj is MethodCacheKey other)
            {
                return Equals(other);
            }
            return false;
        }

        public bool Equals(MethodCacheKey other)
        {
            // Two keys match only when both the method and the flag match.
            return GetMethod() == other.GetMethod() && GetFlag() == other.GetFlag();
        }
    }

    private sealed class SentinelMarker
    {
        public SentinelMarker()
        {
        }
    }

    private delegate void InstanceAction(MethodInvocationCache cache, InvocationContext context);

    private struct ToggleState
    {
        public bool Enabled;
    }

    private delegate object DynamicInvoker(object target, object[] arguments);
}
