/*
 * Drives a queue of player cars along an entry path and lines them up bumper to bumper at an idle
 * point. Each added car gets a tween over the full path. On each late update while driving, the
 * lead car plays on until it reaches its idle percent. Every follower is seeked to the lead's
 * percent minus the summed gaps ahead of it, so the queue moves as one train. Recalculate runs
 * whenever OnDrive is set true and rebuilds each car's target and gap. GetFirstOrDefault hands out
 * the lead car only after the queue has settled with the expected count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Behaviours;
using Scripts.Models;
using UnityEngine;

namespace Scripts.Controller
{
    public sealed class EntryDriverController
    {
        #region Values

        private bool _driving;

        /// <summary>
        /// Setting this to true always reruns Recalculate, so targets follow the current list of
        /// cars.
        /// </summary>
        private bool OnDrive
        {
            get => _driving;
            set
            {
                _driving = value;

                if (_driving) Recalculate();
            }
        }

        public bool AvailableCars { get; private set; }
        public int Amount => _models.Count;

        /// <summary>
        /// Seconds the lead car needs for the whole path, which turns path percents into tween
        /// positions.
        /// </summary>
        private float _masterTime;

        private readonly Dictionary<PlayerCarModel, IdlePathPosition> _idlePathPositions =
            new Dictionary<PlayerCarModel, IdlePathPosition>();

        private readonly EntryPath _path;
        private readonly List<PlayerCarModel> _models;

        /// <summary>
        /// World-space gap between neighbouring cars in the idle queue.
        /// </summary>
        private const float DistanceBetween = 0.5f;

        #endregion

        #region Constructor

        private bool _readyToPlay;
        private readonly PathTracer _pathTracer;
        private readonly bool _dropForce;
        /// <summary>
        /// Number of cars that must be queued before a car can be handed out.
        /// </summary>
        private int _carCount;

        public EntryDriverController(EntryPath path, bool dropForce = false, int count = 0)
        {
            _carCount = count;
            _dropForce = dropForce;
            _path = path;
            _models = new List<PlayerCarModel>();
            _pathTracer = new PathTracer(_path, _path.IdleWayPointIndex, 0.001f);

            UnityEnvironment.AddLateUpdateListener(Update);
        }

        private void Update()
        {
            if (!AvailableCars || !OnDrive) return;

            int count = _models.Count;
            if (count == 0)
            {
                OnDrive = AvailableCars = false;
                return;
            }

            var model = _models[0];
            model.gameObject.SetActive(true);
            // The lead's progress as a fraction of the whole path.
            var currentPercent = model.Tweener.fullPosition / _masterTime;

            if (currentPercent < _idlePathPositions[model].Target)
            {
                model.DriveContinue();

                var totalOffset = 0f;
                // For example, with the lead at 0.40 and follower offsets 0.05 and 0.04, the
                // second car sits at 0.35 and the third at 0.31. The first follower that would
                // fall before the path start stops the loop, leaving it and all cars behind it
                // hidden.
                for (int i = 1; i < count; i++)
                {
                    var carModel = _models[i];
                    totalOffset += _idlePathPositions[carModel].Offset;
                    var offsetPercent = currentPercent - totalOffset;
                    var targetTime = offsetPercent * _masterTime;
                    if (targetTime < 0f) break;

                    carModel.gameObject.SetActive(true);
                    carModel.DriveTo(targetTime, false);
                }
            }
            else
            {
                // Once the lead reaches its target, every car snaps to its own target and the
                // queue stops.
                _models.ForEach(x => x.DriveTo(_idlePathPositions[x].Target * _masterTime, false));
                OnDrive = false;
            }

            // Set only once, when the queue has stopped holding exactly the expected count.
            if (!_readyToPlay && !OnDrive && count == _carCount)
                _readyToPlay = true;
        }
        
        public void Add(PlayerCarModel model, Action onStart, Action onComplete)
        {
            model.IsPlayerCar = true;
            // Kept hidden until Update reaches it in the queue.
            model.gameObject.SetActive(false);
            _models.Add(model);
            DriverFactory.DriveByWayPoints(model, _path.FullPath, _path.PathLength, onStart.Invoke, onComplete.Invoke,
                null, index =>
                {
                    // Runs once: the waypoint callback is removed as soon as the car reaches the
                    // highway waypoint.
                    if (index >= _path.HighWayPointIndex)
                    {
                        model.OnHighWay = true;
                        model.Tweener.onWaypointChange = null;
                        model.Dispatcher.Dispatch("PLAYER_CAR_ON_ROAD", model);
                        model.AfterIdleCallback?.Invoke();
                    }
                }, gizmoColor: Color.green);

            // Setting OnDrive here also recalculates targets to include the new car.
            OnDrive = AvailableCars = _models.Count > 0;
            // Skips the approach animation by placing every car directly on its target.
            if (_dropForce)
                _models.ForEach(x =>
                {
                    x.gameObject.SetActive(true);
                    x.DriveTo(_idlePathPositions[x].Target * _masterTime, false);
                });
        }

        public PlayerCarModel GetFirstOrDefault()
        {
            // Returns null until the queue has settled. After the last car is removed, late
            // updates stop.
            if (!AvailableCars || !_readyToPlay) return null;

            var model = _models[0];
            _models.RemoveAt(0);
            AvailableCars = _models.Count > 0;
            if (!AvailableCars) UnityEnvironment.RemoveLateUpdateListener(Update);
            return model;
        }

        public void DriveContinue()
        {
            _models.FirstOrDefault()?.DriveContinue();
            // Recalculating closes the gap left by a car that was taken.
            OnDrive = true;
        }

        public void Destroy()
        {
            AvailableCars = false;
            UnityEnvironment.RemoveLateUpdateListener(Update);
            _models.Clear();
        }

        #endregion

        /// <summary>
        /// Walks back from the idle point, putting each car's centre at a running distance. With
        /// half sizes 1 and 1.5, the centres fall at 1 and 1 + 1 + 0.5 + 1.5 = 4. Percents fall as
        /// distance grows, so the offset is the drop from the car ahead. The lead car's offset is
        /// negative and is stored as 0.
        /// </summary>
        private void Recalculate()
        {
            _idlePathPositions.Clear();
            float previousPercent = 0;
            float distance = 0;
            var count = _models.Count;
            if (count == 0) return;
            // The lead car's speed sets the time scale for every car in the queue.
            _masterTime = _path.PathLength / _models[0].Speed;

            for (int i = 0; i < count; i++)
            {
                var carModel = _models[i];
                distance += carModel.HalfSize;
                var percent = _pathTracer.GetPercentByDistance(distance, true);
                var diffPercent = previousPercent - percent;

                _idlePathPositions.Add(carModel, new IdlePathPosition()
                {
                    Target = percent,
                    Offset = diffPercent > 0 ? diffPercent : 0,
                });

                previousPercent = percent;
                distance += carModel.HalfSize + DistanceBetween;
            }
        }
    }
}
