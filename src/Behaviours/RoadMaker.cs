/*
 * Builds and runs one road segment. It places entry pieces on the road's entry anchors and joins
 * the in, own and out waypoints into one world-space traffic path. It spawns AI cars along that
 * path from shuffled pools and queues the player's cars at a goal entry. The code relies on this
 * order: PresetGeneral, PresetTraffic, MakeIn/MakeOut or MergeWithNextRoad, SetEntries,
 * CreateHardEntries, GenerateTrafficPath, GenerateEntryPath, then StartTraffic and CreateGoal.
 * Cars are added to TrafficController when they start and removed by their completion callbacks.
 * FinishFlow stops generation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Scripts.Configs;
using Scripts.Controller;
using Scripts.Enums;
using Scripts.Managers;
using Scripts.Models;
using Scripts.Utils;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Scripts.Behaviours
{
    internal class RoadMaker : MonoBehaviour
    {
        /// <summary>
        /// Side, then entry index, maps to an EntryPath. It is filled by CreateHardEntries and read
        /// by HasEntryId, GetEntryCoordinate, CreateGoal and GenerateEntryPath.
        /// </summary>
        private readonly Dictionary<Direction, Dictionary<int, EntryPath>> _pathRegister =
            new Dictionary<Direction, Dictionary<int, EntryPath>>();

        /// <summary>
        /// One config array per side; a second SetEntries call for the same side replaces the
        /// first.
        /// </summary>
        private readonly Dictionary<Direction, EntryConfig[]> _entryConfigs = new Dictionary<Direction, EntryConfig[]>();
        /// <summary>
        /// Invoked by TryToPlay's idle callback with the transform of the last player car.
        /// </summary>
        public Action<Transform> lastCar;
        /// <summary>
        /// Shuffle bag drained by GetCarType and refilled from _allocateTypes once empty.
        /// </summary>
        private List<CarType> _cars = new List<CarType>();
        private RangeData _delays;

        private TrafficPattern _pattern;

        private bool _stopProcessing;
        private AssetManager _assetManager;
        private CarType[] _allocateTypes;
        private TrafficSequence[] _allocateSequences;
        private RoadStyle _baseStyle;
        private PathBuilder _baseTrafficPath;
        private Coroutine _trafficGenerateCoroutine;

        private RoadBehaviour _provider;
        private EntryDriverController _entryDriverController;
        private Goal _currentGoal;

        /// <summary>
        /// Indices into the combined path built by GenerateTrafficPath. _inHighWayWpIndex is the
        /// first waypoint of this road's own section, and _outHighWayWpIndex is the first waypoint
        /// of the out section.
        /// </summary>
        private int _outHighWayWpIndex;
        private int _inHighWayWpIndex;

        /// <summary>
        /// Local waypoints plus the transform that converts them to world space, set by
        /// MakeIn/MakeOut or by the merge methods.
        /// </summary>
        private (List<Vector3> points, Transform body) _inWayPoints;
        private (List<Vector3> points, Transform body) _outWayPoints;
        /// <summary>
        /// True for a road turned 180°. Left and right entry assets and anchors are swapped, and so
        /// are the in and out sides of merges.
        /// </summary>
        internal bool Flip { get; private set; }

        public float Speed { get; private set; }

        /// <summary>
        /// Shuffle bag drained by GetTrafficSequence.
        /// </summary>
        private List<TrafficSequence> _sequences = new List<TrafficSequence>();

        public bool HasEntryId(Direction side, int index)
        {
            // True only when CreateHardEntries registered that index on that side.
            return _pathRegister.Any(x => x.Key.Equals(side) && x.Value.Any(d => d.Key == index));
        }

        /// <summary>
        /// Concatenates in, own and out waypoints into world space. Example: 3 in points and 5 own
        /// points give _inHighWayWpIndex 3 and _outHighWayWpIndex 8. Points are converted with each
        /// transform as it stands at call time, so flipping and merging must already be done.
        /// </summary>
        public void GenerateTrafficPath()
        {
            var complexPath = GetComponent<DOTweenPath>();

            var worldWayPoints = new List<Vector3>();

            // The in section is added only when MakeIn or a merge has set it.
            if (_inWayPoints.points != null || _inWayPoints.body != null)
                _inWayPoints.points.ForEach(delegate(Vector3 inWayPoint)
                {
                    worldWayPoints.Add(_inWayPoints.body.TransformPoint(inWayPoint));
                });

            _inHighWayWpIndex = worldWayPoints.Count;

            complexPath.wps.ForEach(delegate(Vector3 wayPoint) { worldWayPoints.Add(transform.TransformPoint(wayPoint)); });

            _outHighWayWpIndex = worldWayPoints.Count;

            if (_outWayPoints.points != null || _outWayPoints.body != null)
                _outWayPoints.points.ForEach(delegate(Vector3 outWayPoint)
                {
                    worldWayPoints.Add(_outWayPoints.body.TransformPoint(outWayPoint));
                });

            _baseTrafficPath = new PathBuilder(worldWayPoints.ToArray());
        }

        public void CreateHardEntries()
        {
            // With no SetEntries call nothing is placed and the provider's anchors are left in
            // place.
            if (_entryConfigs.Count == 0) return;

            RoadSector firstSide;
            RoadSector secondSide;

            // On a flipped road a left-side entry uses the right-entry asset and anchor, and vice
            // versa.
            if (Flip)
            {
                firstSide  = RoadSector.RightEntry;
                secondSide = RoadSector.LeftEntry;
            }
            else
            {
                firstSide  = RoadSector.LeftEntry;
                secondSide = RoadSector.RightEntry;
            }

            var destroyer = Utilities.ObjectDestroyer;
            foreach (var side in _entryConfigs)
            {
                var configs = side.Value;
                for (int count = configs.Length, i = 0; i < count; i++)
                {
                    var currentPath = configs[i];
                    // RoadStyle.None falls back to the road's base style.
                    var entryStyle  = currentPath.CustomStyle == RoadStyle.None ? _baseStyle : currentPath.CustomStyle;

                    GameObject view;
                    Transform  entryPoint;
                    if (side.Key.Equals(Direction.Left))
                    {
                        entryPoint = Flip
                            ? _provider.rightEntries[currentPath.EntryIndex]
                            : _provider.leftEntries[currentPath.EntryIndex];
                        view = Instantiate(_assetManager.GetRoadReference(entryStyle, firstSide), transform);
                    }
                    else
                    {
                        entryPoint = Flip
                            ? _provider.leftEntries[currentPath.EntryIndex]
                            : _provider.rightEntries[currentPath.EntryIndex];
                        view = Instantiate(_assetManager.GetRoadReference(entryStyle, secondSide), transform);
                    }

                    // The piece takes the anchor's position and then the anchor is destroyed.
                    view.transform.position = entryPoint.transform.position;

                    destroyer(entryPoint.gameObject);

                    // Each side's inner dictionary is created on first use. Dictionary.Add throws
                    // if two configs on one side share an EntryIndex.
                    if (!_pathRegister.TryGetValue(side.Key, out var room))
                    {
                        room = new Dictionary<int, EntryPath>();
                        _pathRegister.Add(side.Key, room);
                    }

                    // TransformPosition is the placed piece's world origin, returned later by
                    // GetEntryCoordinate.
                    room.Add(currentPath.EntryIndex,
                        new EntryPath(GetWayPointToWorld(view))
                            {TransformPosition = view.transform.TransformPoint(Vector3.zero)});
                }
            }

            // Every anchor is destroyed, used or not, so entries come only from the configs.
            _provider.leftEntries.ForEach(delegate(Transform x) { destroyer(x.gameObject); });
            _provider.rightEntries.ForEach(delegate(Transform x) { destroyer(x.gameObject); });
        }

        /// <summary>
        /// Converts a piece's DOTweenPath waypoints to world points, keeping their order.
        /// </summary>
        private List<Vector3> GetWayPointToWorld(GameObject target)
        {
            var complexPath = target.GetComponent<DOTweenPath>();
            var lenPath     = complexPath.wps.Count;

            var entryTransform = target.transform;
            var result         = new List<Vector3>(lenPath);
            for (var i = 0; i < lenPath; i++)
            {
                var item = entryTransform.TransformPoint(complexPath.wps[i]);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Must run first: it sets _provider and _assetManager, which the entry and in/out methods
        /// use.
        /// </summary>
        public void PresetGeneral(bool flip, AssetManager manager, RoadStyle baseStyle, RangeData delays)
        {
            Flip        = flip;
            _delays     = delays;
            _baseStyle  = baseStyle;
            _assetManager = manager;
            _provider   = GetComponent<RoadBehaviour>();

            // A flipped road is moved along z by its collider length and turned 180° about y, so
            // its path runs the opposite way.
            if (!flip) return;

            transform.position += new Vector3(0, 0, _provider.BoxCollider.size.z);
            transform.rotation =  Quaternion.Euler(0, 180, 0);
        }

        /// <summary>
        /// Builds the car-type and sequence pools that GetCarType and GetTrafficSequence shuffle
        /// and draw from. It must run before traffic starts.
        /// </summary>
        public void PresetTraffic(TrafficPattern trafficPattern, float speed)
        {
            Speed = speed;
            _pattern = trafficPattern;
            _allocateTypes = Utilities.Allocator(_pattern.Types, _pattern.TypeAllocation, _pattern.TypeAmountRange.Lower, _pattern.TypeAmountRange.Upper);
            _allocateSequences = Utilities.Allocator(_pattern.Sequences, _pattern.SequenceAllocation, _pattern.SequenceAmountRange.Lower, _pattern.SequenceAmountRange.Upper);
        }

        /// <summary>
        /// Prefills the road using a time budget of path length / Speed. Each car uses half its
        /// length in time and is placed at the remaining budget. Then a full car length, a 0.5-unit
        /// gap, a random delay and the sequence's extra delay are subtracted. Example: length 100
        /// and speed 10 give 9.95. A size-4 car takes 0.2 and is placed at 9.75. Subtracting 0.2 +
        /// 0.05 + a delay of 1 leaves 8.5. The overshoot past zero is returned as the generator's
        /// first wait.
        /// </summary>
        private float CreateTrafficOnHighWay()
        {
            var trafficLength     = _baseTrafficPath.PathLength / Speed;
            var safeContainerSize = 0.5f                        / Speed;
            var remainFillTime    = trafficLength - safeContainerSize;

            while (remainFillTime > 0f)
            {

                var sequence = GetTrafficSequence();

                foreach (var count in sequence.Sequence)
                {
                    for (var carIndex = 0; carIndex < count; carIndex++)
                    {
                        var view       = Instantiate(_assetManager.GetCarReference(GetCarType()), transform);
                        var box        = view.GetComponent<BoxCollider>();
                        box.enabled = false;
                        var sizeX      = box.size.z;
                        var driveTime = 0.5f * sizeX / Speed;

                        remainFillTime -= driveTime;

                        // A car that no longer fits in the budget is not driven; it is deactivated
                        // and destroyed.
                        if (remainFillTime > 0f)
                        {
                            var model = view.AddComponent<TrafficCarModel>();
                            model.roadId = Id;
                            model.Speed = Speed;
                            model.Size  = sizeX;
                            model.State = CarState.DRIVE;

                            TrafficController.Add(model);

                            // The collider stays off until the first callback runs. The second
                            // callback takes the car out of TrafficController.
                            DriverFactory.DriveByPathBuilder(model, _baseTrafficPath,
                                delegate
                                {
                                    if (box)
                                        box.enabled = true ;
                                }, () => { TrafficController.Remove(model); },
                                onWayPointChange: indexWp =>
                                {
                                    // Once the car reaches this road's own section it is marked
                                    // OnHighWay and the handler clears itself so it stops firing.
                                    if (indexWp >= _inHighWayWpIndex)
                                    {
                                        model.OnHighWay = true;
                                        model.Tweener.onWaypointChange = null;
                                    }
                                });

                            model.DriveTo(remainFillTime, true);

                            remainFillTime -= driveTime + safeContainerSize + Random.Range(_delays.Min, _delays.Max) +
                                              sequence.AdditionalDelay;
                        }
                        else
                        {
                            view.gameObject.SetActive(false);
                            Destroy(view);
                        }
                    }
                }
            }

            return Math.Abs(remainFillTime);
        }

        private TrafficSequence GetTrafficSequence()
        {
            // Each allocated sequence is used once before the bag is refilled and reshuffled.
            if (_sequences.Count == 0)
            {
                _sequences = _allocateSequences.ToList();
                _sequences.Shuffle();
            }

            var result = _sequences[0];
            _sequences.RemoveAt(0);

            return result;
        }

        /// <summary>
        /// With filled set, the road is prefilled and the wait is the prefill overshoot; otherwise
        /// the wait is one random delay. After that it spawns sequences until _stopProcessing is
        /// set.
        /// </summary>
        private IEnumerator TrafficGenerator(bool filled = false)
        {
            if (filled)
            {
                yield return new WaitForSeconds(CreateTrafficOnHighWay());
            }
            else
            {
                yield return new WaitForSeconds(Random.Range(_delays.Min, _delays.Max));
            }

            while (!_stopProcessing)
            {
                var sequence = GetTrafficSequence();

                foreach (var count in sequence.Sequence)
                {
                    var carIndex = 0;
                    while (carIndex < count)
                    {
                        // Checked before each spawn so FinishFlow stops a sequence part-way
                        // through.
                        if (_stopProcessing) yield break;

                        var view        = Instantiate(_assetManager.GetCarReference(GetCarType()), transform);
                        var box         = view.GetComponent<BoxCollider>();
                        box.enabled = false;
                        var sizeX = box.size.z;

                        var model = view.AddComponent<TrafficCarModel>();
                        model.roadId = Id;
                        model.Speed = Speed;
                        model.Size  = sizeX;
                        model.State = CarState.DRIVE;
                        TrafficController.Add(model);

                        DriverFactory.DriveByPathBuilder(model, _baseTrafficPath,
                            delegate { box.enabled = true ; }, () => { TrafficController.Remove(model); },
                            null, indexWp =>
                            {
                                if (indexWp >= _inHighWayWpIndex)
                                {
                                    model.OnHighWay = true;
                                    model.Tweener.onWaypointChange = null;
                                }
                            }, 0, Color.red);

                        // Spacing between cars in a group: size 4 at speed 10 waits 0.6 s.
                        yield return new WaitForSeconds(sizeX * 1.5f / Speed);

                        // Generation stops for good if the car just spawned is crashing or braking
                        // when the wait ends.
                        _stopProcessing = model.State == CarState.CRASH || model.State == CarState.BRAKE;

                        carIndex++;
                    }

                    // Pause between groups of one sequence.
                    yield return new WaitForSeconds(Random.Range(_delays.Min, _delays.Max) + sequence.AdditionalDelay);
                }
            }
        }

        private CarType GetCarType()
        {
            if (_cars.Count == 0)
            {
                _cars = _allocateTypes.ToList();
                _cars.Shuffle();
            }

            var result = _cars[0];
            _cars.RemoveAt(0);

            return result;
        }

        /// <summary>
        /// False and 0 until CreateGoal has made a controller.
        /// </summary>
        public bool HasAvailablePlayerCar => _entryDriverController?.AvailableCars ?? false;

        public int AmountPlayerCar => _entryDriverController?.Amount ?? 0;

        public int Id { get; set; }
        /// <summary>
        /// Must be set before traffic or player cars start, since every spawn registers with it.
        /// </summary>
        public TrafficRoadController TrafficController { get; set; }

        /// <summary>
        /// Returns the number of cars left, or -1 when none is ready to go. The final car invokes
        /// lastCar once it goes idle.
        /// </summary>
        public int TryToPlay()
        {
            var car = _entryDriverController.GetFirstOrDefault();
            if (car == null) return -1;

            TrafficController.Add(car);

            // Read after the car is fetched, so the callback is attached when the controller
            // reports no further cars.
            if (!HasAvailablePlayerCar)
            {
                car.AfterIdleCallback       = delegate { lastCar?.Invoke(car.transform); };
            }
            car.DriveNonStop();
            _entryDriverController.DriveContinue();

            return _entryDriverController.Amount;
        }

        /// <summary>
        /// Sweeps the base path from 1 down in 0.001 steps, about a thousand samples. Each entry
        /// path is offered every sample point, and then each one is finalized against the path.
        /// </summary>
        public void GenerateEntryPath()
        {
            var registerPath = _pathRegister.Values
                .SelectMany(x => x.Values).ToList();

            for (var percent = 1f; percent > 0f; percent -= 0.001f)
            {
                registerPath.ForEach(delegate(EntryPath x)
                {
                    x.Match(percent, _baseTrafficPath.GetPoint(percent, true));
                });
            }

            registerPath.ForEach(delegate(EntryPath x) { x.FinalizePath(_baseTrafficPath); });
        }

        /// <summary>
        /// The double indexer throws KeyNotFoundException when the goal's side and index were not
        /// registered by CreateHardEntries.
        /// </summary>
        public void CreateGoal(Goal model, bool dropForce = false, int skip = 0)
        {
            _currentGoal = model;

            var entryPath = _pathRegister[_currentGoal.Side][_currentGoal.EntryIndex];
            StartCoroutine(CreatePlayerCars(entryPath, dropForce, skip));
        }

        /// <summary>
        /// Returns Vector3.zero for an unregistered side or index.
        /// </summary>
        public Vector3 GetEntryCoordinate(Direction side, int index)
        {
            if (_pathRegister.ContainsKey(side)
                && _pathRegister[side].TryGetValue(index, out var entryPath))
                return entryPath.TransformPosition;
            return Vector3.zero;
        }

        /// <summary>
        /// Replaces any previous entry controller and creates one player car per frame at the
        /// entry's drop position.
        /// </summary>
        private IEnumerator CreatePlayerCars(EntryPath entryPath, bool forceDrop = false, int skip = 0)
        {
            var cars = _currentGoal.Cars.ToArray();
            if (_currentGoal.Shuffle) cars.Shuffle();

            // Skipping happens after the optional shuffle: 5 cars with skip 2 create 3, and which
            // cars are dropped varies when shuffled.
            cars = cars.Skip(skip).ToArray();

            _entryDriverController?.Destroy();
            _entryDriverController = new EntryDriverController(entryPath, forceDrop, cars.Length);

            foreach (var car in cars)
            {
                var view   = Instantiate(_assetManager.GetCarReference(car, true), transform);
                var viewTransform   = view.transform;
                viewTransform.position = entryPath.DropPosition;

                var box         = view.GetComponent<BoxCollider>();
                // The collider is on at once only for forceDrop; otherwise the controller's
                // callback turns it on.
                box.enabled = forceDrop;

                var model = view.AddComponent<PlayerCarModel>();
                model.roadId = Id;
                model.Speed = Speed;
                model.Size  = box.size.z;
                model.State = CarState.DRIVE;

                _entryDriverController.Add(model,
                    delegate { box.enabled = true ; },
                    () => { TrafficController.Remove(model); });

                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// The in piece stays at the road's origin; only its waypoints and transform are kept for
        /// GenerateTrafficPath.
        /// </summary>
        public void MakeIn(RoadSector sector, RoadStyle style)
        {
            var view = Instantiate(_assetManager.GetRoadReference(style, sector), transform);

            var complexPath = view.GetComponent<DOTweenPath>();

            _inWayPoints = (complexPath.wps, view.transform);
        }

        public void MakeOut(RoadSector sector, RoadStyle style)
        {
            var view = Instantiate(_assetManager.GetRoadReference(style, sector), transform);
            var vec = view.transform;
            // Placed one road length along world z, negated for a flipped road because a flipped
            // road was already moved and turned by PresetGeneral.
            vec.position += new Vector3(0, 0,
                                           _provider.BoxCollider.size.z) *
                               (Flip ? -1 : 1);
            
            var complexPath = view.GetComponent<DOTweenPath>();

            _outWayPoints = (complexPath.wps, view.transform);
        }

        /// <summary>
        /// Links this road to the next one in both directions, so each road's path runs into the
        /// other's own waypoints. A flipped road takes the neighbour as its in section.
        /// </summary>
        public void MergeWithNextRoad(RoadMaker road)
        {
            if (Flip)
                _inWayPoints =
                    (road.GetComponent<DOTweenPath>().wps, road.transform);
            else
                _outWayPoints =
                    (road.GetComponent<DOTweenPath>().wps, road.transform);

            road.MergeWithPrevRoad(this);
        }
        
        private void MergeWithPrevRoad(RoadMaker road)
        {
            if (Flip)
                _outWayPoints =
                    (road.GetComponent<DOTweenPath>().wps, road.transform);
            else
                _inWayPoints =
                    (road.GetComponent<DOTweenPath>().wps, road.transform);

        }

        /// <summary>
        /// With full set, the road is prefilled before regular spawning.
        /// </summary>
        public void StartTraffic(bool full = false)
        {
            _trafficGenerateCoroutine = StartCoroutine(TrafficGenerator(full));
        }

        public void SetEntries(Direction direction, EntryConfig[] entryConfigs)
        {
            _entryConfigs[direction] = entryConfigs;
        }

        /// <summary>
        /// The flag stops a running generator at its next check, and the coroutine is also stopped
        /// directly. The player-car controller is destroyed.
        /// </summary>
        public void FinishFlow()
        {
            _stopProcessing = true;
            if (_trafficGenerateCoroutine != null)
            {
                StopCoroutine(_trafficGenerateCoroutine);
                _trafficGenerateCoroutine = null;
            }

            _entryDriverController?.Destroy();
        }

        /// <summary>
        /// Hands over a car from elsewhere. Its tweens are killed and its time scale reset, then it
        /// restarts on this road's path from the out-section waypoint.
        /// </summary>
        public void CrossRoadDrop(TrafficCarModel model)
        {
            model.Tweener.timeScale = 1;
            model.transform.DOKill();
            model.Speed             = Speed;
            model.roadId            = Id;
            TrafficController.Add(model);

            DriverFactory.DriveByPathBuilder(model, _baseTrafficPath,
                                             delegate { model.transform.rotation = Quaternion.identity; },
                                             delegate { TrafficController.Remove(model); },
                                             null, null, _outHighWayWpIndex, Color.yellow);
        }
    }
}
