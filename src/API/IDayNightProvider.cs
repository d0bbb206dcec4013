/*
 * Tells whether it is night; Status reads it through the nature controller.
 */
namespace Scripts.API
{
    public interface IDayNightProvider
    {
        bool IsNight { get; }
    }
}
