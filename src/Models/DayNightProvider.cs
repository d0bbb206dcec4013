/*
 * Holds the day or night state and dispatches Update only when IsNight actually changes, so
 * listeners refresh lighting once per switch.
 */
using Scripts.API;

namespace Scripts.Models
{
    public class DayNightProvider : EventDispatcher,IDayNightProvider
    {
        private bool _state = false;
        public bool IsNight { 
            
            get => _state;
            set
            {
                if (_state == value) return;
                _state = value;
                Dispatch("Update");
            }
            
        }
    }
}
