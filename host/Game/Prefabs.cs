/*
 * Builds every prefab in code on first request and caches it, with each cached getter calling
 * Refresh first so a destroyed holder leads to a fresh set. The ObjectList getter is the main
 * path: for each block kind it calls a builder that starts from Prefab or Solid, adds colliders,
 * children and renderers through small helpers, hands component fields to Set by name, and appends
 * editor variables with Variable. Every renderer shares one blank material, and the layer
 * constants decide what lasers and cannon sights can hit. The order of the list fixes each block's
 * index.
 */
using System;
using System.Collections.Generic;
using Evtenix.QuibleSphere;
using Evtenix.QuibleSphere.LevelEditor;
using UnityEngine;
using static Host.Game.Wiring;

namespace Host.Game {

    /// <summary>
    /// The game's prefabs, built in code: the player, the camera rig and one per block kind of the
    /// object list. They live under an inactive holder that survives scene loads, so they neither
    /// wake nor show; Instantiate copies them into the scene. Meshes, materials and sounds are
    /// blank placeholders.
    /// </summary>
    internal static class Prefabs {

        /// <summary>
        /// Masks are built by shifting 1 by these numbers: Ground with Default gives 1 &lt;&lt; 8 |
        /// 1 &lt;&lt; 0 = 257, Bridge gives 1 &lt;&lt; 9 = 512. Objects on IgnoreRaycastLayer (2),
        /// such as the player and pickups, fall outside both.
        /// </summary>
        public const int DefaultLayer = 0, IgnoreRaycastLayer = 2, GroundLayer = 8, BridgeLayer = 9, GridLayer = 10;

        private static GameObject s_Holder;
        private static Material s_Material, s_ColorBlindMaterial;

        /// <summary>
        /// After the engine has quit (all objects destroyed), the prefabs are built anew.
        /// </summary>
        private static void Refresh() {
            // ReferenceEquals catches a holder never built, and the bool test, Unity's alive
            // check, catches a live one; only a holder destroyed while this reference remains gets
            // past both, and then the cached prefabs are dropped too. The materials are not
            // cleared here, but their getters test with ==, which also treats a destroyed material
            // as null.
            if(ReferenceEquals(s_Holder, null) || s_Holder) return;
            s_Holder = null;
            s_ObjectList = null;
            s_Player = null;
            s_CannonBall = null;
        }

        public static Transform Holder {
            get {
                Refresh();
                if(s_Holder == null) {
                    s_Holder = new GameObject("Prefabs");
                    // Only the holder is inactive; each prefab keeps activeSelf true, so a copy
                    // instantiated outside the holder comes out active.
                    s_Holder.SetActive(false);
                    UnityEngine.Object.DontDestroyOnLoad(s_Holder);
                }
                return s_Holder.transform;
            }
        }

        public static Material BlankMaterial {
            get {
                // Shared by every renderer the helpers make, so a change to it shows on every
                // placeholder at once.
                if(s_Material == null) s_Material = new Material(Shader.Find("Standard")) { name = "Blank" };
                return s_Material;
            }
        }

        /// <summary>What a pickup shows in colour-blind mode (a blank placeholder too).</summary>
        public static Material ColorBlindMaterial {
            get {
                if(s_ColorBlindMaterial == null) s_ColorBlindMaterial = new Material(Shader.Find("Standard")) { name = "Colour Blind" };
                return s_ColorBlindMaterial;
            }
        }

        private static GameObject Prefab(string name) {
            return Wiring.Object(name, Holder);
        }

        private static T Renderer<T>(GameObject go) where T : Renderer {
            T renderer = go.AddComponent<T>();
            // sharedMaterial assigns the one blank material without making a copy per renderer.
            renderer.sharedMaterial = BlankMaterial;
            return renderer;
        }

        private static BoxCollider Box(GameObject go, bool trigger = false, Vector3? size = null, Vector3? center = null) {
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = trigger;
            // A null size or center keeps the BoxCollider default, a unit cube centred on the
            // object.
            if(size.HasValue) box.size = size.Value;
            if(center.HasValue) box.center = center.Value;
            return box;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition, string tag = null) {
            GameObject child = Wiring.Object(name, parent.transform);
            child.transform.localPosition = localPosition;
            if(tag != null) child.tag = tag;
            return child;
        }

        private static ParticleSystem Particles(GameObject parent, string name) {
            GameObject child = Child(parent, name, Vector3.zero);
            var particles = child.AddComponent<ParticleSystem>();
            Renderer<ParticleSystemRenderer>(child);
            return particles;
        }

