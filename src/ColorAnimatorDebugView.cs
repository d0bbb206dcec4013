/*
 * Cycles a Light through Colors without end using DOTween, each tween's completion callback
 * advancing the index and starting the next.
 */
using DG.Tweening;
using UnityEngine;

public sealed class ColorAnimatorDebugView : MonoBehaviour
{
    public Light      Light;
    public Color[]    Colors;
    public float      Duration;

    private int index;

    private void Awake()
    {
        this.RunAnimation();
    }

    private void RunAnimation()
    {
        // Wraps back to the first color after the last, so the cycle repeats.
        if (this.index >= this.Colors.Length)
        {
            this.index = 0;
        }
        var color = this.Colors[this.index];
        Light.DOColor(color, this.Duration).OnComplete(() =>
        {
            this.index++;
            this.RunAnimation();
        });
    }
}
