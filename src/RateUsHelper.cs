/// <summary>
/// The prompt that asks for a store review, offered until the player has reviewed this version.
/// </summary>
public static class RateUsHelper
{
    public static bool CanShow()
    {
        return !MonoSingleton<AppStatusDataManager>.Instance.DidReviewInCurrentVersion();
    }

    public static void Show()
    {
        AppStore.ShowRatingDialog(CurrentBundleVersion.bundleIdentifier);
    }

    public static void OpenReview()
    {
        MonoSingleton<AppStatusDataManager>.Instance.SetCurrentReviewVersion();
        AppStore.OpenReviewPage(CurrentBundleVersion.bundleIdentifier);
    }
}
