/*
 * Exception raised by level editor code, carrying only a message.
 */
using System;

namespace Evtenix.QuibleSphere.LevelEditor
{
    internal class LevelEditorException : Exception
    {
        public LevelEditorException(string message) : base(message) { }
    }
}
