/*
 * Serializable lighting settings: a light toggle, a colour and a rotation.
 */
using System;
using UnityEngine;

namespace Scripts.Configs
{
    [Serializable]
    public class SunConfig
    {
        public bool EnableLight;
        public Color Color;
        public Vector3 Rotation;
    }
}
