// Fixed-point maths (IntegerFloat's IFloat, IVector2, IVector3).
using System;
using IntegerFloat;
using UnityEngine;
using Xunit;

public class IntegerFloatTests
{
	/// <summary>
	/// One fixed-point unit: Create(3) stores 12288 = 3 × 4096, so 4096 units make 1.
	/// </summary>
	const float Step = 1f / 4096f;

	[Fact]
	public void VectorMaths_GivesDistancesAndSums()
	{
		IVector3 a = IVector3.Create(new Vector3(1f, 2f, 2f));
		IVector3 b = IVector3.Create(0.5f, -1f, 4f);
		// (1, 2, 2) has a squared length of exactly 9; the length goes through the fixed-point
		// square root, hence the tolerance.
		Assert.Equal(3f, a.Magnitude().AsFloat(), 3);
		Assert.Equal(9f, a.SqrMagnitude().AsFloat());
		Assert.Equal(new Vector3(1.5f, 1f, 6f), (a + b).AsVector3());
		Assert.Equal(new Vector3(0.5f, 3f, -2f), (a - b).AsVector3());
		Assert.Equal(new Vector3(2f, 4f, 4f), (a * 2).AsVector3());
		Assert.Equal(new Vector3(0.5f, 1f, 1f), (IFloat.Create(0.5f) * a).AsVector3());
		IVector2 n = IVector2.Create(3, 4).Normalize();
		Assert.Equal(0.6f, n.X.AsFloat(), 3);
		Assert.Equal(0.8f, n.Y.AsFloat(), 3);
	}

	[Fact]
	public void Create_RoundsToNearestStep_AndIntCastFloors()
	{
		// 0.1 × 4096 = 409.6 is rounded to 410, not cut to 409.
		Assert.Equal(410L, IFloat.Create(0.1f).Value);
		Assert.Equal(12288L, IFloat.Create(3).Value);
		// Past 2^19 the value still fits: it is a long.
		Assert.Equal(600000f, IFloat.Create(600000).AsFloat());
		Assert.Equal(600000f, IFloat.Create(600000f).AsFloat());
		Assert.Equal(1.5f, (IFloat.Create(3) / IFloat.Create(2)).AsFloat());
		Assert.Equal(3f, (IFloat.Create(1.5f) * 2).AsFloat());
		// The int cast floors, so -1.5 gives -2 and 1.99 gives 1.
		Assert.Equal(-2, (int)IFloat.Create(-1.5f));
		Assert.Equal(1, (int)IFloat.Create(1.99f));
		// 0.10001 × 4096 is about 409.64, which also rounds to 410, so the two compare equal.
		Assert.True(IFloat.Create(0.1f) == IFloat.Create(0.10001f));
	}

	[Fact]
	public void Sqrt_ConvergesForSmallAndLargeValues()
	{
		Assert.Equal(2f, IFloat.Sqrt(IFloat.Create(4)).AsFloat(), 3);
		Assert.InRange(IFloat.Sqrt(IFloat.Create(250000)).AsFloat(), 500f - 0.01f, 500f + 0.01f);
		// The result must be within two units of the true root.
		Assert.InRange(IFloat.Sqrt(IFloat.Create(2)).AsFloat(), 1.41421f - 2 * Step, 1.41421f + 2 * Step);
		Assert.True(IFloat.Sqrt(IFloat.Zero).IsZero());
		Assert.True(IVector3.Zero.Magnitude().IsZero());
	}

	[Fact]
	public void Errors_NegativeSqrtAndDivisionByZero()
	{
		Assert.Throws<ArithmeticException>(() => IFloat.Sqrt(IFloat.Create(-1)));
		// Dividing by zero and normalizing a zero vector throw DivideByZeroException, while a
		// negative square root throws ArithmeticException.
		Assert.Throws<DivideByZeroException>(() => IFloat.Create(1) / IFloat.Zero);
		Assert.Throws<DivideByZeroException>(() => IVector2.Zero.Normalize());
	}
}