        /// <summary>A cube of ground: solid, on the ground layer.</summary>
        private static GameObject Solid(string name) {
            GameObject go = Prefab(name);
            go.layer = GroundLayer;
            Renderer<MeshRenderer>(go);
            // The default unit box spans half a unit each way from the pivot, so a block's top is
            // at +0.5; later heights are measured from this.
            Box(go);
            // Added here so Variable finds an ObjectVariables to extend instead of adding one.
            go.AddComponent<ObjectVariables>();
            return go;
        }

        #region Variables

        /// <summary>
        /// Maps each field struct to the name of its array on ObjectVariables; a TField not listed
        /// makes Variable throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, string> s_FieldArrays = new Dictionary<Type, string> {
            { typeof(ObjectVariables.FloatField), "m_FloatFields" }, { typeof(ObjectVariables.Vector3Field), "m_Vector3Fields" },
            { typeof(ObjectVariables.ObjectField), "m_ObjectFields" }, { typeof(ObjectVariables.ColorField), "m_ColorFields" },
            { typeof(ObjectVariables.ToggleField), "m_ToggleFields" }, { typeof(ObjectVariables.StringField), "m_StringFields" },
        };

        /// <summary>
        /// Adds an editable variable of the block: a float, Vector3, object id, colour, bool or
        /// string field with its default.
        /// </summary>
        private static void Variable<TField>(GameObject go, string name, object value, string typeName = null) where TField : struct {
            ObjectVariables vars = go.GetComponent<ObjectVariables>() ?? go.AddComponent<ObjectVariables>();
            // Held boxed as object so that each Set changes this one box; passing a TField value
            // to Set would box a new copy each time and the changes would be lost before the cast
            // back below.
            object field = new TField();
            Set(field, "m_Name", name);
            Set(field, "m_Value", value);
            if(typeName != null) Set(field, "m_TypeName", typeName);
            string arrayName = s_FieldArrays[typeof(TField)];
            // The array is replaced by one a slot longer: with two fields already, the new one
            // goes at index 2 of three slots, so fields keep the order of the Variable calls.
            var old = (TField[])Get(vars, arrayName);
            var fields = new TField[old.Length + 1];
            old.CopyTo(fields, 0);
            fields[old.Length] = (TField)field;
            Set(vars, arrayName, fields);
        }

        #endregion

        private static ObjectList s_ObjectList;

        /// <summary>
        /// Every block kind the editor offers and the levels name, with its prefab.
        /// </summary>
        public static ObjectList ObjectList {
            get {
                Refresh();
                // Built on first access; every prefab of the list is made in this one pass, under
                // the holder.
                if(s_ObjectList != null) return s_ObjectList;
                var objects = new List<ObjectData>();
                Action<string, string, bool, GameObject> add = (id, name, hidden, prefab) => {
                    var data = new ObjectData();
                    Set(data, "m_ID", id);
                    Set(data, "m_ObjectName", name);
                    Set(data, "m_Hidden", hidden);
                    Set(data, "m_Prefab", prefab);
                    objects.Add(data);
                };
                // The order of these calls is each block's index in the array. LevelEditorItemBox
                // skips the hidden entries (Blank Block and Bridge) but still reports this index,
                // so the Point Block's button reports 4; inserting or moving an entry shifts every
                // index after it.
                add("block", "Ground Block", false, Solid("Ground Block"));
                add("blank_block", "Blank Block", true, Solid("Blank Block"));
                add("spawnpoint", "Spawnpoint Block", false, Spawnpoint());
                add("finish", "Finish Block", false, Finish());
                add("point", "Point Block", false, Pickup<PointBlock>("Point Block", "Point"));
                add("jump", "Jump Block", false, Jump());
                add("key", "Key Block", false, Key());
                add("door", "Door Block", false, Door());
                add("checkpoint", "Checkpoint Block", false, Checkpoint());
                add("death_grid", "Death Grid", false, DeathGrid());
                add("teleport", "Teleport Block", false, Teleport());
                add("teleport_exit", "Teleport Exit", false, TeleportExit());
                add("hammer", "Hammer Block", false, Hammer());
                add("laser_pillar", "Laser Pillar", false, LaserPillar());
                add("bridge_laser", "Bridge Laser", false, BridgeLaser());
                add("cannon", "Cannon", false, Cannon());
                add("confuse", "Confuse Block", false, Effect<ConfuseBlock>("Confuse Block", true));
                add("blindness", "Blindness Block", false, Effect<BlindnessBlock>("Blindness Block", true));
                add("cure", "Cure Block", false, Effect<CureBlock>("Cure Block", false));
                add("message", "Message Trigger", false, Message());
                add("rotator", "Rotating Block", false, Rotating());
                add("bridge", "Bridge", true, Bridge());
                s_ObjectList = ScriptableObject.CreateInstance<ObjectList>();
                s_ObjectList.name = "ObjectList";
                Set(s_ObjectList, "m_Objects", objects.ToArray());
                return s_ObjectList;
            }
        }

