/*
 * Holds the player's sound effect, music and vibration toggles in one serializable record,
 * registered with SaveGameManager under the key "setting". SetData must run before any of the
 * three state properties is used, because each one reads or writes that record directly.
 */
using RalraLia;
using UnityEngine;
using System;

namespace Idle_Knife
{
    public class GameSetting : Singleton<GameSetting>, ISaveData
    {
        [Serializable]
        public class SaveData
        {
            public bool SoundFXEnable = true;
            public bool MusicEnable = true;
            public bool VibrateEnable = true;
        }

        private SaveData mSaveData;

        public object GetData()
        {
            // This returns the live record rather than a copy, so later property changes appear in
            // whatever reads it.
            return mSaveData;
        }

        public void RegisterSaveData()
        {
            Singleton<SaveGameManager>.instance.RegisterMandatoryData("setting", this);
        }

        public void SetData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                // Null or empty data yields defaults, with all three toggles on.
                mSaveData = new SaveData();
            }
            else
            {
                mSaveData = JsonUtility.FromJson<SaveData>(data);
            }
        }

        public bool MusicState
        {
            get { return mSaveData.MusicEnable; }
            set { mSaveData.MusicEnable = value; }
        }

        public bool SFXState
        {
            get { return mSaveData.SoundFXEnable; }
            set { mSaveData.SoundFXEnable = value; }
        }

        public bool VibrateState
        {
            get { return mSaveData.VibrateEnable; }
            set { mSaveData.VibrateEnable = value; }
        }
    }
}
