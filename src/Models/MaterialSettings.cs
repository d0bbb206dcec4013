/*
 * Serializable material data: a material with a list of checkpoints, each holding key and color
 * pairs.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class MaterialSettings {
        public Material Material;
        public List<MaterialCheckPoint> CheckPoints;
    }
    [Serializable]
    public class MaterialCheckPoint {
        public List<MaterialProperty> Properties;
    }
    [Serializable]
    public class MaterialProperty {
        public string Key;
        public Color Color;
    }
}
