/*
 * A global bit-flag gate over player inputs. Callers clear flags in `allowedInputs` to block
 * actions, and code such as the HUD pause button asks `IsLocked` before it acts. The static
 * constructor runs `Reset`, so every listed input is allowed from first use.
 */
namespace QuameVio.BubbleShooter
{
    using System;

    public static class InputLocker
    {
        #region Fields

        private static Inputs _mAllowedInputs;

        #endregion

        #region Constructors

        static InputLocker()
        {
            Reset();
        }

        #endregion

        #region Public Properties

        public static Inputs allowedInputs
        {
            get { return _mAllowedInputs; }
            set
            {
                if (value == _mAllowedInputs)
                {
                    return;
                }

                _mAllowedInputs = value;
            }
        }

        /// <summary>
        /// True only when exactly all fourteen listed flags are set. A missing flag, or any extra
        /// bit, makes it false.
        /// </summary>
        public static bool AllInputAllowed
        {
            get
            {
                Inputs allInput = Inputs.BOOST 
                    | Inputs.PAUSE 
                    | Inputs.SHOOT 
                    | Inputs.SUPER 
                    | Inputs.SWAP 
                    | Inputs.PLAY_LEVEL 
                    | Inputs.OTHER 
                    | Inputs.RAINBOWINGAME 
                    | Inputs.HORIZONTALZAPINGAME 
                    | Inputs.VERTICALZAPINGAME 
                    | Inputs.COLORCLEARINGAME 
                    | Inputs.STARSHOWERPREGAME 
                    | Inputs.SUPERFILLPREGAME 
                    | Inputs.MOREBUBBLESPREGAME;
                return allowedInputs == allInput;
            }
        }

        #endregion

        #region Public Methods

        public static void Reset()
        {
            allowedInputs = Inputs.BOOST 
                | Inputs.PAUSE 
                | Inputs.SHOOT 
                | Inputs.SUPER 
                | Inputs.SWAP 
                | Inputs.PLAY_LEVEL
                | Inputs.OTHER
                | Inputs.RAINBOWINGAME
                | Inputs.HORIZONTALZAPINGAME
                | Inputs.VERTICALZAPINGAME
                | Inputs.COLORCLEARINGAME
                | Inputs.STARSHOWERPREGAME
                | Inputs.SUPERFILLPREGAME
                | Inputs.MOREBUBBLESPREGAME;
        }

        /// <summary>
        /// A multi-flag query counts as locked only when none of its flags are allowed. For
        /// example, with SHOOT|PAUSE allowed, `IsLocked(PAUSE|BOOST)` returns false.
        /// `IsLocked(NONE)` is always true.
        /// </summary>
        public static bool IsLocked(Inputs input)
        {
            return (allowedInputs & input) == Inputs.NONE;
        }
        #endregion

        #region Nested Types

        [Flags]
        public enum Inputs
        {
            NONE = 0,
            BOOST = 1,
            PAUSE = 1 << 1,
            SHOOT = 1 << 2,
            SUPER = 1 << 3,
            SWAP = 1 << 4,
            PLAY_LEVEL = 1 << 5,
            OTHER = 1 << 6,
            RAINBOWINGAME = 1 << 7,
            HORIZONTALZAPINGAME = 1 << 8,
            VERTICALZAPINGAME = 1 << 9,
            COLORCLEARINGAME = 1 << 10,
            STARSHOWERPREGAME = 1 << 11,
            SUPERFILLPREGAME = 1 << 12,
            MOREBUBBLESPREGAME = 1 << 13
        }

        #endregion
    }
}
