/*
 * An event dispatcher for traffic that adds nothing to the base EventDispatcher.
 */
namespace Scripts.Models {
    public class TrafficDispatcher : EventDispatcher {
        public TrafficDispatcher() {
        }
    }
}
