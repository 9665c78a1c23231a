/// <summary>
/// Builds and reads room groups (MultiplayRoomConfig.Group bits).
/// </summary>
public static class MultiplayRoomHelper
{
    /// <summary>
    /// A no-reward room costs no fuel and changes no medals.
    /// </summary>
    public static bool IsFreeRoom(MultiplayRoomConfig.Group group)
    {
        return FlagsUtil.IsSet(group, MultiplayRoomConfig.Group.NO_REWARD_MODE);
    }

    public static void SetNormalModeGroup(ref int group)
    {
        // OR keeps any bits already set, and repeating the call changes nothing.
        group |= (int)MultiplayRoomConfig.Group.NORMAL_MODE;
    }

    public static void SetNoRewardModeGroup(ref int group)
    {
        group |= (int)MultiplayRoomConfig.Group.NO_REWARD_MODE;
    }

    public static void SetNormalTestModeGroup(ref int group)
    {
        group |= (int)MultiplayRoomConfig.Group.NORMAL_TEST_MODE;
    }

    public static void SetOpenRatingGroup(ref int group)
    {
        group |= (int)MultiplayRoomConfig.Group.OPEN_RATING;
    }

    public static void SetRatingGroupByRating(ref int group, int rating)
    {
        // With bounds 100 and 500, a rating of 99 is low, 100 and 499 are middle, and 500 is high.
        // Earlier rating bits in group are not cleared.
        if (rating < MultiplayRoomConfig.RatingBounds[0])
        {
            group |= (int)MultiplayRoomConfig.Group.RATING_LOW;
        }
        else if (rating < MultiplayRoomConfig.RatingBounds[1])
        {
            group |= (int)MultiplayRoomConfig.Group.RATING_MIDDLE;
        }
        else
        {
            group |= (int)MultiplayRoomConfig.Group.RATING_HIGH;
        }
    }
}
