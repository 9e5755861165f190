/*
 * Serializable level record holding the name, author, description, time limit, gravity, starting
 * jump count and saved objects, each in a short-named private field behind a read-only property.
 * Unity serializes by field name, so renaming a field such as ln breaks data saved earlier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evtenix.QuibleSphere.Data
{
    [Serializable]
    internal class ExportedLevelData
    {
        [SerializeField]
        private string ln = default;
        public string LevelName => ln;
        [SerializeField]
        private string la = default;
        public string LevelAuthor => la;
        [SerializeField]
        private string ld = default;
        public string LevelDescription => ld;
        [SerializeField]
        private float lt = default;
        public float LevelTime => lt;
        [SerializeField]
        private float g = default;
        public float Gravity => g;
        [SerializeField]
        private int sj = default;
        public int StartJumps => sj;

        [SerializeField]
        private List<ObjectSaveData> o = new List<ObjectSaveData>();
        public List<ObjectSaveData> Objects => o;

        /// <summary>
        /// Takes description before author, unlike the field order; Objects is not set here, so it
        /// starts empty and is filled through the list the property returns.
        /// </summary>
        public ExportedLevelData(string levelName, string levelDescription, string levelAuthor, float levelTime, float gravity, int startJumps)
        {
            ln = levelName;
            la = levelAuthor;
            ld = levelDescription;
            lt = levelTime;
            g = gravity;
            sj = startJumps;
        }
    }
}
