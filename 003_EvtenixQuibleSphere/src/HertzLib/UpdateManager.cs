using System.Collections.Generic;

using UnityEngine;

namespace Evtenix.HertzLib
{
    public interface IUpdate
    {
        void GameUpdate();
    }

    public interface IFixedUpdate
    {
        void FixedGameUpdate();
    }

    public interface ILateUpdate
    {
        void LateGameUpdate();
    }

    /// <summary>
    /// Calls every registered object once per Update, FixedUpdate and LateUpdate, in the order they
    /// were added. It starts itself on the first add. Objects may add or remove themselves (or
    /// others) while it runs: one removed during a pass is not called later in that pass, one added
    /// is first called on the next pass.
    /// </summary>
    public static class UpdateManager
    {
        private static readonly List<IUpdate> m_Updates = new List<IUpdate>();
        private static readonly List<IFixedUpdate> m_FixedUpdates = new List<IFixedUpdate>();
        private static readonly List<ILateUpdate> m_LateUpdates = new List<ILateUpdate>();

        private static UpdateRunner m_Runner;

        public static void AddUpdate(IUpdate update) { Add(m_Updates, update); }

        public static void RemoveUpdate(IUpdate update) { m_Updates.Remove(update); }

        public static void AddFixedUpdate(IFixedUpdate update) { Add(m_FixedUpdates, update); }

        public static void RemoveFixedUpdate(IFixedUpdate update) { m_FixedUpdates.Remove(update); }

        public static void AddLateUpdate(ILateUpdate update) { Add(m_LateUpdates, update); }

        public static void RemoveLateUpdate(ILateUpdate update) { m_LateUpdates.Remove(update); }

        private static void Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item))
                return;

            list.Add(item);

            if (!m_Runner)
            {
                GameObject runner = new GameObject("UpdateManager");
                Object.DontDestroyOnLoad(runner);
                m_Runner = runner.AddComponent<UpdateRunner>();
            }
        }

        private static void Run<T>(List<T> list, System.Action<T> call)
        {
            T[] pass = list.ToArray();

            for (int i = 0; i < pass.Length; i++)
            {
                if (!list.Contains(pass[i]))
                    continue;

                // A destroyed component that never removed itself is dropped.
                if (pass[i] is Object unityObject && !unityObject)
                {
                    list.Remove(pass[i]);
                    continue;
                }

                call(pass[i]);
            }
        }

        private class UpdateRunner : MonoBehaviour
        {
            private void Update() { Run(m_Updates, u => u.GameUpdate()); }

            private void FixedUpdate() { Run(m_FixedUpdates, u => u.FixedGameUpdate()); }

            private void LateUpdate() { Run(m_LateUpdates, u => u.LateGameUpdate()); }
        }
    }
}
