/*
 * Serializable pairing of a page type with its GameObject.
 */
using Scripts.Enums;
using System;
using UnityEngine;

namespace Scripts.Models {
    [Serializable]
    public class Page {
        public PageType Type;
        public GameObject GameObject;
    }
}
