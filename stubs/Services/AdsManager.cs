// Stand-in for the ad network SDK: rewarded videos, interstitials and banners, recorded; the host answers a video with FinishRewardVideo.
using UnityEngine;

public class AdsManager : UnitySingleton<AdsManager>
{
    public bool videoLoaded;
    public bool videoShowing;
    public bool videoBeginSent;
    public string videoPlacement;
    public int interstitialCount;
    public string banner;
    public IAdListener listener;

    public void Init()
    {
        videoLoaded = true;
        Debug.Log("Ads: rewarded video loaded");
    }

    public void SetAdListener(IAdListener l)
    {
        listener = l;
        Debug.Log("Ads: listener set");
    }

    public bool IsRewardVideoReady()
    {
        return videoLoaded && !videoShowing;
    }

    public void ShowRewardVideoAd(string placement)
    {
        Debug.Log("Ads: show rewarded video " + placement);
        videoPlacement = placement;
        videoLoaded = false;
        videoShowing = true;
        videoBeginSent = false;
    }

    void Update()
    {
        if (videoShowing && !videoBeginSent && listener != null)
        {
            videoBeginSent = true;
            listener.OnShowVideoAdBegin();
        }
    }

    public void FinishRewardVideo(bool watched)
    {
        if (!videoShowing)
        {
            return;
        }
        Debug.Log("Ads: rewarded video " + (watched ? "watched" : "closed"));
        videoShowing = false;
        listener?.OnRewardedVideoFinished(watched);
        listener?.OnShowVideoAdEnd();
        Init();
    }

    public void ShowInterstitial(AdsPlace place)
    {
        interstitialCount++;
        Debug.Log("Ads: interstitial " + place);
    }

    public void ShowBannerAd(string pos)
    {
        banner = pos;
        Debug.Log("Ads: banner " + pos);
    }

    public void RemoveBannerAd(string pos)
    {
        banner = null;
        Debug.Log("Ads: banner removed " + pos);
    }
}
