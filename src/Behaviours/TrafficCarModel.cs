/*
 * Runs a traffic car's state machine and ties its DOTween path tween, rigidbody, sound, animation
 * and headlights to that state. Assigning State plays the matching sound and StateAnimator
 * animation, and dispatches "CrashCar" on entering CRASH. OnEnable gathers components, subscribes
 * to day/night updates and moves a NONE car to IDLE; OnDisable removes the subscription. A trigger
 * contact with a crashed car on the same roadId makes a driving car brake: its tween is killed and
 * physics pushes it. A collision with a crashed or braking traffic car crashes both cars.
 */
using DG.Tweening;
using MoreMountains.NiceVibrations;
using UnityEngine;
namespace Scripts.Behaviours
{
    public class TrafficCarModel : MonoBehaviour
    {
        public Models.EventDispatcher Dispatcher = new Models.EventDispatcher();
        Controller.SoundSourceController _soundController;

        public bool IsPlayerCar;
        Enums.CarState _state;
        public Enums.CarState State
        {
            get => _state;
            set
            {
                // Repeated assignments are ignored, so sound and animation fire only on a real
                // change.
                if (_state == value)
                    return;
                _state = value;
                // The dispatch comes before the animator check, so it fires even on cars without a
                // StateAnimator.
                if (_state.Equals(Enums.CarState.CRASH))
                    Dispatcher.Dispatch("CrashCar", this);
                // With no StateAnimator, no sound plays either.
                if (_stateAnimator == null)
                    return;
                switch (_state)
                {
                    case Enums.CarState.IDLE:
                        _soundController.Play(Enums.PlayEvent.CarIdle);
                        _stateAnimator.IdleAnimation.Invoke();
                        break;
                    case Enums.CarState.CRASH:
                        _soundController.Play(Enums.PlayEvent.CarCrash);
                        _stateAnimator.CrashAnimation.Invoke();
                        NiceVibrationsManager.Reference.Vibrate();
                        break;
                    case Enums.CarState.DRIVE:
                        _soundController.Play(Enums.PlayEvent.CarDrive);
                        _stateAnimator.DriveAnimation.Invoke();
                        break;
                    case Enums.CarState.BRAKE:
                        _soundController.Play(Enums.PlayEvent.CarBreak);
                        _stateAnimator.BrakeAnimation.Invoke();
                        break;
                }
            }
        }
        /// <summary>
        /// Compared against other colliders' tags in both the trigger and collision handlers.
        /// </summary>
        public const string TAG = "TrafficCar";
        float _carSize;
        public int roadId = 0;
        void OnEnable()
        {
            _stateAnimator = GetComponent<StateAnimator>();
            Controller.NatureController.Singleton.dayNightProvider.AddListener("Update", OnNightHandler);
            // The sound controller must exist before State is assigned below, because the setter
            // plays sounds through it.
            _soundController = new Controller.SoundSourceController(gameObject);
            if (_stateAnimator != null && _light)
                _stateAnimator.LightHead.EnableAnimation.Invoke();
            else if (_stateAnimator != null)
                _stateAnimator.LightHead.DisableAnimation.Invoke();
            // SetLight returns early when the value is unchanged, so the lines above first push
            // the stored _light to the animator; this call then syncs it with the current night
            // flag.
            OnNightHandler(null);
            // Brake and AddCrashForce push this rigidbody once the tween is killed.
            _rigidbody = GetComponent<Rigidbody>();
            if (State == Enums.CarState.NONE)
                State = Enums.CarState.IDLE;
        }

        void OnDisable()
        {
            _soundController.Disable();
            Controller.NatureController.Singleton.dayNightProvider.RemoveListener("Update", OnNightHandler);
        }

        void OnNightHandler(Models.EngineEvent evtdata = null)
        {
            SetLight(Controller.NatureController.Singleton.dayNightProvider.IsNight);
        }

        void OnTriggerEnter(Collider other)
        {
            // A crashed car ignores triggers, and Brake itself only acts on a DRIVE car.
            if (State == Enums.CarState.CRASH)
                return;
            switch (other.gameObject.tag)
            {
                case TAG:
                    var car = other.gameObject.GetComponent<TrafficCarModel>();
                    if (car != null && car.State == Enums.CarState.CRASH && car.roadId == roadId)
                    {
                        Brake();
                    }
                    break;
                case "PlayerCar":
                    var playerCar = other.gameObject.GetComponent<PlayerCarModel>();
                    if (playerCar.State == Enums.CarState.CRASH && playerCar.roadId == roadId)
                        Brake();
                    break;
            }
        }
        #region property

        public float Speed { get; set; }
        public float Size
        {
            get => _carSize;
            set
            {
                _carSize = value;
                // For example, a Size of 4 gives a HalfSize of 2.
                HalfSize = _carSize * 0.5f;
            }
        }
        public float HalfSize { get; private set; }

