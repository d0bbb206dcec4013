/*
 * Holds a traffic car model together with its near flag and combo count.
 */
using Scripts.Behaviours;

namespace Scripts.Models {
    public class CarRewardData {
        public TrafficCarModel Model;
        public bool IsNear;
        public int Combo;
    }
}
