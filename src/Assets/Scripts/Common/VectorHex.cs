/*
 * Stores a hex cell as axial q and r, converting from the board's odd-r col/row in the constructor
 * and back in the col getter. Neighbours, distance, range and the + operator all work on q and r,
 * where one step is the same pair on every row. Equality and hashing compare q and r too, so two
 * cells built from the same col/row are equal and hash alike.
 */
using System;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// A cell coordinate on the hex board. Kept as axial coordinates (q, r) so that directions can be added
    /// the same way on every row; col/row are the odd-r offset coordinates the board uses (row 0 at the top,
    /// odd rows shifted right by one cell radius).
    /// </summary>
    public struct VectorHex : IEquatable<VectorHex>
    {
        /// <summary>
        /// Picks how the two-int constructor reads its arguments: odd_r as col and row, axial as q
        /// and r.
        /// </summary>
        public enum CoordinateSystem
        {
            odd_r,
            axial
        }

        public static readonly VectorHex Zero = new VectorHex(0, 0, CoordinateSystem.axial);
        public static readonly VectorHex Right = new VectorHex(1, 0, CoordinateSystem.axial);
        public static readonly VectorHex UpRight = new VectorHex(1, -1, CoordinateSystem.axial);
        public static readonly VectorHex UpLeft = new VectorHex(0, -1, CoordinateSystem.axial);
        public static readonly VectorHex Left = new VectorHex(-1, 0, CoordinateSystem.axial);
        public static readonly VectorHex DownLeft = new VectorHex(-1, 1, CoordinateSystem.axial);
        public static readonly VectorHex DownRight = new VectorHex(0, 1, CoordinateSystem.axial);

        /// <summary>
        /// This order, starting at Right and going counterclockwise, is the order in which
        /// GetNeighborsNonAlloc fills its array.
        /// </summary>
        private static readonly VectorHex[] s_directions = { Right, UpRight, UpLeft, Left, DownLeft, DownRight };

        private int m_q;
        private int m_r;

        public VectorHex(VectorHex other)
        {
            m_q = other.m_q;
            m_r = other.m_r;
        }

        public VectorHex(int x, int y, CoordinateSystem coordinateSystem)
        {
            if (coordinateSystem == CoordinateSystem.odd_r)
            {
                // Subtracting row & 1 makes the numerator even, so the division is exact for
                // negative rows as well. For col 3, row 3: q = 3 - 2/2 = 2. For row -1: -1 & 1 is
                // 1, so q = col - (-2)/2 = col + 1.
                m_q = x - (y - (y & 1)) / 2;
                m_r = y;
            }
            else
            {
                m_q = x;
                m_r = y;
            }
        }

        public int col
        {
            // The inverse of the odd_r constructor. For q 2, r 3: col = 2 + 2/2 = 3.
            get { return m_q + (m_r - (m_r & 1)) / 2; }
        }

        public int row
        {
            get { return m_r; }
        }

        public static VectorHex FromColumnRowCoordinates(int col, int row)
        {
            return new VectorHex(col, row, CoordinateSystem.odd_r);
        }

        public static void GetNeighborsNonAlloc(VectorHex origin, VectorHex[] neighbors)
        {
            // Writes at most six cells and at most neighbors.Length. A shorter array gets only the
            // first directions; slots past six are left as they were.
            for (int i = 0; i < s_directions.Length && i < neighbors.Length; i++)
            {
                neighbors[i] = origin + s_directions[i];
            }
        }

        public void GetNeighborsNonAlloc(VectorHex[] neighbors)
        {
            GetNeighborsNonAlloc(this, neighbors);
        }

        public bool IsNeighbor(VectorHex other)
        {
            return Distance(this, other) == 1;
        }

        public static int Distance(VectorHex a, VectorHex b)
        {
            int dq = a.m_q - b.m_q;
            int dr = a.m_r - b.m_r;
            // Axial hex distance. For dq 2, dr -1: (2 + 1 + 1) / 2 = 2.
            return (Math.Abs(dq) + Math.Abs(dr) + Math.Abs(dq + dr)) / 2;
        }

        public int Distance(VectorHex other)
        {
            return Distance(this, other);
        }

        /// <summary>
        /// Every cell within the given distance, this one included.
        /// </summary>
        public VectorHex[] GetInRange(int range)
        {
            var result = new System.Collections.Generic.List<VectorHex>();
            for (int dq = -range; dq <= range; dq++)
            {
                // Limiting dr also keeps |dq + dr| within range, so the cells form a hexagon of
                // 3·range·(range+1)+1 cells: range 1 gives 7 and range 0 only this cell. A
                // negative range gives an empty array.
                int minDr = Math.Max(-range, -dq - range);
                int maxDr = Math.Min(range, -dq + range);
                for (int dr = minDr; dr <= maxDr; dr++)
                {
                    result.Add(new VectorHex(m_q + dq, m_r + dr, CoordinateSystem.axial));
                }
            }
            return result.ToArray();
        }

        public static VectorHex operator +(VectorHex a, VectorHex b)
        {
            return new VectorHex(a.m_q + b.m_q, a.m_r + b.m_r, CoordinateSystem.axial);
        }

        public static bool operator ==(VectorHex a, VectorHex b)
        {
            return a.m_q == b.m_q && a.m_r == b.m_r;
        }

        public static bool operator !=(VectorHex a, VectorHex b)
        {
            return !(a == b);
        }

        public bool Equals(VectorHex other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is VectorHex && this == (VectorHex)obj;
        }

        public override int GetHashCode()
        {
            // Equal cells have equal q and r and so the same hash.
            return (m_q * 397) ^ m_r;
        }

        public override string ToString()
        {
            return "(col " + col + ", row " + row + ")";
        }
    }
}
