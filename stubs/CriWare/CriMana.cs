// Stand-in for the CRI movie player CriMana.Player and its uGUI component CriManaMovieControllerForUI: no frame is decoded or drawn, only the pause state is kept.
using UnityEngine;

namespace CriMana
{
    public class Player
    {
        bool isPaused_;

        /// <summary>There is no movie data to read ahead.</summary>
        public void Prepare()
        {
        }

        public void Stop()
        {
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

    /// <summary>Nothing is drawn, so playing changes nothing the player reports.</summary>
    public void Play()
    {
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
