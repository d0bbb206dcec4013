/*
 * Collects a road's direct child entry anchors into left and right lists sorted by world z. It
 * also turns off children whose tag is excluded from VisibleMask. Awake runs the collection once.
 * FindReference can be called again to rebuild both lists and reapply the mask.
 */
using System.Collections.Generic;
using Scripts.Attribures;
using Scripts.Enums;
using UnityEngine;

namespace Scripts.Behaviours
{
    public class RoadBehaviour : MonoBehaviour
    {
        public BoxCollider BoxCollider;
        public GameObject[] LeftBorders;
        public GameObject[] RightBorders;

        /// <summary>
        /// Filled only by FindReference. RoadMaker reads these lists by entry index, so index 0 is
        /// the anchor with the smallest world z.
        /// </summary>
        [HideInInspector] public List<Transform> rightEntries;
        [HideInInspector] public List<Transform> leftEntries;

        /// <summary>
        /// The default has all five flags set, which leaves every child active.
        /// </summary>
        [EnumFlags] public Tag VisibleMask = Tag.EntryLeft | Tag.EntryRight | Tag.Decor | Tag.Road | Tag.Untagged;

        private void Awake()
        {
            FindReference();
        }

        internal void FindReference()
        {
            // Fresh lists on each call, so calling FindReference again does not add the same
            // anchors twice.
            leftEntries  = new List<Transform>();
            rightEntries = new List<Transform>();

            // Only direct children are scanned, and any tag other than the two entry tags is
            // ignored here.
            foreach (Transform child in transform)
                switch (child.tag)
                {
                    case "EntryLeft":
                        leftEntries.Add(child);
                        break;
                    case "EntryRight":
                        rightEntries.Add(child);
                        break;
                }

            // Ascending world z: anchors at z 5 and z 2 end up ordered 2, 5. List.Sort is
            // unstable, so anchors with equal z may come out in either order.
            leftEntries.Sort(delegate(Transform a, Transform b)
            {
                if (a.position.z > b.position.z)
                    return 1;
                if (a.position.z < b.position.z)
                    return -1;
                return 0;
            });

            rightEntries.Sort(delegate(Transform a, Transform b)
            {
                if (a.position.z > b.position.z)
                    return 1;
                if (a.position.z < b.position.z)
                    return -1;
                return 0;
            });
            CheckVisibleLayers();
        }

        private void CheckVisibleLayers()
        {
            var allLayerMask = Tag.EntryLeft | Tag.EntryRight | Tag.Decor | Tag.Road | Tag.Untagged;
            // With every flag present nothing is toggled, so children keep their current active
            // state.
            if ((VisibleMask & allLayerMask) == allLayerMask) return;

            var layerTypes = new List<Tag>
            {
                Tag.Road,
                Tag.Decor,
                Tag.Untagged,
                Tag.EntryLeft,
                Tag.EntryRight
            };

            // Keys are the enum names as strings, and the lookup below uses each child's tag
            // string.
            var layerRegister = new Dictionary<string, bool>();
            foreach (var itemTag in layerTypes)
                layerRegister.Add(itemTag.ToString(), (VisibleMask & itemTag) == itemTag);

            // A child whose tag is not one of the five names has no key, so this indexer throws
            // KeyNotFoundException.
            foreach (Transform child in transform) child.gameObject.SetActive(layerRegister[child.gameObject.tag]);
        }
    }
}