        /// <summary>
        /// A pillar three units high with its foot at the object's position: the player appears
        /// resting on top of it (SpawnpointBlock puts the spawn 3.5 units up).
        /// </summary>
        private static GameObject Spawnpoint() {
            GameObject go = Solid("Spawnpoint Block");
            BoxCollider box = go.GetComponent<BoxCollider>();
            // The default cube becomes a 1 by 3 by 1 box centred 1.5 up, spanning 0 to 3 above the
            // pivot; the spawn child at 3.5 is half a unit above that top, the default
            // SphereCollider radius the player is given.
            box.center = new Vector3(0f, 1.5f, 0f);
            box.size = new Vector3(1f, 3f, 1f);
            go.AddComponent<SpawnpointBlock>();
            Set(go.GetComponent<SpawnpointBlock>(), "m_Spawnpoint", Child(go, "Spawnpoint", new Vector3(0f, 3.5f, 0f), "Respawn").transform);
            Variable<ObjectVariables.FloatField>(go, "Start Rotation", 0f);
            return go;
        }

        private static GameObject Finish() {
            // Built from Prefab, not Solid: no ground layer and no solid box, only a trigger 1 by
            // 2 by 1 centred 1 up, spanning 0 to 2 above the pivot, so the ObjectVariables is
            // added by hand.
            GameObject go = Prefab("Finish Block");
            go.tag = "Finish";
            Renderer<MeshRenderer>(go);
            Box(go, true, new Vector3(1f, 2f, 1f), new Vector3(0f, 1f, 0f));
            go.AddComponent<ObjectVariables>();
            go.AddComponent<FinishBlock>();
            return go;
        }

        /// <summary>A block with a pickup floating above it, a trigger with the pickup's tag.</summary>
        private static GameObject Pickup<T>(string name, string tag) where T : PickupBlock {
            GameObject go = Solid(name);
            // The pickup hangs 1.5 up, one unit above the block's top at 0.5.
            GameObject point = Child(go, "Point", new Vector3(0f, 1.5f, 0f), tag);
            // On layer 2 it lies outside the 257 mask that lasers and cannon sights use, so beams
            // pass through pickups.
            point.layer = IgnoreRaycastLayer;
            point.AddComponent<SphereCollider>().isTrigger = true;
            var switcher = point.AddComponent<ColorBlindSwitcher>();
            Set(switcher, "m_TargetBlock", Renderer<MeshRenderer>(point));
            Set(switcher, "m_ColorBlindMaterial", ColorBlindMaterial);
            // The block component sits on the root and reaches the pickup only through m_Point.
            Set(go.AddComponent<T>(), "m_Point", point.transform);
            return go;
        }

        private static GameObject Jump() {
            GameObject go = Pickup<JumpBlock>("Jump Block", "Jump");
            Variable<ObjectVariables.FloatField>(go, "Jumps Amount", 1f);
            return go;
        }

        private static GameObject Key() {
            GameObject go = Pickup<KeyBlock>("Key Block", "Key");
            Set(go.GetComponent<KeyBlock>(), "m_KeyParticles", Particles(go, "Key Particles"));
            Variable<ObjectVariables.ObjectField>(go, "Target", -1, "Toggleable");
            return go;
        }

        private static GameObject Door() {
            GameObject go = Solid("Door Block");
            GameObject door = Child(go, "Door", new Vector3(0f, 1.5f, 0f));
            // The child's default unit box is scaled to 1 by 2 by 1; centred 1.5 up it spans 0.5
            // to 2.5, standing on the block's top.
            door.transform.localScale = new Vector3(1f, 2f, 1f);
            Renderer<MeshRenderer>(door);
            Box(door);
            Set(go.AddComponent<DoorBlock>(), "m_Door", door.transform);
            Variable<ObjectVariables.ColorField>(go, "Door Color", Color.white);
            return go;
        }

