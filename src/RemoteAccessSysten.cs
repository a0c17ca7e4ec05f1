/*
 * Holds a scene-wide instance, set in Awake, that reports whether each of four research entries is
 * unlocked.
 */
using UnityEngine;

public class RemoteAccessSysten : MonoBehaviour
{
    public static RemoteAccessSysten instance;
    [SerializeField] private ResearchObj research;
    public bool enableResearch;
    [SerializeField] private ResearchObj status;
    public bool enableStatus;
    [SerializeField] private ResearchObj cameras;
    public bool enableCameras;
    [SerializeField] private ResearchObj missions;
    public bool enableMissions;

    private void Awake()
    {
        instance = this;
    }
    public bool GetResearch() => Evaluate(research);
    public bool GetStatus() => Evaluate(status);
    public bool GetCameras() => Evaluate(cameras);
    public bool GetMissions() => Evaluate(missions);

    /// <summary>
    /// Unlocked means a level above zero, so level 1 already counts; a missing ResearchObj throws.
    /// </summary>
    bool Evaluate(ResearchObj obj)
    {
        return obj.level > 0;
    }
}
