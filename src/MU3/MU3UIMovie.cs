/*
 * Wraps a CriMana UI movie controller: play, stop and pause pass straight through to it. On Start,
 * if prepareOnStart_ is set, the player is prepared ahead of time, but only when the controller is
 * not set to play on start.
 */
using UnityEngine;
using UnityEngine.UI;

using CriMana;

namespace CardMaker.MU3
{
  /// <summary>
  /// 動画の表示
  /// </summary>
  public class MU3UIMovie : MonoBehaviour
  {
    [SerializeField] private CriManaMovieControllerForUI movieController_ = null;
    /// <summary>
    /// 開始時に準備する
    /// </summary>
    [SerializeField] private bool prepareOnStart_ = true;

    public MU3UIMovie()
    {
    }

    public bool Pause
    {
      // Reads the paused state from the player but sets it through the controller.
      get { return movieController_.player.IsPaused(); }
      set { movieController_.Pause(value); }
    }

    /// <summary>
    /// 再生
    /// </summary>
    public void play()
    {
      movieController_.Play();
    }

    /// <summary>
    /// 停止
    /// </summary>
    /// <remarks>再生には、play()を使用してください</remarks>
    public void stop()
    {
      movieController_.Stop();
    }

    private void Start()
    {
      if (this.prepareOnStart_) {
        if (!movieController_.playOnStart) {
          CriMana.Player player = movieController_.player;
          player.Prepare();
        }
      }
    }
  }
}