        private static GameObject Checkpoint() {
            GameObject go = Solid("Checkpoint Block");
            // A second, trigger box over the solid one: 1 by 2 by 1 centred 1.5 up spans 0.5 to
            // 2.5, the two units above the block's top. Teleport and effect blocks use the same
            // box.
            Box(go, true, new Vector3(1f, 2f, 1f), new Vector3(0f, 1.5f, 0f));
            go.AddComponent<AudioSource>();
            Set(go.AddComponent<CheckpointBlock>(), "m_Particles", Particles(go, "Checkpoint Particles"));
            return go;
        }

        private static GameObject Teleport() {
            GameObject go = Solid("Teleport Block");
            Box(go, true, new Vector3(1f, 2f, 1f), new Vector3(0f, 1.5f, 0f));
            go.AddComponent<AudioSource>();
            Set(go.AddComponent<TeleportBlock>(), "m_Particles", Particles(go, "Teleport Particles"));
            Variable<ObjectVariables.ColorField>(go, "Color", Color.white);
            Variable<ObjectVariables.ObjectField>(go, "Exit", -1, "TeleportExit");
            Variable<ObjectVariables.ToggleField>(go, "Start Enabled", true);
            return go;
        }

        private static GameObject TeleportExit() {
            GameObject go = Solid("Teleport Exit");
            Set(go.AddComponent<TeleportExit>(), "m_Particles", Particles(go, "Exit Particles"));
            Variable<ObjectVariables.FloatField>(go, "Camera Rotation", 0f);
            return go;
        }

        private static GameObject Hammer() {
            GameObject go = Solid("Hammer Block");
            GameObject hammer = Child(go, "Hammer", new Vector3(0f, 1.5f, 0f));
            var body = hammer.AddComponent<Rigidbody>();
            // Kinematic and without gravity, so forces and collisions do not move it.
            body.isKinematic = true;
            body.useGravity = false;
            // The arm's unit box, scaled to 0.5 by 0.5 by 3 and centred 1.5 forward, spans 0 to 3
            // along the hammer's forward axis, so turning the hammer sweeps it round the pivot.
            GameObject arm = Child(hammer, "Arm", new Vector3(0f, 0f, 1.5f));
            arm.transform.localScale = new Vector3(0.5f, 0.5f, 3f);
            Renderer<MeshRenderer>(arm);
            Box(arm);
            Set(go.AddComponent<HammerBlock>(), "m_Hammer", body);
            Variable<ObjectVariables.ToggleField>(go, "Start Enabled", true);
            Variable<ObjectVariables.FloatField>(go, "Rotate Speed", 90f);
            Variable<ObjectVariables.FloatField>(go, "Start Offset", 0f);
            return go;
        }

        /// <summary>
        /// A laser beam: its trigger, tagged Laser, runs along its forward axis and is stretched to
        /// what the beam hits.
        /// </summary>
        private static Laser Beam(GameObject parent, string name, Vector3 localPosition, Vector3 localEuler) {
            GameObject beam = Child(parent, name, localPosition);
            beam.transform.localEulerAngles = localEuler;
            var laser = beam.AddComponent<Laser>();
            // The beam stops on ground blocks and default-layer objects (mask 257) and passes
            // through anything on layer 2.
            Set(laser, "m_HitLayer", (LayerMask)(1 << GroundLayer | 1 << DefaultLayer));
            GameObject ray = Child(beam, "Ray", Vector3.zero, "Laser");
            ray.layer = IgnoreRaycastLayer;
            // The box 0.2 by 0.2 by 1 centred at z 0.5 spans z 0 to 1, so a z scale of d on the
            // ray makes it span 0 to d from the beam's origin.
            Box(ray, true, new Vector3(0.2f, 0.2f, 1f), new Vector3(0f, 0f, 0.5f));
            Renderer<LineRenderer>(ray);
            Set(laser, "m_HitParticles", Particles(beam, "Hit Particles"));
            return laser;
        }

        private static GameObject LaserPillar() {
            GameObject go = Solid("Laser Pillar");
            GameObject pillar = Child(go, "Pillar", new Vector3(0f, 1.5f, 0f));
            Beam(pillar, "Laser 1", Vector3.zero, Vector3.zero);
            // Two beams from one point, the second turned 180 degrees, so the pillar fires both
            // ways along one line.
            Beam(pillar, "Laser 2", Vector3.zero, new Vector3(0f, 180f, 0f));
            Set(go.AddComponent<LaserPillar>(), "m_Pillar", pillar.transform);
            Variable<ObjectVariables.FloatField>(go, "Rotate Speed", 45f);
            Variable<ObjectVariables.FloatField>(go, "Start Offset", 0f);
            Variable<ObjectVariables.FloatField>(go, "Max Distance", 10f);
            return go;
        }

