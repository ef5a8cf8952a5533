// Stand-in detail of uLua's LuaState: C# exceptions thrown under a Lua call become Lua errors.
using System;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;

namespace LuaInterface
{
    // Registers every C# type on first use, wrapping its descriptor in ClrGuard.
    class LuaRegistrationPolicy : IRegistrationPolicy
    {
        public bool AllowTypeAutoRegistration(Type type) { return true; }

        public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
        {
            if (newDescriptor == null) return null;
            if (oldDescriptor != null) return oldDescriptor;
            return newDescriptor is ClrGuard ? newDescriptor : new ClrGuard(newDescriptor);
        }
    }

    // Turns C# exceptions into Lua runtime errors, which MoonSharp tags with the chunk and line
    // of the Lua call site (and which pcall can catch).
    class ClrGuard : IUserDataDescriptor
    {
        readonly IUserDataDescriptor inner;

        public ClrGuard(IUserDataDescriptor inner) { this.inner = inner; }

        public string Name { get { return inner.Name; } }
        public Type Type { get { return inner.Type; } }
        public string AsString(object obj) { return inner.AsString(obj); }
        public bool IsTypeCompatible(Type type, object obj) { return inner.IsTypeCompatible(type, obj); }

        // An imported type's statics include its base types' public statics, as in uLua.
        public DynValue Index(Script script, object obj, DynValue index, bool isDirectIndexing)
        {
            DynValue v = Wrap(Run(() => inner.Index(script, obj, index, isDirectIndexing)));
            if (v != null || obj != null || Type.BaseType == null || index.String == "__new") return v;
            return UserData.GetDescriptorForType(Type.BaseType, false).Index(script, null, index, isDirectIndexing);
        }

        public bool SetIndex(Script script, object obj, DynValue index, DynValue value, bool isDirectIndexing)
        {
            return Run(() => inner.SetIndex(script, obj, index, value, isDirectIndexing));
        }

        public DynValue MetaIndex(Script script, object obj, string metaname)
        {
            DynValue v = Wrap(Run(() => inner.MetaIndex(script, obj, metaname)));
            if (v != null || obj != null || metaname != "__call") return v;
            // uLua builds an object by calling its imported type: Vector3(1, 2, 3).
            DynValue ctor = Index(script, null, DynValue.NewString("__new"), true);
            if (ctor == null || ctor.Type != DataType.ClrFunction) return null;
            return DynValue.NewCallback((ctx, args) => ctor.Callback.Invoke(ctx, args.GetArray(1), false));
        }

        static DynValue Wrap(DynValue v)
        {
            if (v == null || v.Type != DataType.ClrFunction) return v;
            CallbackFunction f = v.Callback;
            return DynValue.NewCallback(new CallbackFunction((ctx, args) => Run(() => f.ClrCallback(ctx, args)), f.Name));
        }

        static T Run<T>(Func<T> body)
        {
            try
            {
                return body();
            }
            catch (Exception e) when (!(e is InterpreterException))
            {
                Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                throw new ScriptRuntimeException(cause);
            }
        }
    }
}
