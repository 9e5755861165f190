using System.Globalization;
using Evtenix.QuibleSphere;

namespace Host.Game {

    /// <summary>
    /// What the screen shows of a running level: the player's position, the timer, points and
    /// jumps.
    /// </summary>
    internal static class Status {

        public static string Describe() {
            GameController game = GameController.Instance;
            PlayerStats player = PlayerStats.Instance;
            if(player == null) return null;
            UnityEngine.Vector3 p = player.transform.position;
            if(game == null) return string.Format(CultureInfo.InvariantCulture, "Player: ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z);
            return string.Format(CultureInfo.InvariantCulture, "Player: ({0:0.00}, {1:0.00}, {2:0.00}){3}; timer {4:0.00}; points left {5}; jumps {6}; deaths {7}",
                p.x, p.y, p.z, player.Dead ? " dead" : "", (float)game.LevelTimer, (int)game.CurrentPoints, player.JumpsAmount, (int)game.Deaths);
        }
    }
}
