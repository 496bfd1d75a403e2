/*
 * Fixed-point arithmetic on 64-bit integers: an IFloat stores its number times 4096 (12 fractional
 * bits), so every operation is an integer operation on that raw value. IVector2 and IVector3 are
 * built from IFloat components and do their sums, products and magnitudes with the IFloat
 * operators, while AsFloat, AsVector2 and AsVector3 convert back to Unity types. Mixed int
 * operands are converted with Create(int) before the operation, so they are scaled the same way.
 */
namespace IntegerFloat
{
    using System;
    using UnityEngine;

    public struct IFloat
    {
        public long Value;
        /// <summary>
        /// SHIFT_AMOUNT and FACTOR describe the same scale, 2^12 = 4096; Create(float) and AsFloat
        /// write 4096 as a literal, so changing the shift means changing those too.
        /// </summary>
        public const int SHIFT_AMOUNT = 12;
        public const long FACTOR = 0x1000L;
        /// <summary>
        /// Raw value 4096; Sqrt uses it for its starting guess.
        /// </summary>
        public static IFloat iOne = Create(1);
       
        public static IFloat Create(float FloatValue)
        {
            IFloat num;
            // The product is taken in float before rounding to the nearest raw unit, so 1.5
            // becomes 6144 and 0.0001 becomes 0.
            num.Value = (long)Math.Round((double)(FloatValue * 4096f));
            return num;
        }

        public static IFloat Create(int IntValue)
        {
            IFloat num;
            // The int is widened to long before shifting, so 3 becomes 12288 without int overflow.
            num.Value = (long)IntValue << SHIFT_AMOUNT;
            return num;
        }

        public static IFloat Zero
        {
            get
            {
                return Create(0);
            }
        }

        public float AsFloat()
        {
            return (float) (this.Value / 4096.0);
        }

        /// <summary>
        /// Newton's method in fixed point: each step averages the guess with f divided by the
        /// guess. For f = 9 the guess runs 5, 3.4, about 3.02, about 3.00. Negative input throws,
        /// and a guess that has wrapped negative after the loop is reported as overflow.
        /// </summary>
        public static IFloat Sqrt(IFloat f, int NumberOfIterations)
        {
            if (f.Value < 0L)
            {
                throw new ArithmeticException("Input Error");
            }
            if (f.Value == 0L)
            {
                // Iterating on zero keeps halving the guess until it reaches zero, and f / guess
                // would then divide by zero.
                return (IFloat)0;
            }
            // Starting at (f + 1) / 2, which for 9 is 5 and is never below the root for positive
            // f.
            IFloat guess = (f + iOne) >> 1;
            for (int i = 0; i < NumberOfIterations; i++)
            {
                guess = (guess + (f / guess)) >> 1;
            }
            if (guess.Value < 0L)
            {
                throw new ArithmeticException("Overflow");
            }
            return guess;
        }

        /// <summary>
        /// Picks more iterations for larger inputs because the start guess (f + 1) / 2 is farther
        /// from the root: 8 up to 400, 12 above 400, 16 above 4000.
        /// </summary>
        public static IFloat Sqrt(IFloat f)
        {
            byte iterations = 8;
            if (f.Value > (400L * FACTOR))
            {
                iterations = 12;
            }
            if (f.Value > (4000L * FACTOR))
            {
                iterations = 16;
            }
            return Sqrt(f, iterations);
        }

        public bool IsZero()
        {
            return (Value == 0L);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.AsFloat().ToString();
        }

        public static IFloat operator *(IFloat one, IFloat other)
        {
            IFloat num;
            // The raw product carries 24 fractional bits, so one shift brings it back to 12: 1.5 *
            // 2 is 6144 * 8192 = 50331648, shifted to 12288, which is 3. The arithmetic shift
            // floors negative results.
            num.Value = (one.Value * other.Value) >> SHIFT_AMOUNT;
            return num;
        }

