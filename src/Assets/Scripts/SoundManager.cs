/*
 * Plays background music and sound effects through two AudioSources that Awake creates as children
 * of this singleton. One loops and holds music; the other does not loop and fires effects. The
 * on/off flags live in the GameSetting singleton, and each play path checks them first. A clip is
 * chosen either by an enum value, which indexes the MUSIC or SFX array, or by passing an AudioClip
 * directly. Awake must run before any play or stop call, because the handlers stay null until
 * then.
 */
using UnityEngine;
using RalraLia;

namespace Idle_Knife
{
    public class SoundManager : SingletonMono<SoundManager>
    {
        public enum SOUND_MUSIC
        {
            BOSS = 0,
            /// <summary>
            /// NUM equals the number of entries above it (here 1), so MUSIC needs at least that
            /// many clips.
            /// </summary>
            NUM
        }

        public enum SOUND_SFX
        {
            SAW=0,
            ROCKET_SHOOT,
            ROCKET_EXPLODE,
            SHURIKEN_SHOOT,
            SHURIKEN_HIT,
            KNIFE_THROW,
            SCISSOR,
            BIGKNIFE,
            FORK,
            SFX_BTN,
            BOSS_DIE,
            BOSS_FIGHT,
            SPECIAL_SKILL,
            KNIFE_THROW_0,
            KNIFE_THROW_1,
            KNIFE_THROW_2,
            KNIFE_THROW_3,
            KNIFE_THROW_4,
            KNIFE_THROW_5,
            KNIFE_THROW_6,
            BTN_UPGRADE,
            COCONUT_DIE,
            SAW_HIT,
            SAW_HIT_HARD,
            ORANGE_GAIN,
            DIAMOND_GAIN,
            ORANGE_GAIN_SINGLE,
            DIAMOND_GAIN_SINGLE,
            /// <summary>
            /// NUM is a count, not an effect, so passing it to PlaySFX indexes past the last listed
            /// sound.
            /// </summary>
            NUM
        }

        /// <summary>
        /// Indexed by the enum's integer value, so the array order must follow the enum order. For
        /// example, SOUND_MUSIC.BOSS (0) reads MUSIC[0].
        /// </summary>
        public AudioClip[] MUSIC;
        public AudioClip[] SFX;

        AudioSource mMusicHandler;
        AudioSource mSFXHandler;

        /// <summary>
        /// Setting this property only changes the stored flag and does not stop any sound, unlike
        /// SetSFXState.
        /// </summary>
        public bool SFXState
        {
            get
            {
                return Singleton<GameSetting>.instance.SFXState;
            }
            set
            {
                Singleton<GameSetting>.instance.SFXState = value;
            }
        }

        public bool MusicState
        {
            get
            {
                return Singleton<GameSetting>.instance.MusicState;
            }
            set
            {
                Singleton<GameSetting>.instance.MusicState = value;
            }
        }

        /// <summary>
        /// Both sources hang under this transform, so they move with this object and are destroyed
        /// with it.
        /// </summary>
        private void Awake()
        {
            GameObject handlerAmbient      = new GameObject();
            handlerAmbient.transform.parent  = transform;
            mMusicHandler                     = handlerAmbient.AddComponent<AudioSource>();
            mMusicHandler.loop                = true;

            GameObject handlerMSE       = new GameObject();
            handlerMSE.transform.parent   = transform;
            mSFXHandler                    = handlerMSE.AddComponent<AudioSource>();
            mSFXHandler.loop               = false;
        }
        
        #region EXTERNAL FUNCTION

        public void SetMusicState(bool enable)
        {
            MusicState = enable;
            if(!enable)
            {
                StopMusic();
            }
            else
            {
                // Replays whatever clip the music handler already holds.
                PlayMusic();
            }
        }

        public void PlayMusic()
        {
            if(!MusicState) return;
            mMusicHandler.Play();
        }

        public void PlayMusic(SOUND_MUSIC music_id)
        {
            PlayMusic(MUSIC[(int)music_id]);
        }

        public void PlayMusic(AudioClip music_data)
        {
            // A disabled music flag or a null clip returns silently without changing the current
            // clip.
            if (!MusicState || music_data == null) return;
            if (music_data.loadState != AudioDataLoadState.Loaded)
            {
                // Loads the audio data first when it is not yet in memory.
                music_data.LoadAudioData();
            }
            // The clip is swapped only when it differs, and Play then restarts it from the start
            // either way.
            if (mMusicHandler.clip != music_data)
            {
                mMusicHandler.clip = music_data;
            }
            mMusicHandler.Play();
        }

        public void StopMusic()
        {
            if(mMusicHandler.isPlaying)
            {
                mMusicHandler.Stop();
            }
        }

        public void PauseMusic()
        {
            if (mMusicHandler.isPlaying)
            {
                mMusicHandler.Pause();
            }
        }

        public void UnPauseMusic()
        {
            // While music is disabled, a paused track stays paused.
            if (!MusicState) return;
            mMusicHandler.UnPause();
        }

        public void SetSFXState(bool enable)
        {
            SFXState = enable;
            if(!enable)
            {
                StopSFX();
            }
        }

        public void PlaySFX(SOUND_SFX sfx_id)
        {
            PlaySFX(SFX[(int)sfx_id]);
        }

        public void PlaySFX(AudioClip sfx_data)
        {
            if (!SFXState || sfx_data == null) return;
            // PlayOneShot lets several effects overlap on the one source, and StopSFX halts them
            // all together.
            mSFXHandler.PlayOneShot(sfx_data);
        }

        public void StopSFX()
        {
            if(mSFXHandler.isPlaying)
            {
                mSFXHandler.Stop();
            }
        }
        #endregion
    }
}
