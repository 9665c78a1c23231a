/// <summary>
/// The prompt that asks for a store review, offered until the player has reviewed this version.
/// </summary>
public static class RateUsHelper
{
    public static bool CanShow()
    {
        return !AppStatusDataManager.Instance.DidReviewInCurrentVersion();
    }

    public static void Show()
    {
        AppStore.ShowRatingDialog(CurrentBundleVersion.bundleIdentifier);
    }

    public static void OpenReview()
    {
        AppStatusDataManager.Instance.SetCurrentReviewVersion();
        AppStore.OpenReviewPage(CurrentBundleVersion.bundleIdentifier);
    }
}
