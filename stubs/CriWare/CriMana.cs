// Stand-in for the CRI movie player CriMana.Player and its uGUI component CriManaMovieControllerForUI: they keep play, pause and stop state; no frame is decoded or drawn.
using UnityEngine;

namespace CriMana
{
    public class Player
    {
        public enum Status
        {
            Stop,
            Ready,
            Playing,
        }

        bool isPaused_;

        public Status status { get; private set; }

        public void Prepare()
        {
            status = Status.Ready;
        }

        public void Start()
        {
            status = Status.Playing;
        }

        public void Stop()
        {
            status = Status.Stop;
            isPaused_ = false;
        }

        public void Pause(bool sw)
        {
            isPaused_ = sw;
        }

        public bool IsPaused()
        {
            return isPaused_;
        }
    }
}

public class CriManaMovieControllerForUI : MonoBehaviour
{
    public bool playOnStart;

    readonly CriMana.Player player_ = new CriMana.Player();

    public CriMana.Player player { get { return player_; } }

    void Start()
    {
        if (playOnStart) {
            Play();
        }
    }

    public void Play()
    {
        player_.Start();
    }

    public void Stop()
    {
        player_.Stop();
    }

    public void Pause(bool sw)
    {
        player_.Pause(sw);
    }
}
