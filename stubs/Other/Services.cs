// Stand-ins for outside services the scripts call: TextMeshPro's text (TMPro), the NiceVibrations haptics
// device (MoreMountains.NiceVibrations) and the ad service provider (IronSourceProvider). Nothing is
// shown, vibrated or fetched; each records what was asked.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = string.Empty;
    }
}

namespace MoreMountains.NiceVibrations
{
    public class NiceVibrationsManager
    {
        public static NiceVibrationsManager Reference { get; } = new NiceVibrationsManager();

        /// <summary>
        /// How many vibrations were asked for.
        /// </summary>
        public int Vibrations { get; private set; }

        public void Vibrate() => Vibrations++;
    }
}

public class IronSourceProvider
{
    public static IronSourceProvider Reference { get; } = new IronSourceProvider();

    /// <summary>
    /// What was asked of the ad service, in order; no ad is loaded or shown.
    /// </summary>
    public List<string> Requests { get; } = new List<string>();

    public void TryLoadIntestitional() => Requests.Add("load");

    public void ShowInterstitial(string placement) => Requests.Add($"show:{placement}");
}
