/*
 * Loads a scene by name when Space is pressed, with SceneObject serving as a serializable holder
 * for that name.
 */
using UnityEngine;

public class LoadSceneTester : MonoBehaviour
{
    [SerializeField]
    private SceneObject scene = null;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        }
    }
}

namespace UnityEngine
{
    [System.Serializable]
    public class SceneObject
    {
        [SerializeField]
        private string m_SceneName = string.Empty;

        /// <summary>
        /// Returns the stored name, so the object can be passed anywhere a scene name string is
        /// expected.
        /// </summary>
        public static implicit operator string(SceneObject sceneObject)
        {
            return sceneObject.m_SceneName;
        }
    }
}
