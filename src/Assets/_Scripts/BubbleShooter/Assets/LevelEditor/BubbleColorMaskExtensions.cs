/*
 * Bit tests for BubbleColorMask. Everything holds the six colour bits, and HasColor and
 * IsEverything test against it. GetEnumerable splits a mask into its single colours, and
 * GetLength, IsSingleColor and HasMultipleColors count those. IsColor and HasAtLeastOneColor give
 * the same result: true when any bit is shared.
 */
using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    public static class BubbleColorMaskExtensions
    {
        /// <summary>
        /// All six colour bits, 1 through 32, which together make 63.
        /// </summary>
        private const BubbleColorMask Everything = BubbleColorMask.Red | BubbleColorMask.Blue | BubbleColorMask.Yellow |
                                                   BubbleColorMask.Green | BubbleColorMask.Teal | BubbleColorMask.Purple;

        /// <summary>
        /// Every value of the enum: None, then each single colour.
        /// </summary>
        public static IEnumerable<BubbleColorMask> GetValues()
        {
            // Enum.GetValues returns the values in ascending numeric order, so None comes first
            // and then Red through Purple.
            return (BubbleColorMask[])Enum.GetValues(typeof(BubbleColorMask));
        }

        /// <summary>
        /// True if the two masks share at least one colour.
        /// </summary>
        public static bool IsColor(this BubbleColorMask mask, BubbleColorMask color)
        {
            // A mask with several colours matches any of them: Red|Blue IsColor Blue is true.
            return (mask & color) != BubbleColorMask.None;
        }

        public static bool HasAtLeastOneColor(this BubbleColorMask mask, BubbleColorMask colors)
        {
            return (mask & colors) != BubbleColorMask.None;
        }

        public static bool HasColor(this BubbleColorMask mask)
        {
            // Bits outside the six colours are ignored, so only a real colour makes this true.
            return (mask & Everything) != BubbleColorMask.None;
        }

        public static bool IsSingleColor(this BubbleColorMask mask)
        {
            return mask.GetLength() == 1;
        }

        public static bool HasMultipleColors(this BubbleColorMask mask)
        {
            return mask.GetLength() > 1;
        }

        public static bool IsEverything(this BubbleColorMask mask)
        {
            // Extra bits beyond the six colours do not stop this from being true.
            return (mask & Everything) == Everything;
        }

        public static BubbleColorMask RemoveColor(this BubbleColorMask mask, BubbleColorMask color)
        {
            // Removing a colour the mask lacks leaves the mask unchanged.
            return mask & ~color;
        }

        /// <summary>
        /// The number of colours in the mask.
        /// </summary>
        public static int GetLength(this BubbleColorMask mask)
        {
            // Counts by walking GetEnumerable: Red|Teal gives 2, and None gives 0.
            int count = 0;
            foreach (BubbleColorMask color in mask.GetEnumerable())
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Each single colour contained in the mask.
        /// </summary>
        public static IEnumerable<BubbleColorMask> GetEnumerable(this BubbleColorMask mask)
        {
            foreach (BubbleColorMask color in GetValues())
            {
                // None is skipped because (mask & None) == None holds for every mask and would
                // otherwise be counted as a colour.
                if (color != BubbleColorMask.None && (mask & color) == color)
                {
                    yield return color;
                }
            }
        }
    }
}
