// Stand-in for NGUI's BetterList: a growable array with a public size and buffer.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer = new T[8];
	public int size = 0;

	public T this[int i] { get { return buffer[i]; } }

	public void Add(T item)
	{
		if (size == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
		buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
		{
			if (!cmp.Equals(buffer[i], item)) continue;
			--size;
			Array.Copy(buffer, i + 1, buffer, i, size - i);
			buffer[size] = default(T);
			return true;
		}
		return false;
	}
}
