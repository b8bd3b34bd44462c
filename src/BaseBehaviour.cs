/*
 * Empty virtual level start and restart hooks for subclasses to override.
 */
using UnityEngine;

public class BaseBehaviour : MonoBehaviour
{
    public virtual void OnStartLevel()
    {
        
    }

    public virtual void OnRestartLevel()
    {
        
    }
}