        private static GameObject BridgeLaser() {
            GameObject go = Solid("Bridge Laser");
            GameObject children = Child(go, "Lasers", new Vector3(0f, 1.5f, 0f));
            Beam(children, "Laser", Vector3.zero, Vector3.zero);
            var laser = go.AddComponent<BridgeLaser>();
            Set(laser, "m_ChildObjects", children.transform);
            // Bridge layer only, 1 << 9 = 512, the layer the Bridge prefab is put on.
            Set(laser, "m_BridgeLayer", (LayerMask)(1 << BridgeLayer));
            Variable<ObjectVariables.FloatField>(go, "Bob Speed", 1f);
            Variable<ObjectVariables.FloatField>(go, "Position Offset", 0f);
            Variable<ObjectVariables.FloatField>(go, "Start Offset", 0f);
            return go;
        }

        /// <summary>
        /// A cannon: its range is a trigger sphere; it turns its barrel, aims a laser sight, fires
        /// cannon balls, and breaks into gibs.
        /// </summary>
        private static GameObject Cannon() {
            GameObject go = Solid("Cannon");
            // The trigger sphere shares the object with Solid's box, so the cannon is both a solid
            // block and a range check.
            var range = go.AddComponent<SphereCollider>();
            range.isTrigger = true;
            // Radius 10, the same as the Range variable's default below.
            range.radius = 10f;
            go.AddComponent<AudioSource>();
            GameObject rotator = Child(go, "Rotator", new Vector3(0f, 1f, 0f));
            GameObject shoot = Child(rotator, "Shoot Position", new Vector3(0f, 0.5f, 1f));
            GameObject sight = Child(rotator, "Laser Sight", new Vector3(0f, 0.5f, 0.5f));
            for(int i = 0; i < 3; i++) {
                // Three gibs side by side at x -1, 0 and 1, half a unit above the rotator.
                GameObject gib = Child(rotator, "Gib " + i, new Vector3(i - 1f, 0.5f, 0f));
                gib.AddComponent<Rigidbody>();
                Renderer<MeshRenderer>(gib);
                gib.AddComponent<CannonGib>();
            }
            var cannon = go.AddComponent<Cannon>();
            Set(cannon, "m_Rotator", rotator.transform);
            Set(cannon, "m_ShootPosition", shoot.transform);
            Set(cannon, "m_LaserSight", Renderer<LineRenderer>(sight));
            Set(cannon, "m_ShootParticles", Particles(shoot, "Shoot Particles"));
            Set(cannon, "m_LaserSightMask", (LayerMask)(1 << GroundLayer | 1 << DefaultLayer));
            Variable<ObjectVariables.FloatField>(go, "Range", 10f);
            return go;
        }

        private static CannonBall s_CannonBall;

        /// <summary>The ball a cannon fires, kept in the cannon ball pool.</summary>
        public static CannonBall CannonBallPrefab {
            get {
                Refresh();
                if(s_CannonBall != null) return s_CannonBall;
                GameObject go = Prefab("Cannon Ball");
                // Gravity off, so a fired ball does not fall.
                go.AddComponent<Rigidbody>().useGravity = false;
                go.AddComponent<SphereCollider>().radius = 0.3f;
                Renderer<TrailRenderer>(go);
                Renderer<MeshRenderer>(Child(go, "Ball", Vector3.zero));
                return s_CannonBall = go.AddComponent<CannonBall>();
            }
        }

        /// <summary>A trigger block that puts a status effect on the player, or takes them off.</summary>
        private static GameObject Effect<T>(string name, bool timed) where T : MonoBehaviour {
            GameObject go = Solid(name);
            Box(go, true, new Vector3(1f, 2f, 1f), new Vector3(0f, 1.5f, 0f));
            go.AddComponent<T>();
            // Only timed effects get Duration (5) and Lasts Forever; the Cure Block is built with
            // timed false and has neither.
            if(timed) {
                Variable<ObjectVariables.FloatField>(go, "Duration", 5f);
                Variable<ObjectVariables.ToggleField>(go, "Lasts Forever", false);
            }
            return go;
        }

