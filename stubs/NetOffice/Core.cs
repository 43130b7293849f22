// Stands in for NetOffice's core (NetOffice.ICOMObject, COMObject, Core, Factory): the proxy base every Word/Office wrapper derives from.
using System;
using System.Collections.Generic;

namespace NetOffice
{
    /// <summary>A wrapper of a host object: disposable, with parent/child bookkeeping.</summary>
    public interface ICOMObject : IDisposable
    {
        ICOMObject ParentObject { get; set; }
        bool IsDisposed { get; }
        bool IsCurrentlyDisposing { get; }
        object UnderlyingObject { get; }
        void AddChildObject(ICOMObject childObject);
        bool RemoveChildObject(ICOMObject childObject);
        void DisposeChildInstances();
        void DisposeChildInstances(bool disposeEventBinding);
        void Dispose(bool disposing);
        bool EqualsOnServer(ICOMObject obj);
        Core Factory { get; }
    }

    /// <summary>
    /// Base of all wrappers. Each property read hands out a new wrapper, as the real proxies do; two wrappers are
    /// equal when they wrap the same host object (UnderlyingObject).
    /// </summary>
    public class COMObject : ICOMObject
    {
        private readonly List<ICOMObject> _children = new List<ICOMObject>();
        private ICOMObject _parent;

        public COMObject() { System.Threading.Interlocked.Increment(ref Core.LiveProxies); }

        protected COMObject(ICOMObject parent) : this()
        {
            if (parent != null) { _parent = parent; parent.AddChildObject(this); }
        }

        /// <summary>The host object this wrapper stands for; equality and hashing use it.</summary>
        public virtual object UnderlyingObject { get { return this; } }

        public Core Factory { get { return Core.Default; } }

        /// <summary>A proxy made without a parent hangs under this root, as every NetOffice proxy has a parent.</summary>
        private static readonly COMObject Root = new COMObject();

        public ICOMObject ParentObject
        {
            get { return _parent ?? (this == Root ? null : Root); }
            set { _parent = value; }
        }

        public bool IsDisposed { get; protected set; }
        public bool IsCurrentlyDisposing { get; private set; }

        public void AddChildObject(ICOMObject childObject)
        {
            if (childObject == null) return;
            lock (_children) { if (!_children.Contains(childObject)) _children.Add(childObject); }
        }

        public bool RemoveChildObject(ICOMObject childObject)
        {
            lock (_children) { return _children.Remove(childObject); }
        }

        public void DisposeChildInstances() { DisposeChildInstances(true); }

        public void DisposeChildInstances(bool disposeEventBinding)
        {
            ICOMObject[] kids;
            lock (_children) { kids = _children.ToArray(); _children.Clear(); }
            foreach (var k in kids) k.Dispose(disposeEventBinding);
        }

        public void Dispose() { Dispose(true); }

        /// <summary>Releases the proxy and its children (disposing: also drop event bindings).</summary>
        public virtual void Dispose(bool disposing)
        {
            bool disposeEventBinding = disposing;
            if (IsDisposed) return;
            System.Threading.Interlocked.Decrement(ref Core.LiveProxies);
            IsCurrentlyDisposing = true;
            try
            {
                DisposeChildInstances(disposeEventBinding);
                if (_parent != null) _parent.RemoveChildObject(this);
                OnDispose(disposeEventBinding);
                IsDisposed = true;
            }
            finally { IsCurrentlyDisposing = false; }
        }

        /// <summary>Hook for wrappers that drop event bindings when disposed.</summary>
        protected virtual void OnDispose(bool disposeEventBinding) { }

        public bool EqualsOnServer(ICOMObject obj)
        {
            return obj != null && Equals(UnderlyingObject, obj.UnderlyingObject);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as COMObject;
            if (other == null) return false;
            var a = UnderlyingObject; var b = other.UnderlyingObject;
            if (ReferenceEquals(a, this) || ReferenceEquals(b, other)) return false;
            return Equals(a, b);
        }

        public override int GetHashCode()
        {
            var u = UnderlyingObject;
            return ReferenceEquals(u, this) ? base.GetHashCode() : u.GetHashCode();
        }

        public static bool operator ==(COMObject a, COMObject b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(COMObject a, COMObject b) { return !(a == b); }
    }

    /// <summary>Calls each handler of a host event on its own; an exception in a handler is reported and does not reach
    /// the code that caused the event, as with Word's COM events.</summary>
    internal static class Ev
    {
        public static void Each<T>(T handlers, Action<T> call) where T : class
        {
            var d = handlers as Delegate;
            if (d == null) return;
            foreach (var h in d.GetInvocationList())
            {
                try { call((T)(object)h); }
                catch (Exception e)
                {
                    var inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Console.Error.WriteLine("[Word] event handler " + h.Method.DeclaringType?.Name + "." + h.Method.Name + " threw: " + inner);
                }
            }
        }
    }

    /// <summary>The wrapper factory; only its settings are used.</summary>
    public class Core
    {
        private static readonly Core _default = new Core();
        public static Core Default { get { return _default; } }
        internal static int LiveProxies;
        /// <summary>Proxies created and not yet disposed.</summary>
        public int ProxyCount { get { return LiveProxies; } }
    }
}
