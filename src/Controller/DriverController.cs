/*
 * Static holder for a car light switch that takes an on or off state.
 */
using DG.Tweening;
using Scripts.Behaviours;
using UnityEngine;

namespace Scripts.Controller
{
    public static class DriverController
    {
        public static void ChangeLight(bool state)
        {
            
        }
    }
}