        private static GameObject Message() {
            GameObject go = Prefab("Message Trigger");
            // Not Solid: no renderer and no solid box, only a trigger spanning 0 to 2 above the
            // pivot, on layer 2 so laser and sight masks ignore it.
            go.layer = IgnoreRaycastLayer;
            Box(go, true, new Vector3(1f, 2f, 1f), new Vector3(0f, 1f, 0f));
            go.AddComponent<ObjectVariables>();
            go.AddComponent<MessageTrigger>();
            Variable<ObjectVariables.StringField>(go, "Message", "");
            return go;
        }

        private static GameObject Rotating() {
            GameObject go = Solid("Rotating Block");
            go.AddComponent<Rotator>();
            Variable<ObjectVariables.FloatField>(go, "Rotate Speed", 45f);
            return go;
        }

        private static GameObject Bridge() {
            GameObject go = Solid("Bridge");
            // Solid put it on the ground layer; moving it to layer 9 takes it out of the 257 mask
            // and into the Bridge Laser's 512 mask.
            go.layer = BridgeLayer;
            go.AddComponent<Bridge>();
            Variable<ObjectVariables.Vector3Field>(go, "Point 1", Vector3.zero);
            Variable<ObjectVariables.Vector3Field>(go, "Point 2", Vector3.zero);
            return go;
        }

        private static GameObject DeathGrid() {
            GameObject go = Solid("Death Grid");
            // A solid ground block that differs from the Ground Block only by the DeathGrid tag.
            go.tag = "DeathGrid";
            return go;
        }

        private static PlayerStats s_Player;

        public static PlayerStats PlayerPrefab {
            get {
                Refresh();
                // Refresh runs first, so after a destroyed holder the player is rebuilt;
                // GameAssets.ChallengeSettings is the same instance LevelSettings carries.
                return s_Player ?? (s_Player = Player(GameAssets.ChallengeSettings));
            }
        }

        /// <summary>
        /// The ball: a sphere body tagged Player with its sounds and trail.
        /// </summary>
        private static PlayerStats Player(ChallengeSettings challengeSettings) {
            GameObject go = Prefab("Player");
            go.tag = "Player";
            // Layer 2 keeps the ball out of the 257 masks, so lasers and cannon sights look past
            // it.
            go.layer = IgnoreRaycastLayer;
            var body = go.AddComponent<Rigidbody>();
            body.drag = 0.5f;
            // Default radius 0.5, the gap the spawnpoint leaves above its pillar.
            go.AddComponent<SphereCollider>();
            Renderer<TrailRenderer>(go);
            Renderer<MeshRenderer>(Child(go, "Ball", Vector3.zero));
            var controller = go.AddComponent<PlayerController>();
            // Each sound gets its own child AudioSource, handed to the controller or the stats by
            // field name.
            Set(controller, "m_JumpSource", Child(go, "Jump Sound", Vector3.zero).AddComponent<AudioSource>());
            var stats = go.AddComponent<PlayerStats>();
            Set(stats, "m_ChallengeSettings", challengeSettings);
            Set(stats, "m_DieSoundSource", Child(go, "Die Sound", Vector3.zero).AddComponent<AudioSource>());
            Set(stats, "m_RespawnSoundSource", Child(go, "Respawn Sound", Vector3.zero).AddComponent<AudioSource>());
            Set(stats, "m_PointSoundSource", Child(go, "Point Sound", Vector3.zero).AddComponent<AudioSource>());
            return stats;
        }

        /// <summary>
        /// The camera rig: the controller on a pivot, its camera behind and above, tagged
        /// MainCamera.
        /// </summary>
        public static CameraController CameraRig(Transform parent, bool mainMenu) {
            // Without a parent the rig is a prefab under the inactive holder; with one it is built
            // straight into that parent. It is not cached: each call builds a new rig.
            GameObject go = parent == null ? Prefab("Camera Rig") : Wiring.Object("Camera Rig", parent);
            GameObject cameraObject = Child(go, "Main Camera", new Vector3(0f, 6f, -8f), "MainCamera");
            // From 6 up and 8 back the pivot lies atan(6/8), about 36.9 degrees, below level, so
            // with this 30-degree pitch it sits about 7 degrees below the view's centre.
            cameraObject.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            var controller = go.AddComponent<CameraController>();
            Set(controller, "m_ChildCamera", cameraObject.AddComponent<Camera>());
            Set(controller, "m_IsMainMenu", mainMenu);
            return controller;
        }
    }
}
