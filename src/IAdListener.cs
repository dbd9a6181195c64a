/// <summary>
/// Callbacks for when rewarded videos and interstitial ads start and end.
/// </summary>
public interface IAdListener
{
    void OnRewardedVideoFinished(bool rewarded);
    void OnInterstitialAdEnd(string channelName);
    void OnShowVideoAdBegin();
    void OnShowVideoAdEnd();
}
