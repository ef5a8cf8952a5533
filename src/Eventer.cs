/*
 * Global event hub: Fire looks a name up in the root scope's table and invokes each registered
 * callback with one argument array. Create hands out child scopes that components listen through.
 * The _Fire overloads pack zero to six arguments into that array.
 */
using UnityEngine;
using LuaInterface;
/// <summary>
/// 事件是分散的，可按对象来管理。
/// </summary>
public class Eventer
{
	/// <summary>
	/// Root scope with no parent; every scope from Create is its child.
	/// </summary>
	static public EventScope globe = new EventScope(null); // 全局作用域

	/// <summary>
	/// 创建一个独立的观察者容器。
	/// </summary>
	static public EventScope Create()
	{
		return globe.CreateChild();
	}

	static public void Fire(string name, object[] args)
	{
		DelegateObjList delegates;
		if (globe.eventTable.TryGetValue(name, out delegates))
		{
            // Enter and Leave bracket the dispatch, and the count is read once before the loop
            // starts.
            delegates.Enter();
			int count = delegates.events.Count;
			for (int i = 0; i < count; ++i)
			{
				// Each handler is invoked with the same args array, so all handlers share it.
				delegates.events[i].Invoke(args);
			}
            delegates.Leave();
		}
	}

	static public void Fire(string name)
	{
		// An empty array rather than null, so handlers can safely read args.Length.
		object[] obj = new object[0];
		Fire(name, obj);
	}

	static public void _Fire(string name)
	{
		object[] obj = new object[0];
		Fire(name, obj);
	}

	static public void _Fire(string name, object arg1)
	{
		object[] obj = new object[1] { arg1 };
		Fire(name, obj);
	}

	static public void _Fire(string name, object arg1, object arg2)
	{
		object[] obj = new object[2] { arg1, arg2 };
		Fire(name, obj);
	}

	static public void _Fire(string name, object arg1, object arg2, object arg3)
	{
		object[] obj = new object[3] { arg1, arg2, arg3 };
		Fire(name, obj);
	}

	static public void _Fire(string name, object arg1, object arg2, object arg3, object arg4)
	{
		object[] obj = new object[4] { arg1, arg2, arg3, arg4 };
		Fire(name, obj);
	}

	static public void _Fire(string name, object arg1, object arg2, object arg3, object arg4, object arg5)
	{
		object[] obj = new object[5] { arg1, arg2, arg3, arg4, arg5 };
		Fire(name, obj);
	}
	static public void _Fire(string name, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6)
	{
		object[] obj = new object[6] { arg1, arg2, arg3, arg4, arg5, arg6 };
		Fire(name, obj);
	}
}
