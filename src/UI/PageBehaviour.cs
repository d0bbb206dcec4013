/*
 * Shows or hides a page by switching its object on or off.
 */
using UnityEngine;

namespace Scripts.UI
{
    public class PageBehaviour : MonoBehaviour
    {
        public void Show() => gameObject.SetActive(true);

        public void Fade() => gameObject.SetActive(false);
    }
}
