/*
 * Level settings used at runtime: name, time limit, gravity, starting jumps and saved objects,
 * without the author and description that ExportedLevelData also keeps.
 */
using System; 
using System.Collections.Generic; 
using UnityEngine; 

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    internal class LevelData 
    {
        [SerializeField]
        private string ln = default; 
        public string LevelName => ln; 
        [SerializeField]
        private float lt = default; 
        public float LevelTime => lt; 
        [SerializeField]
        private float g = -9.81f; 
        public float Gravity => g; 
        [SerializeField]
        private int sj = default; 
        public int StartJumps => sj; 
        [SerializeField]
        private List<ObjectSaveData> o = new List<ObjectSaveData>(); 
        public List<ObjectSaveData> Objects => o; 

        /// <summary>
        /// Defaults for a new level: empty name, level time 60, gravity -9.81, no starting jumps
        /// and an empty object list.
        /// </summary>
        public LevelData()
        {
            ln = string.Empty; 
            lt = 60f; 
            g = -9.81f; 
            sj = 0; 
        }
        public LevelData(string levelName, float levelTime, float gravity, int jumpsAmount)
        {
            ln = levelName; 
            lt = levelTime; 
            g = gravity; 
            sj = jumpsAmount; 
        }
        /// <summary>
        /// Author and description are dropped, and Objects takes the same list instance, so adding
        /// to one level's objects changes the other's as well.
        /// </summary>
        public LevelData(ExportedLevelData exportedData)
        {
            ln = exportedData.LevelName; 
            lt = exportedData.LevelTime; 
            o = exportedData.Objects; 
            g = exportedData.Gravity; 
            sj = exportedData.StartJumps; 
        } 
    }
}
