/*
 * Persists registered ISaveData objects in PlayerPrefs, one string per key, in two groups,
 * mandatory and optional, that Load and Save handle separately by flag. Load hands each key's
 * stored text to SetData; Save stores each GetData result as JSON and then flushes PlayerPrefs to
 * disk. DeleteAll wipes every PlayerPrefs key, not only the registered ones, and sets the flag
 * that stops Save.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalraLia
{
    /// <summary>
    /// GetData's result is written as JSON, so SetData later receives that JSON text, or an empty
    /// string when its key was never saved or has been deleted.
    /// </summary>
    public interface ISaveData
    {
        object GetData();
        void SetData(string data);
        void RegisterSaveData();
    }

    public class SaveGameManager : Singleton<SaveGameManager>
    {
        private Dictionary<string, ISaveData> mMandatoryData = new Dictionary<string, ISaveData>();
        private Dictionary<string, ISaveData> mOptionalData = new Dictionary<string, ISaveData>();
        private bool mDeleted;

        public void RegisterMandatoryData(string key, ISaveData data)
        {
            // Indexer assignment, so registering a second object under the same key replaces the
            // first instead of throwing.
            mMandatoryData[key] = data;
        }

        public void RegisterOptionalData(string key, ISaveData data)
        {
            mOptionalData[key] = data;
        }

        public void Load(bool mandatory, bool optional)
        {
            if (mandatory)
            {
                Load(mMandatoryData);
            }
            if (optional)
            {
                Load(mOptionalData);
            }
        }

        public void Save(bool mandatory, bool optional)
        {
            // after DeleteAll the parts still hold the old data: nothing is saved until the game starts again
            if (mDeleted)
            {
                return;
            }
            if (mandatory)
            {
                Save(mMandatoryData);
            }
            if (optional)
            {
                Save(mOptionalData);
            }
            PlayerPrefs.Save();
        }

        public void DeleteAll()
        {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            mDeleted = true;
        }

        private void Load(Dictionary<string, ISaveData> data)
        {
            foreach (var pair in data)
            {
                pair.Value.SetData(PlayerPrefs.GetString(pair.Key, string.Empty));
            }
        }

        private void Save(Dictionary<string, ISaveData> data)
        {
            foreach (var pair in data)
            {
                PlayerPrefs.SetString(pair.Key, JsonUtility.ToJson(pair.Value.GetData()));
            }
        }
    }
}
