// A tile position or tile size on the placemat grid.
using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
    [Serializable]
    public struct int2 : IEquatable<int2>
    {
        public int x;
        public int y;

        public int2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Both coordinates get the same value, so new int2(3) is (3, 3).
        /// </summary>
        public int2(int xy)
        {
            x = xy;
            y = xy;
        }

        public static int2 zero
        {
            get { return new int2(0, 0); }
        }

        public static int2 one
        {
            get { return new int2(1, 1); }
        }

        /// <summary>
        /// Returns the position that is number <paramref name="index"/> on a square spiral around this position.
        /// Index 0 is this position, indexes 1 to 8 are the ring around it, 9 to 24 the next ring, and so on.
        /// </summary>
        public int2 GetSpiralIndex(int index)
        {
            // Index 0 and every negative index give this position unchanged.
            if (index <= 0)
            {
                return this;
            }

            // n counts positions from 1, and ring r ends at n = (2r+1)², so ring = ceil((√n −
            // 1)/2) and last is that square. For index 1, n = 2, ring 1 and last 9, no branch
            // holds, and the offset is (1, 0). Indexes 2 to 8 then give (1,1), (0,1), (-1,1),
            // (-1,0), (-1,-1), (0,-1) and (1,-1). Ring 2 starts at index 9 with (2,-1) and ends at
            // 24 with (2,-2).
            int n = index + 1;
            int ring = (int)Math.Ceiling((Math.Sqrt(n) - 1) / 2);
            int side = 2 * ring;
            int last = (side + 1) * (side + 1);

            int2 offset;
            // Checked from the last side back, the branches are the row y = -ring, the column x =
            // -ring, the row y = ring and the column x = ring; each offset counts back from the
            // end corner of its side.
            if (n >= last - side)
            {
                offset = new int2(ring - (last - n), -ring);
            }
            else if (n >= last - 2 * side)
            {
                offset = new int2(-ring, -ring + (last - side - n));
            }
            else if (n >= last - 3 * side)
            {
                offset = new int2(-ring + (last - 2 * side - n), ring);
            }
            else
            {
                offset = new int2(ring, ring - (last - 3 * side - n));
            }

            return this + offset;
        }

        public static int2 operator +(int2 a, int2 b)
        {
            return new int2(a.x + b.x, a.y + b.y);
        }

        public static int2 operator -(int2 a, int2 b)
        {
            return new int2(a.x - b.x, a.y - b.y);
        }

        public static bool operator ==(int2 a, int2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(int2 a, int2 b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Each int becomes a float, so values beyond 2^24 in magnitude lose precision.
        /// </summary>
        public static implicit operator Vector2(int2 value)
        {
            return new Vector2(value.x, value.y);
        }

        /// <summary>
        /// Defers to ==, so Equals, == and GetHashCode agree, as dictionary and set keys require.
        /// </summary>
        public bool Equals(int2 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            // Null or any other type gives false.
            return obj is int2 && Equals((int2)obj);
        }

        public override int GetHashCode()
        {
            // Equal pairs always hash alike, while different pairs can collide: (1, 2) gives 397 ^
            // 2 = 399. x * 397 wraps on overflow unless arithmetic is checked.
            return (x * 397) ^ y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
