// Stand-in for ClockStone's AudioController (Audio Toolkit): keeps the switches the game sets; no sound is played
// (there is no audio device here), so the play, stop, pause and fade calls do nothing.
using UnityEngine;

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    public bool DisableAudio;
    public bool musicEnabled = true;

    public static void Play(string audioID) { }

    public static void Stop(string audioID) { }

    public static void PlayMusic(string audioID) { }

    public static void StopMusic(float fadeOut = 0) { }

    public static void PauseMusic(float fadeOut = 0) { }

    public static void UnpauseMusic(float fadeIn = 0) { }

    public static void PauseAll(float fadeOut = 0) { }

    public static void UnpauseAll(float fadeIn = 0) { }

    public static void EnableMusic(bool b) { Instance.musicEnabled = b; }
}
