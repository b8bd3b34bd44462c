using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands the level messages to every registered receiver. Receivers register in their Start, so
/// OnStartLevel goes out on the first Update, after every Start has run.
/// </summary>
public class GameStateManager : MonoBehaviour
{
    public static GameStateManager Instance;

    private List<BaseBehaviour> messageReceivers = new List<BaseBehaviour>();
    private bool levelStarted = false;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        if (!levelStarted)
        {
            levelStarted = true;
            foreach (BaseBehaviour receiver in messageReceivers.ToArray())
            {
                receiver.OnStartLevel();
            }
        }
    }

    public void RegisterMessageReceiver(BaseBehaviour receiver)
    {
        messageReceivers.Add(receiver);
    }

    public void UnregisterMessageReceiver(BaseBehaviour receiver)
    {
        messageReceivers.Remove(receiver);
    }

    public void RestartLevel()
    {
        foreach (BaseBehaviour receiver in messageReceivers.ToArray())
        {
            receiver.OnRestartLevel();
        }
    }
}
