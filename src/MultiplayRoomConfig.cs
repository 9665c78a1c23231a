using System;

public class MultiplayRoomConfig
{
    /// <summary>
    /// The room group a player asks to join, as bits: a mode and a rating band. Only players of
    /// the same group are matched.
    /// </summary>
    [Flags]
    public enum Group
    {
        NONE = 0,
        NORMAL_MODE = 1 << 0,
        NO_REWARD_MODE = 1 << 1,
        NORMAL_TEST_MODE = 1 << 2,
        OPEN_RATING = 1 << 3,
        RATING_LOW = 1 << 4,
        RATING_MIDDLE = 1 << 5,
        RATING_HIGH = 1 << 6,
    }

    /// <summary>
    /// Medals below the first bound are low, below the second middle, else high.
    /// </summary>
    public static readonly int[] RatingBounds = { 100, 500 };
}
