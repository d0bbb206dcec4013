/*
 * Turns the session's drive-success events into a reward display. Model subscribes to the model
 * and plays the idle animation. Each DriveSuccessEvent payload is then passed to RewardHandler,
 * the element's show animation plays, and separate animators fire for score, combo and near pass.
 */
using Scripts.Events;
using Scripts.Models;
using UnityEngine.Events;

namespace Scripts.Components
{
    
    /// <summary>
    /// Преставление сезанса игры
    /// </summary>
    public class RewardMediator : BaseComponent
    {
        public RewardUnityEvent RewardHandler;

        public UnityEvent ScoreAnimator;
        public UnityEvent ComboAnimator;
        public UnityEvent NearAnimator;

        private TryGameSession _model;
        public void Model(TryGameSession model)
        {
            _model = model;
            _model.AddListener("DriveSuccessEvent", OnEventHandler);
            Init();
        }

        private void OnEventHandler(EngineEvent engineEvent)
        {
            switch (engineEvent.Type)
            {

                case "DriveSuccessEvent":
                    // Events whose payload is not a DriveSuccessEvent are ignored.
                    if (engineEvent.Params is DriveSuccessEvent driveSuccess)
                    {
                        // The combo is shown one higher than reported and as 0 when there is none,
                        // so a reported 1 displays as 2.
                        RewardHandler.Invoke(
                            driveSuccess.Score,
                            driveSuccess.Combo > 0 ? driveSuccess.Combo + 1 : 0,
                            driveSuccess.Near
                            );
                        Show();
                        if (driveSuccess.Score > 0) ScoreAnimator.Invoke();
                        if (driveSuccess.Combo > 0) ComboAnimator.Invoke();
                        if (driveSuccess.Near) NearAnimator.Invoke();
                    }

                    break;
            }
        }
    }
}
