// Stand-in for Unity's Object: fake null, Destroy at end of frame, DontDestroyOnLoad, Instantiate as a deep copy.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        int instanceId = nextId++;
        string objName = "";
        internal bool destroyed;       // really gone: compares equal to null
        internal bool destroyPending;  // Destroy was called, honoured at the end of the frame

        public virtual string name { get { return objName; } set { objName = value ?? ""; } }
        internal void NewId() { instanceId = nextId++; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && destroyed); }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj)
        {
            if (!obj || obj.destroyPending) return;
            obj.destroyPending = true;
            Engine.pendingDestroys.Add(obj);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        // Called on a real destroy: components/objects override to unhook themselves.
        internal virtual void OnRealDestroy() { destroyed = true; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }

        // Shallow copy used by Instantiate for plain assets (materials, textures...).
        internal Object CloneAsset() { Object o = (Object)MemberwiseClone(); o.NewId(); o.destroyPending = false; return o; }
    }
}
