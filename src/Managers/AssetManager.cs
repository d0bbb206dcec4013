/*
 * Caches road and car prefab references loaded from Resources and looks them up by style and
 * sector, or by car type and player flag.
 */
using System.Linq;
using Scripts.Configs;
using Scripts.Enums;
using UnityEngine;

namespace Scripts.Managers
{
    /// <summary>
    /// Road and car prefabs from Resources, read once unless forced.
    /// </summary>
    public class AssetManager
    {
        private RoadReference[] _roads;
        private CarReference[] _cars;

        public void Load(bool force = false)
        {
            // Only _roads decides whether a load is skipped; force reloads both arrays.
            if (_roads != null && !force)
            {
                return;
            }

            _roads = Resources.LoadAll<RoadReference>("References/Roads");
            _cars = Resources.LoadAll<CarReference>("References/Cars");
        }

        /// <summary>
        /// Lookups need Load to have run first, or the array is null and the call throws; the first
        /// match wins and no match gives null.
        /// </summary>
        public GameObject GetRoadReference(RoadStyle style, RoadSector sector) =>
            _roads.FirstOrDefault(x => x.Style == style && x.Sector == sector)?.GameObject;

        public GameObject GetCarReference(CarType type, bool isPlayer = false) =>
            _cars.FirstOrDefault(x => x.Type == type && x.IsPlayer == isPlayer)?.Car;
    }
}
