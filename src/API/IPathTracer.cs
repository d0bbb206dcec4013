/*
 * Turns a distance into a percent of a path; toFinish defaults to true.
 */
namespace Scripts.API
{
    public interface IPathTracer
    {
        float GetPercentByDistance(float distance, bool toFinish = true);
    }
}
