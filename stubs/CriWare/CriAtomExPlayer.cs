// Stand-in for the CRI sound player CriAtomExPlayer: a started playback plays silently, by the clock from its start time, until stopped.
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class CriAtomExPlayer : IDisposable
{
    public enum Status
    {
        Stop,
        Prep,
        Playing,
    }

    readonly List<CriAtomExPlayback.Sound> sounds_ = new List<CriAtomExPlayback.Sound>();
    long startTime_;

    public CriAtomExPlayer(bool enableAudioSyncedTimer)
    {
    }

    public void ResetParameters()
    {
        startTime_ = 0;
    }

    /// <summary>Nothing is heard, so the cue, volume, loop, selector and AISAC settings change nothing the player reports.</summary>
    public void SetCue(CriAtomExAcb acb, int cueId)
    {
    }

    public void SetVolume(float volume)
    {
    }

    public void Loop(bool loop)
    {
    }

    public void SetSelectorLabel(string selector, string label)
    {
    }

    public void SetAisacControl(string controlName, float value)
    {
    }

    public void SetAisacControl(uint controlId, float value)
    {
    }

    public void SetStartTime(long startTimeMs)
    {
        startTime_ = startTimeMs;
    }

    public CriAtomExPlayback Start()
    {
        var sound = new CriAtomExPlayback.Sound(startTime_);
        sounds_.Add(sound);
        return new CriAtomExPlayback(sound);
    }

    /// <summary>No parameter reaches a playback, so there is nothing to send.</summary>
    public void Update(CriAtomExPlayback playback)
    {
    }

    public void UpdateAll()
    {
    }

    public void Stop()
    {
        foreach (var sound in sounds_) {
            sound.stop();
        }
        sounds_.Clear();
    }

    public Status GetStatus()
    {
        return (0 < sounds_.Count) ? Status.Playing : Status.Stop;
    }

    public void Dispose()
    {
        Stop();
    }
}

/// <summary>One started sound of a player; the default value is no sound.</summary>
public struct CriAtomExPlayback
{
    public enum Status
    {
        Playing,
        Removed,
    }

    internal sealed class Sound
    {
        readonly long startTime_;
        readonly Stopwatch clock_ = Stopwatch.StartNew();

        public Sound(long startTime)
        {
            startTime_ = startTime;
        }

        public bool IsPlaying { get { return clock_.IsRunning; } }

        public long Time { get { return startTime_ + clock_.ElapsedMilliseconds; } }

        public void stop()
        {
            clock_.Stop();
        }
    }

    readonly Sound sound_;

    internal CriAtomExPlayback(Sound sound)
    {
        sound_ = sound;
    }

    /// <summary>Milliseconds played, counted from the start time; -1 for no sound.</summary>
    public long GetTime()
    {
        return (null == sound_) ? -1 : sound_.Time;
    }

    public Status GetStatus()
    {
        return (null != sound_ && sound_.IsPlaying) ? Status.Playing : Status.Removed;
    }
}
