/*
 * Plays the sound effects through one AudioSource: each public Play method passes its clip to
 * Play, which checks Preferences.IsMuted on every call, so muting takes effect at once. Instance
 * is set in Awake for other scripts to reach.
 */
using UnityEngine;

/// <summary>
/// Sound effects on one source and the game-over music on another. Nothing plays while muted.
/// </summary>
public class Audio : MonoBehaviour
{
    public static Audio Instance;

    public AudioSource Effects;
    public AudioSource GameOverMusic;
    public AudioClip Positioned;
    public AudioClip Returned;
    public AudioClip Rotate;
    public AudioClip Merge1;
    public AudioClip Merge2;
    public AudioClip Exploded;
    public AudioClip SpendCoins;

    void Awake()
    {
        Instance = this;
    }

    private void Play(AudioClip clip)
    {
        // Only effects obey the mute; StopPlayingGameOver stops the music source either way.
        if (!Preferences.IsMuted())
        {
            Effects.PlayOneShot(clip);
        }
    }

    public void PlayPositioned()
    {
        Play(Positioned);
    }

    public void PlayReturned()
    {
        Play(Returned);
    }

    public void PlayRotate()
    {
        Play(Rotate);
    }

    public void PlayMerge1()
    {
        Play(Merge1);
    }

    public void PlayMerge2()
    {
        Play(Merge2);
    }

    public void PlayExploded()
    {
        Play(Exploded);
    }

    public void PlaySpendCoins()
    {
        Play(SpendCoins);
    }

    public void StopPlayingGameOver()
    {
        GameOverMusic.Stop();
    }
}
