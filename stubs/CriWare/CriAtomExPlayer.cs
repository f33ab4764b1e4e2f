// Stand-in for the CRI sound player CriAtomExPlayer: holds its cue and parameters; a started playback plays silently by the clock until stopped.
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
        PlayEnd,
        Error,
    }

    readonly List<CriAtomExPlayback.Sound> sounds_ = new List<CriAtomExPlayback.Sound>();
    readonly Dictionary<string, string> selectorLabels_ = new Dictionary<string, string>();
    readonly Dictionary<string, float> aisacByName_ = new Dictionary<string, float>();
    readonly Dictionary<uint, float> aisacById_ = new Dictionary<uint, float>();
    CriAtomExAcb acb_;
    int cueId_;
    float volume_;
    bool loop_;
    long startTime_;

    public CriAtomExPlayer(bool enableAudioSyncedTimer)
    {
        ResetParameters();
    }

    public CriAtomExAcb Acb { get { return acb_; } }

    public int CueId { get { return cueId_; } }

    public float Volume { get { return volume_; } }

    public void ResetParameters()
    {
        acb_ = null;
        cueId_ = -1;
        volume_ = 1f;
        loop_ = false;
        startTime_ = 0;
        selectorLabels_.Clear();
        aisacByName_.Clear();
        aisacById_.Clear();
    }

    public void SetCue(CriAtomExAcb acb, int cueId)
    {
        acb_ = acb;
        cueId_ = cueId;
    }

    public void SetVolume(float volume)
    {
        volume_ = volume;
    }

    public void Loop(bool loop)
    {
        loop_ = loop;
    }

    public void SetStartTime(long startTimeMs)
    {
        startTime_ = startTimeMs;
    }

    public void SetSelectorLabel(string selector, string label)
    {
        selectorLabels_[selector] = label;
    }

    public void SetAisacControl(string controlName, float value)
    {
        aisacByName_[controlName] = value;
    }

    public void SetAisacControl(uint controlId, float value)
    {
        aisacById_[controlId] = value;
    }

    public CriAtomExPlayback Start()
    {
        var sound = new CriAtomExPlayback.Sound(startTime_);
        sounds_.Add(sound);
        return new CriAtomExPlayback(sound);
    }

    /// <summary>Parameters are held by the player itself, so its playbacks already have them.</summary>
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
        Prep,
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
