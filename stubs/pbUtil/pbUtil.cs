// Replaces pbUtil.Concat (a utility of a mesh-building kit): the array concatenation the project calls.
using System;

public static class pbUtil
{
	// A new array holding x's elements, then y's.
	public static T[] Concat<T>(T[] x, T[] y)
	{
		if (x == null) x = new T[0];
		if (y == null) y = new T[0];
		T[] r = new T[x.Length + y.Length];
		Array.Copy(x, 0, r, 0, x.Length);
		Array.Copy(y, 0, r, x.Length, y.Length);
		return r;
	}
}
