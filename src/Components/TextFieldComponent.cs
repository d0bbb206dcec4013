/*
 * Text element that writes a number into its field and plays the inherited show animation; when no
 * field is assigned, nothing happens.
 */
using TMPro;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Scripts.Components
{
    public class TextFieldComponent : BaseComponent
    {
        public TextMeshProUGUI TextField;

        public void ShowText(float score)
        {
            if (TextField != null)
            {
                TextField.text = score.ToString();
                Show();
            }
        }
    }
}