        public bool NonStop { get; set; }
        public DG.Tweening.Core.TweenerCore<Vector3, DG.Tweening.Plugins.Core.PathCore.Path, DG.Tweening.Plugins.Options.PathOptions> Tweener { get; set; }
        public bool OnHighWay;
        #endregion

        #region actions

        public void DrivePause()
        {
            // NonStop cars are never paused.
            if (NonStop)
                return;
            if (State != Enums.CarState.DRIVE)
                return;
            State = Enums.CarState.IDLE;
            // DOPause pauses the tweens on this transform, so the path tween stops where it is.
            transform.DOPause();
        }

        public void DriveContinue()
        {
            // Only an IDLE car resumes, so braking or crashed cars stay stopped.
            if (State != Enums.CarState.IDLE)
                return;
            State = Enums.CarState.DRIVE;
            transform.DOPlay();
        }
        public void DriveNonStop()
        {
            // NonStop makes later DrivePause calls do nothing.
            NonStop = true;
            DriveContinue();
        }

        public void DriveTo(float time, bool andPlay = false)
        {
            if (State == Enums.CarState.CRASH)
                return;
            // Goto jumps the path tween to the given time; with no tween, only State changes.
            Tweener?.Goto(time, andPlay);
            State = andPlay ? Enums.CarState.DRIVE : Enums.CarState.IDLE;
        }

        public void UpdateSpeed(float speed, bool accelerateOnly = false)
        {
            // With accelerateOnly, lower speeds are ignored.
            if (accelerateOnly && speed < Speed)
                return;
            // The time scale is the ratio to the current Speed: Speed 10 and speed 15 give a
            // timeScale of 1.5, then Speed becomes 15.
            Tweener.timeScale = speed / Speed;
            Speed = speed;
        }

        void Brake()
        {
            // Only a driving car brakes, so a car that is already braking gets no second push.
            if (State != Enums.CarState.DRIVE)
                return;
            State = Enums.CarState.BRAKE;
            // Killing the tweens hands the car over to physics.
            transform.DOKill();
            // The integer Range returns 0 to 299, so rot runs from 150 down to -149.
            float rot = 150 - UnityEngine.Random.Range(0, 300);
            float val = rot * _rigidbody.mass;
            _rigidbody.AddRelativeTorque(0, val, 0, ForceMode.Force);
            Vector3 direction = 40f * (_rigidbody.mass * Speed) * Vector3.forward;
            float posforce = _rigidbody.mass * Speed * (System.Math.Abs(rot) / 150);
            // Values 4 to 9 (six of ten) push up and the rest push down. With mass 1, Speed 10 and
            // rot 75: torque 75, forward force 400, vertical ±5.
            direction.y = UnityEngine.Random.Range(0, 10) > 3 ? posforce : -posforce;
            _rigidbody.AddRelativeForce(direction);
        }
        /// <summary>
        /// Current headlight state, false until SetLight changes it.
        /// </summary>
        bool _light;
        #endregion

        Rigidbody _rigidbody;
        void AddCrashForce(ContactPoint[] contacts)
        {
            Vector3 point = contacts[0].point;
            Vector3 direction = point - transform.position;
            direction = -direction.normalized;
            float timeScale = 1;
            if(Tweener != null)
                timeScale = Tweener.timeScale;
            // Uses the tween's time scale, or 1 with no tween. With mass 1000, Speed 10 and
            // timeScale 1.5, the forward force is 600000.
            float val = 40 * (_rigidbody.mass * Speed) * timeScale;
            _rigidbody.AddRelativeForce(Vector3.forward * val);
        }

        public virtual void MakeCrash(ContactPoint[] contacts)
        {
            if (State == Enums.CarState.CRASH)
                return;
            // A braking car already got its push in Brake, so it gets no second one.
            if (State != Enums.CarState.BRAKE)
                AddCrashForce(contacts);
            State = Enums.CarState.CRASH;
            // Setting CRASH first makes any repeat call return at the top.
            transform.DOKill();
        }

        void OnCollisionEnter(Collision other)
        {
            switch (other.collider.gameObject.tag)
            {
                case TAG:
                    var car = other.collider.gameObject.GetComponent<TrafficCarModel>();
                    // Both cars crash. If the other car is already crashed, its MakeCrash returns
                    // at once, so the collision event from both sides is harmless.
                    if (car != null && (car.State == Enums.CarState.CRASH || car.State == Enums.CarState.BRAKE))
                    {
                        MakeCrash(other.contacts);
                        car.MakeCrash(other.contacts);
                    }
                    break;
            }
        }
        
        public void SetLight(bool state)
        {
            if (_light == state)
                return;
            // The state is stored even without an animator, so OnEnable can apply it later.
            _light = state;
            if (_stateAnimator == null)
                return;
            if (_light)
                _stateAnimator.LightHead.EnableAnimation.Invoke();
            else 
                _stateAnimator.LightHead.DisableAnimation.Invoke();
        }

        StateAnimator _stateAnimator;
    }
}
