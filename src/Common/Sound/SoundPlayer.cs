/*
 * Wraps one CRI player that SoundManager reuses for many cues. Builder resets the player, sets
 * cue, volume, loop and start time, then starts it. Later volume and AISAC setters only mark a
 * pending update, which update() applies once per call.
 */
namespace CardMaker.Common.Sound
{
    public class SoundPlayer
    {
        public SoundPlayer()
        {
            this._player = new CriAtomExPlayer(true);
        }

        public void initialize()
        {
        }

        public void terminate()
        {
            this._player.Dispose();
            this._player = null;
        }
        public void update()
        {
            // UpdateAll also clears the single-playback flag, since the full update covers that
            // playback too.
            if (this._isNeedUpdateAll)
            {
                this._player.UpdateAll();
                this._isNeedUpdateAll = false;
                this._isNeedUpdate = false;
            }
            if (this._isNeedUpdate)
            {
                this._player.Update(this._playback);
                this._isNeedUpdate = false;
            }
        }
        public float getTime()
        {
            // Playback time in milliseconds converted to seconds; 1500 becomes 1.5.
            return this._playback.GetTime() / 1000f;
        }

        public void setVolume(float volume)
        {
            this._player.SetVolume(volume);
            this._isNeedUpdate = true;
        }

        public void setAisac(uint controlID, float value)
        {
            this._player.SetAisacControl(controlID, value);
            this._isNeedUpdate = true;
        }

        public void setAisac(string controlName, float value)
        {
            this._player.SetAisacControl(controlName, value);
            this._isNeedUpdate = true;
        }

        public void stop()
        {
            this._player.Stop();
        }

        public bool isReady
        {
            // Reads the last started playback's status, unlike isPlaying, which reads the player's
            // status.
            get { return this._playback.GetStatus() == CriAtomExPlayback.Status.Playing; }
        }

        public bool isPlaying
        {
            get
            {
                var isPlaying = false;
                // Prep counts as playing, so a player that is still preparing is not treated as
                // finished by SoundManager.execute.
                switch (_player.GetStatus())
                {
                    case CriAtomExPlayer.Status.Prep:
                    case CriAtomExPlayer.Status.Playing:
                        isPlaying = true;
                        break;
                }
                return isPlaying;
            }
        }

        public string name { get { return string.Empty; } }


        private CriAtomExPlayer _player;
        private CriAtomExPlayback _playback;
        private bool _isNeedUpdate;
        private bool _isNeedUpdateAll;

        public struct Builder
        {
            public Builder(SoundPlayer player, AcbObject acb, int cueId, float volume, bool isLoop)
            {
                _player = player;
                // Parameters are reset because the same player is reused, so settings from a
                // previous cue do not carry over.
                _player._player.ResetParameters();
                _player._player.SetCue(acb.Acb, cueId);
                _player._player.SetVolume(volume);
                _player._player.Loop(isLoop);
                _player._player.SetStartTime(0);
            }

            public Builder setStartTime(int startMsec)
            {
                _player._player.SetStartTime(startMsec);
                return this;
            }
            public Builder setSelector(string selector, string label)
            {
                _player._player.SetSelectorLabel(selector, label);
                // A selector change needs the full update rather than the single-playback one.
                _player._isNeedUpdateAll = true;
                return this;
            }

            public void play()
            {
                _player._playback = _player._player.Start();
                // Start applies everything set so far, so pending-update flags from before the
                // start are dropped.
                _player._isNeedUpdate = false;
                _player._isNeedUpdateAll = false;
            }
            SoundPlayer _player;
        }
    }
}
