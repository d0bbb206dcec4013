using System;
using UnityEngine;

namespace Scripts.Behaviours
{
    public class PlayerCarModel : TrafficCarModel
    {
        /// <summary>
        /// Called once the car has joined the highway.
        /// </summary>
        public Action AfterIdleCallback;

        /// <summary>
        /// Any traffic car it touches wrecks both cars.
        /// </summary>
        void OnCollisionEnter(Collision other)
        {
            if (other.collider.gameObject.tag != TAG)
                return;
            var car = other.collider.gameObject.GetComponent<TrafficCarModel>();
            if (car == null)
                return;
            MakeCrash(other.contacts);
            car.MakeCrash(other.contacts);
        }
    }
}
