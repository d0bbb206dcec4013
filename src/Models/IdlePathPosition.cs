namespace Scripts.Models {
    /// <summary>
    /// A queued car's idle spot and its gap to the car ahead, both as path percentages.
    /// </summary>
    public class IdlePathPosition {
        public float Target;
        public float Offset;
    }
}
