/*
 * Sets its RectTransform to full screen width, 75 high on screens up to 720 pixels tall, else 135.
 */
using UnityEngine;

public class BannerAdapt : MonoBehaviour
{
    private void Start()
    {
        var height = Screen.height <= 720 ? 50f : 90f;
        height *= 1.5f;
        (this.transform as RectTransform).sizeDelta = new Vector2(Screen.width, height);
    }
}
