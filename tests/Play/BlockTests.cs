/*
 * Plays shipped levels with Play, or a custom level built with PlayCustom and Block, then drives
 * the ball with Run commands. The tests check each block's effect on PlayerStats, its controller
 * and the scene. Visit puts the ball at rest over a block and runs three frames so the block's
 * trigger fires before the test checks. Tests whose block needs longer to act then run more
 * frames.
 */
using Evtenix.QuibleSphere;
using Host;
using UnityEngine;
using Xunit;

namespace Tests.Play {

    /// <summary>
    /// The blocks of the shipped levels doing what their scripts say when the ball reaches them.
    /// </summary>
    public class BlockTests : Tests.Game.GameTestBase {

        /// <summary>
        /// Read on each use, so it gives the stats of the ball in the level loaded now.
        /// </summary>
        private static PlayerStats Player { get { return PlayerStats.Instance; } }

        /// <summary>Puts the ball into the trigger above a block of the level, at rest.</summary>
        private static void Visit(float x, float z) {
            // Height 1.5 is the trigger above the block. Zeroing the velocity keeps the ball from
            // rolling out of the trigger during the three frames.
            Player.transform.position = new Vector3(x, 1.5f, z);
            Player.Controller.Rig.velocity = Vector3.zero;
            Run("frames 3");
        }

        [Fact]
        public void Key_OpensTheDoorAcrossThePath() {
            Play("Locked Door");
            var door = Object.FindObjectOfType<DoorBlock>();
            Assert.True(door.Door.GetComponent<Collider>().enabled);
            // 240 frames of W carry the ball over the key and through the door to the finish, so
            // the end screen must also show.
            Run("hold W", "frames 240");
            Assert.False(door.Door.GetComponent<Collider>().enabled);
            Assert.Contains("EndTimeText", Program.Show());
        }

        [Fact]
        public void Door_ASecondKeyClosesItAgainSoItBlocks() {
            // Both keys carry data whose "o" is 4, the id given to the door block here.
            PlayCustom("Two Keys", Block("spawnpoint", 1, 0, 0), Block("key", 2, 0, 4, "{\"n\":\"Target\",\"o\":4}"),
                Block("key", 3, 2, 4, "{\"n\":\"Target\",\"o\":4}"), Block("door", 4, 0, 8));
            var door = Object.FindObjectOfType<DoorBlock>();
            Visit(0f, 4f);
            Run("frames 30");
            Assert.False(door.Door.GetComponent<Collider>().enabled);
            // The second key reached brings the door back, both shown and solid.
            Visit(2f, 4f);
            Run("frames 30");
            Assert.True(door.Door.gameObject.activeSelf && door.Door.GetComponent<Collider>().enabled);
        }

        [Fact]
        public void Laser_KillsTheBall() {
            Play("Hazards");
            Run("hold W", "frames 120");
            Assert.True(Player.Dead);
        }

        [Fact]
        public void StatusBlocks_ConfuseBlindAndCure() {
            Play("Hazards");
            Visit(-5f, 4f);
            // The check uses more than 4 rather than an exact value, since the timer can run down
            // during Visit's three frames.
            Assert.True(Player.Controller.ConfusionTimer > 4f);
            Visit(-5f, 10f);
            // The blind timer is compared to one decimal place, for the same reason.
            Assert.Equal(3f, Player.Controller.BlindTimer, 1);
            // The cure block is visited last, after both effects are set, so both timers must be
            // zero.
            Visit(-5f, 7f);
            Assert.Equal(0f, Player.Controller.ConfusionTimer);
            Assert.Equal(0f, Player.Controller.BlindTimer);
        }

        [Fact]
        public void Teleport_MovesTheBallToItsExitAndMessagesShowTheirKeys() {
            Play("Hazards");
            Visit(5f, 9f);
            // The check allows 1.5 units of distance from the exit, since the ball can move in the
            // frames after the teleport.
            Assert.True(Vector3.Distance(Player.transform.position, new Vector3(5f, 3.5f, 16f)) < 1.5f);
            Visit(-5f, 13f);
            Assert.Contains("Press Space to jump.", Program.Show());
            // A pad button press makes the gamepad the input in use, so the message swaps the key
            // name for the pad glyph.
            Run("pad button 2 1", "frames 2", "pad button 2 0", "frames 2");
            Assert.Contains("Press <sprite name=\"ActionBottomRow1\"> to jump.", Program.Show());
        }

        [Fact]
        public void MovingBlocks_HammersAndRotatorsTurnAndTheCannonFiresAtTheBall() {
            Play("Hazards");
            Transform hammer = Object.FindObjectOfType<HammerBlock>().transform.Find("Hammer");
            Transform rotator = Object.FindObjectOfType<Rotator>().transform;
            Quaternion hammerBefore = hammer.rotation, rotatorBefore = rotator.rotation;
            // The ball waits at the message block for 300 frames. That is long enough for the
            // hammer and rotator to turn and for a cannon ball to exist.
            Visit(-5f, 13f);
            Run("frames 300");
            Assert.NotEqual(hammerBefore, hammer.rotation);
            Assert.NotEqual(rotatorBefore, rotator.rotation);
            Assert.NotEmpty(Object.FindObjectsOfType<CannonBall>());
        }
    }
}
