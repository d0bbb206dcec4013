using Scripts.Behaviours;

namespace Scripts.Events
{
    /// <summary>
    /// The reward of a player car that joined the highway.
    /// </summary>
    public class DriveSuccessEvent
    {
        public float Score;
        public bool Near;
        public int Combo;
        public TrafficCarModel Model;
    }
}
