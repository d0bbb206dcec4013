/*
 * Slides the object between two local Y values with 0.3 s tweens. Moving down schedules an
 * automatic switch back up after AutoHide seconds, which Update checks. Hide only moves up.
 */
using DG.Tweening;
using UnityEngine;

namespace Scripts.Behaviours
{
    public class SwitchMoveLocalBehaviour : MonoBehaviour
    {
        public float ToUp;
        public float ToDown;
        public bool  Current;
        public float AutoHide;
        private float     OnShowTime;

        private void OnEnable()
        {
            // Inverted first so that Switch restores the inspector value and tweens to its
            // position.
            Current = !Current;
            Switch();
        }

        public void Hide()
        {
            if (!Current)
                Switch();
        }

        public void Switch()
        {
            Current = !Current;
            var trans = transform;
            if (Current)
            {
                OnShowTime = 0;
                trans.DOLocalMoveY(ToUp, 0.3f).SetEase(Ease.OutQuad);
            }
            else
            {
                OnShowTime = Time.time + AutoHide;
                trans.DOLocalMoveY(ToDown, 0.3f).SetEase(Ease.InQuad);
            }
        }

        private void Update()
        {
            // Zero means no automatic switch is pending; Switch sets it to zero whenever it moves
            // up.
            if (OnShowTime > 0 && Time.time > OnShowTime)
                Switch();
        }
    }
}