        public static IFloat operator *(IFloat aIFloat, int bInt)
        {
            return (aIFloat * (IFloat)bInt);
        }

        public static IFloat operator *(int aInt, IFloat bIFloat)
        {
            return (bIFloat * (IFloat)aInt);
        }

        public static IFloat operator /(IFloat one, IFloat other)
        {
            IFloat num;
            // The dividend is shifted up first so the quotient keeps 12 fractional bits: 3 / 2 is
            // (12288 << 12) / 8192 = 6144, which is 1.5. Long division truncates toward zero and a
            // zero divisor throws DivideByZeroException.
            num.Value = (one.Value << SHIFT_AMOUNT) / other.Value;
            return num;
        }

        public static IFloat operator -(IFloat one, IFloat other)
        {
            IFloat num;
            num.Value = one.Value - other.Value;
            return num;
        }

        public static IFloat operator -(IFloat aIFloat, int bInt)
        {
            return (aIFloat - (IFloat)bInt);
        }

        public static IFloat operator -(int aInt, IFloat bIFloat)
        {
            return ((IFloat)aInt - bIFloat);
        }

        public static IFloat operator +(IFloat one, IFloat other)
        {
            IFloat num;
            num.Value = one.Value + other.Value;
            return num;
        }

        public static IFloat operator +(IFloat aIFloat, int bInt)
        {
            return (aIFloat + (IFloat)bInt);
        }

        public static IFloat operator +(int aInt, IFloat bIFloat)
        {
            return ((IFloat)aInt + bIFloat);
        }

        /// <summary>
        /// Comparisons work on the raw values directly, since every IFloat shares the same scale.
        /// </summary>
        public static bool operator ==(IFloat one, IFloat other)
        {
            return one.Value == other.Value;
        }

        public static bool operator !=(IFloat one, IFloat other)
        {
            return one.Value != other.Value;
        }

        public static bool operator >=(IFloat one, IFloat other)
        {
            return one.Value >= other.Value;
        }

        public static bool operator <=(IFloat one, IFloat other)
        {
            return one.Value <= other.Value;
        }

        public static bool operator <(IFloat one, IFloat other)
        {
            return one.Value < other.Value;
        }

        public static bool operator >(IFloat one, IFloat other)
        {
            return one.Value > other.Value;
        }

        public static IFloat operator <<(IFloat one, int amount)
        {
            IFloat num;
            num.Value = one.Value << amount;
            return num;
        }

        public static IFloat operator >>(IFloat one, int amount)
        {
            IFloat num;
            // Shifting the raw value scales the number by a power of two; Sqrt uses >> 1 to halve.
            num.Value = one.Value >> amount;
            return num;
        }

        public static explicit operator int(IFloat src)
        {
            // Drops the fraction by arithmetic shift, which floors: 1.5 gives 1 but -1.5 (raw
            // -6144) gives -2.
            return (int) (src.Value >> SHIFT_AMOUNT);
        }

        public static explicit operator IFloat(int src)
        {
            return Create(src);
        }
    }

    public struct IVector2
    {
        public IFloat X;
        public IFloat Y;
        public static IVector2 Create(IFloat X, IFloat Y)
        {
            IVector2 vector;
            vector.X = X;
            vector.Y = Y;
            return vector;
        }

        public static IVector2 Create(int x, int y)
        {
            return Create(IFloat.Create(x), IFloat.Create(y));
        }

        public static IVector2 Create(float x, float y)
        {
            return Create(IFloat.Create(x), IFloat.Create(y));
        }

        public static IVector2 Zero
        {
            get
            {
                return Create(IFloat.Create(0), IFloat.Create(0));
            }
        }

        public Vector2 AsVector2()
        {
            return new Vector2(this.X.AsFloat(), this.Y.AsFloat());
        }

        public IFloat SqrMagnitude()
        {
            // Skips the root, so it is cheaper than Magnitude for comparing lengths; (3, 4) gives
            // 25.
            return (this.X * this.X) + (this.Y * this.Y);
        }

