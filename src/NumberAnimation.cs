/*
 * Init sets a prefix, then PlayNumAnim starts a count. Each Update adds the frame time and writes
 * the prefix plus the value reached so far, cut to an int, lands exactly on the target, and calls
 * onEnd once. Calling PlayNumAnim again mid-count restarts it and replaces the callback.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts a Text from one number to another over 0.5 s.
/// </summary>
public class NumberAnimation : MonoBehaviour
{
    private string prefix = "";
    private int from;
    private int to;
    private float elapsed;
    private bool playing;
    private System.Action endAction;

    public void Init(string prefix)
    {
        this.prefix = prefix;
    }

    public void PlayNumAnim(int from, int to, System.Action onEnd)
    {
        this.from = from;
        this.to = to;
        endAction = onEnd;
        elapsed = 0;
        playing = true;
    }

    void Update()
    {
        if (!playing)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float t = Mathf.Min(elapsed / 0.5f, 1);
        // From 0 to 100, after 0.25 s t is 0.5 and the text reads 50; the Text must be on this
        // same object.
        GetComponent<Text>().text = prefix + (t < 1 ? (int)(from + (to - from) * t) : to);
        if (t >= 1)
        {
            playing = false;
            endAction?.Invoke();
        }
    }
}
