/*
 * Bridges a game-session model to UnityEvents wired in the inspector. Model subscribes to four
 * named model events, then pushes the current goal, progress and level once so that views start in
 * sync. After that, each model event is mapped to its matching UnityEvent, with the remaining car
 * count taken from the event payload rather than from the model.
 */
using Scripts.Events;
using Scripts.Models;
using UnityEngine;
using UnityEngine.Events;

namespace Scripts.Components
{
    public class GameSessionMediator : MonoBehaviour
    {
        public UnityEvent InitEvens;
        public FloatUnityEvent UpdateScore;
        public FloatUnityEvent Progress;
        public IntUnityEvent CurrentLevel;
        public IntUnityEvent LeftCars;
        public PositionUnityEvent CollectPosition;
        public TransformUnityEvent CollectPositionFollow;
        
        public IntPairUnityEvent StartGoal;

        private TryGameSession _model;
        public void Model(TryGameSession model)
        {
            _model = model;
            
            _model.AddListener("Progress", OnEventHandler);
            _model.AddListener("Level", OnEventHandler);
            _model.AddListener("UpdateGoal", OnEventHandler);
            _model.AddListener("UpdateCars", OnEventHandler);
            
            InitEvens.Invoke();

            // LeftCars gets no initial value here and is only set by the first UpdateCars event.
            StartGoal?.Invoke(_model.Level,_model.CurrentGoal);
            
            Progress?.Invoke(_model.Progress);
                    
            CurrentLevel?.Invoke(_model.Level); 
            
        }

       /// <summary>
       /// Event types other than the four subscribed ones fall through the switch and are ignored.
       /// </summary>
       private void OnEventHandler(EngineEvent engineEvent)
       {
           switch (engineEvent.Type)
           {
               case "Progress":
                   
                   Progress?.Invoke(_model.Progress);
                   break;
               case "Level":
                   CurrentLevel?.Invoke(_model.Level); 
                   break;
               case "UpdateGoal":

                   StartGoal?.Invoke(_model.Level,_model.CurrentGoal); 

                   break;
               case "UpdateCars":
                   // Convert.ToInt32 turns a null payload into 0 and throws on a payload that is
                   // not numeric.
                   LeftCars?.Invoke(System.Convert.ToInt32(engineEvent.Params));
                   break;
                       
           }
       }
       
    }
}
