/*
 * Keeps one TrafficRoadController per road id and coordinates the cars on those roads. Each road
 * controller holds its car models. When a player car reports reaching its road, the controller
 * scores the pass by finding the nearest non-player car and counting a combo of player cars listed
 * just before it, then dispatches PlayerCarReward. Removing a car hands it to the level's
 * CrossDrive, which either passes it to CrossOut with the road's next road id or destroys it. The
 * level controller also reapplies day or night lighting to every car whenever an assigned provider
 * dispatches Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.API;
using Scripts.Behaviours;
using Scripts.Models;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Scripts.Controller
{
    /// <summary>
    /// Карта роадов:
    /// </summary>
    public class TrafficLevelController :  EventDispatcher
    {
        
        /// <summary>
        /// Receives a car leaving a road together with the next road id; when it is unset,
        /// departing cars are destroyed. It can be set from outside but only read inside the class.
        /// </summary>
        public Action<TrafficCarModel,int> CrossOut
        {
            private  get;
            set;
        }
        /// <summary>
        /// Maps each road id to its controller; creating an id that already exists logs a warning
        /// and returns the existing controller.
        /// </summary>
        private readonly Dictionary<int, TrafficRoadController> _register = new Dictionary<int, TrafficRoadController>();
        
        private Dictionary<Type,IEventDispatcher> _providers = null;
        /// <summary>
        /// Assigning a new provider map moves the Update subscription from the old providers to the
        /// new ones and applies each provider's state immediately. Assigning the same map again
        /// does nothing.
        /// </summary>
        public Dictionary<Type, IEventDispatcher> ApiProviders
        {
            set
            {
                if (_providers == value) return;
                if (_providers != null)
                {
                    foreach (KeyValuePair<Type, IEventDispatcher> pair in _providers)
                    {
                        pair.Value.RemoveListener("Update",ApiUpdateHandler);
                    }
                }

                _providers = value;
                
                foreach (KeyValuePair<Type, IEventDispatcher> pair in _providers)
                {
                    pair.Value.AddListener("Update",ApiUpdateHandler);
                    ApiHandler(pair.Value);
                }

            }
        }
        
        private  void ApiUpdateHandler(EngineEvent engineEvent)
        {
            ApiHandler(engineEvent.Target);
        }
        /// <summary>
        /// Only providers implementing IDayNightProvider have an effect, and each one applies its
        /// night flag to every car on every road.
        /// </summary>
        private  void ApiHandler(IEventDispatcher dispatcher)
        {
            
            IDayNightProvider dayNightProvider = dispatcher as IDayNightProvider;
            if (dayNightProvider != null)
            {
                GetAllTraffic().ForEach(model => model.SetLight(dayNightProvider.IsNight));
            }
        }

        /// <summary>
        /// These values are passed to road controllers when they are created, so later changes do
        /// not reach roads that already exist.
        /// </summary>
        public float NearDistance;
        public float ComboTimeout;
        public TrafficRoadController CreateTrafficLine(int roadId)
        {
            
            if (this._register.ContainsKey(roadId) == false)
            {
                
                // The controller gets CrossDrive as its after-removal action, and its
                // PlayerCarReward and CrashCar events are handed to Prolongate.
                var controller = new TrafficRoadController(CrossDrive, NearDistance, ComboTimeout);
                Listener(controller,true);
                _register.Add(roadId, controller);
            }
            else
            {
                Debug.LogWarning($"Already set roadId {roadId}");
            }
            
            return _register[roadId];
        }

        private void CrossDrive(TrafficCarModel model,int nextRoadId)
        {
            
            
            // A car moves on only when a handler is set and the road has a next road; -1 means
            // there is none, and then the car's GameObject is destroyed.
            if (CrossOut != null && nextRoadId != -1)
            {
                 CrossOut.Invoke(model,nextRoadId);
            }
            else
            {
                
                UnityEngine.Object.Destroy(model.gameObject);
            }
            
        }
        
        /// <summary>
        /// Returns null for an unknown id rather than throwing.
        /// </summary>
        public TrafficRoadController GetTrafficLine(int roadId)
        {
            if (_register.ContainsKey(roadId) == false)
            {
                return null;
            }

            return this._register[roadId];
        }

        public IEnumerable<TrafficRoadController> GetTrafficLines(Func<TrafficRoadController, bool> rule)
        {
            return this._register.Values.Where(rule);
        }

        public List<TrafficCarModel> GetAllTraffic()
        {
            // Flattened snapshot of all roads' cars, returned as a new list.
            return _register.SelectMany(x => x.Value.Models).ToList();
        }

        /// <summary>
        /// Detaches from each road's reward and crash events; the roads and their cars stay
        /// registered.
        /// </summary>
        public void PrepareToDestroy()
        {

                foreach (var pair in _register)
                {
                    Listener(pair.Value, false);
                }
            
        }

        public void CrossLine(int lineId, int nextLineId)
        {
            var trafficLine = this.GetTrafficLine(lineId);
            
            // An id that has not been created makes GetTrafficLine return null, so this line
            // throws.
            trafficLine.NextRoadId = nextLineId;
        }

        private void Listener(EventDispatcher dispatcher, bool attach = true)
        {
            if (attach)
            {
                dispatcher.AddListener("PlayerCarReward",Prolongate);
                dispatcher.AddListener("CrashCar", Prolongate);
            }
            else
            {
                dispatcher.RemoveListener("PlayerCarReward", Prolongate);
                dispatcher.RemoveListener("CrashCar",Prolongate);
            }
        }
    }

    
    /// <summary>
    /// Holds the cars of one road, scores player cars as they arrive, and forwards removed cars to
    /// the level's drive-out action with this road's next road id.
    /// </summary>
    public class TrafficRoadController : EventDispatcher
    {
        public List<TrafficCarModel> Models { get; } = new List<TrafficCarModel>();

        /// <summary>
        /// -1 means the road leads nowhere; CrossLine sets a real id.
        /// </summary>
        public int NextRoadId { get; set; } = -1;

        public bool HaveNextRoad => NextRoadId >= 0;

        /// <summary>
        /// Time of the last player-car arrival on this road, which starts the combo window.
        /// </summary>
        private float _comboTime = 0f;
        private readonly float _timeout;
        private readonly float _nearDistance;
        private readonly Action<TrafficCarModel, int> _afterDriveAction;

        public TrafficRoadController(
            Action<TrafficCarModel, int> crossDrive, 
            float  nearDistance, 
            float  timeOut)
        {
            // A timeout of zero or less becomes float.MaxValue, so the combo window never closes.
            _timeout = timeOut > 0 ? timeOut : float.MaxValue;
            _nearDistance = nearDistance;
            _afterDriveAction = crossDrive;
        }

        /// <summary>
        /// Subscribes to the car's crash and on-road events, and Remove undoes both subscriptions.
        /// </summary>
        public void Add(TrafficCarModel model)
        {
            model.Dispatcher.AddListener("CrashCar", Prolongate);
            model.Dispatcher.AddListener("PLAYER_CAR_ON_ROAD", OnRoadHandler);
            Models.Add(model);
        }

        private void OnRoadHandler(EngineEvent engineEvent)
        {
            if (engineEvent.Params is TrafficCarModel model)
            {
                // Only cars on the highway take part, in the order they were added.
                var list  = Models.Where(x => x.OnHighWay).ToList();
                float near = float.MaxValue;
                var pos = model.gameObject.transform.position;
                int count = list.Count;
                int combo = 0;
                
                for (int i = 0; i < count; i++)
                {
                    TrafficCarModel next =  list[i];
                    if (next == model)
                    {
                        // Within the timeout since the previous arrival, combo counts the player
                        // cars directly before this car in the list and stops at the first
                        // non-player car; for player, traffic, player, player, this car it gives
                        // 2.
                        if (Time.time - _comboTime < _timeout)
                        {
                            int index = i;
                            while (--index >= 0)
                            {
                                if (list[index] is PlayerCarModel)
                                {
                                    combo += 1;
                                }
                                else
                                {
                                    // Setting index to 0 ends the loop at the next decrement.
                                    index  = 0;
                                }
                                
                            }
                            

                        }
                        // The window restarts at every arrival, whether or not a combo was
                        // counted.
                        _comboTime = Time.time;
                        continue;
                    }
                    if (next.IsPlayerCar == false)
                    {
                        // Centre distance minus both half sizes: centres 5 apart with half sizes
                        // 1.5 and 2 give a gap of 1.5, and overlapping cars give a negative gap.
                        float distance = Vector3.Distance(pos, next.gameObject.transform.position)
                                   - model.HalfSize
                                   - next.HalfSize;
                        near = Math.Min(near, distance);
                    }
                }

                // With no other non-player car on the highway, near stays at float.MaxValue and
                // IsNear is false.
                Dispatch("PlayerCarReward",new CarRewardData
                {
                    Model = model,
                    IsNear = near < _nearDistance,
                    Combo = combo,
                    
                    
                });
            }
        }


        /// <summary>
        /// The drive-out action runs even when the car was not in the list.
        /// </summary>
        public void Remove(TrafficCarModel model)
        {
            model.Dispatcher.RemoveListener("CrashCar",Prolongate);
            model.Dispatcher.RemoveListener("PLAYER_CAR_ON_ROAD", OnRoadHandler);
            Models.Remove(model);
    
            
            // Hands the car over with this road's current next id, and that value decides whether
            // the car moves on or is destroyed.
            _afterDriveAction(model,NextRoadId);
        }

        public void ResetSpeed(float speed)
        {
            // Applies one speed to every car on the road.
            Models.ForEach(model => model.UpdateSpeed(speed));
        }
    }
}
