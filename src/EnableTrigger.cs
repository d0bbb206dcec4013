/*
 * Fires its UnityEvent each time the component becomes enabled, including its first activation.
 */
using UnityEngine;
using UnityEngine.Events;

public class EnableTrigger : MonoBehaviour
{
    public UnityEvent OnEnableTrigger;

    private void OnEnable()
    {
        this.OnEnableTrigger.Invoke();
    }

    private void Update()
    {
        
    }
}
