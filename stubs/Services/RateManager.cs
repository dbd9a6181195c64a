// Stand-in for the store review prompt: counts the asks.
using UnityEngine;

public class RateManager : UnitySingleton<RateManager>
{
    public int reviewCount;

    public bool LaunchAppReview()
    {
        reviewCount++;
        Debug.Log("Rate: app review asked");
        return true;
    }
}
