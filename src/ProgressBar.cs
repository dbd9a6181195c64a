using UnityEngine;

/// <summary>
/// The runner's level progress bar.
/// </summary>
public class ProgressBar : MonoBehaviour
{
}