        public IFloat Magnitude()
        {
            return IFloat.Sqrt((this.X * this.X) + (this.Y * this.Y));
        }

        public IVector2 Normalize()
        {
            IFloat f = this.Magnitude();
            // A zero vector has magnitude zero, so both divisions throw DivideByZeroException.
            return Create(this.X / f, this.Y / f);
        }

        public bool IsZero()
        {
            return (this.X.IsZero() && this.Y.IsZero());
        }

        public override string ToString()
        {
            // Each component prints through IFloat.ToString, which shows its float value.
            return ("(" + this.X + ", " + this.Y + ")");
        }

        public static IVector2 operator +(IVector2 one, IVector2 other)
        {
            return Create(one.X + other.X, one.Y + other.Y);
        }

        public static IVector2 operator -(IVector2 one, IVector2 other)
        {
            return Create(one.X - other.X, one.Y - other.Y);
        }
    }

    public struct IVector3
    {
        public IFloat X;
        public IFloat Y;
        public IFloat Z;
        public static IVector3 Create(IFloat X, IFloat Y, IFloat Z)
        {
            IVector3 vector;
            vector.X = X;
            vector.Y = Y;
            vector.Z = Z;
            return vector;
        }

        public static IVector3 Create(Vector3 v)
        {
            return Create(IFloat.Create(v.x), IFloat.Create(v.y), IFloat.Create(v.z));
        }

        public static IVector3 Create(float x, float y, float z)
        {
            return Create(IFloat.Create(x), IFloat.Create(y), IFloat.Create(z));
        }

        public static IVector3 Zero
        {
            get
            {
                return Create(IFloat.Create(0), IFloat.Create(0), IFloat.Create(0));
            }
        }

        public Vector3 AsVector3()
        {
            return new Vector3(this.X.AsFloat(), this.Y.AsFloat(), this.Z.AsFloat());
        }

        public IFloat SqrMagnitude()
        {
            return ((this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z));
        }

        public IFloat Magnitude()
        {
            return IFloat.Sqrt((this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z));
        }

        public bool IsZero()
        {
            return (this.X.IsZero() && this.Y.IsZero() && this.Z.IsZero());
        }

        public override string ToString()
        {
            return (string.Concat(new object[] { "(", this.X, ", ", this.Y, ", ", this.Z, ")" }));
        }

        public static IVector3 operator +(IVector3 one, IVector3 other)
        {
            return Create(one.X + other.X, one.Y + other.Y, one.Z + other.Z);
        }

        public static IVector3 operator -(IVector3 one, IVector3 other)
        {
            return Create(one.X - other.X, one.Y - other.Y, one.Z - other.Z);
        }

        public static IVector3 operator *(IVector3 aIVector, int bInt)
        {
            IVector3 vector;
            // The int is scaled by Create(int) inside the IFloat operator, so multiplying by 2
            // doubles each component.
            vector.X = aIVector.X * bInt;
            vector.Y = aIVector.Y * bInt;
            vector.Z = aIVector.Z * bInt;
            return vector;
        }

        public static IVector3 operator *(int aInt, IVector3 bIVector)
        {
            IVector3 vector;
            vector.X = bIVector.X * aInt;
            vector.Y = bIVector.Y * aInt;
            vector.Z = bIVector.Z * aInt;
            return vector;
        }

        public static IVector3 operator *(IVector3 aIVector, IFloat bIFloat)
        {
            IVector3 vector;
            vector.X = aIVector.X * bIFloat;
            vector.Y = aIVector.Y * bIFloat;
            vector.Z = aIVector.Z * bIFloat;
            return vector;
        }

        public static IVector3 operator *(IFloat aIFloat, IVector3 bIVector)
        {
            IVector3 vector;
            vector.X = bIVector.X * aIFloat;
            vector.Y = bIVector.Y * aIFloat;
            vector.Z = bIVector.Z * aIFloat;
            return vector;
        }
    }
}
