using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The arena as a scene would hold it: two players facing each other, a mask pickup a step from
/// player 0 and the three mask prefabs. Fields are set as the inspector would.
/// </summary>
public class Arena
{
    public const int FramesPerSecond = 60;

    public readonly GameObject[] Players;
    public readonly GameObject Pickup;
    public readonly GameObject AirMask;
    public readonly GameObject FireMask;
    public readonly GameObject SprayMask;

    /// <summary>
    /// With "air", "fire" or "spray" the pickup holds only that mask; otherwise all three.
    /// </summary>
    public Arena(string onlyMask = null)
    {
        Scene.New();
        AirMask = BuildAirMask();
        FireMask = BuildFireMask();
        SprayMask = BuildSprayMask();
        Players = new[]
        {
            BuildPlayer("Player0", new Vector3(0f, 1f, 0f), 0f),
            BuildPlayer("Player1", new Vector3(0f, 1f, 4f), 180f),
        };

        Pickup = new GameObject("Pickup");
        Pickup.transform.position = new Vector3(2f, 1f, 0f);
        GameObject[] masks = { AirMask, FireMask, SprayMask };
        Scene.Set(Pickup.AddComponent<MaskPickup>(), "maskPrefabs",
            masks.Where(m => onlyMask == null || m.name.Equals(onlyMask + "Mask", StringComparison.OrdinalIgnoreCase)).ToArray());
        Pickup.AddComponent<FloatingPickup>();
        Pickup.AddComponent<SphereCollider>().isTrigger = true;
        Pickup.AddComponent<MeshRenderer>();
    }

    public void Wait(float seconds) => Scene.Run((int)Math.Round(seconds * FramesPerSecond), 1f / FramesPerSecond);

    /// <summary>
    /// Puts player 0 at (x, z), facing player 1.
    /// </summary>
    public void Move(float x, float z)
    {
        Transform self = Players[0].transform;
        self.position = new Vector3(x, self.position.y, z);
        Vector3 toOther = Players[1].transform.position - self.position;
        toOther.y = 0f;
        self.rotation = Quaternion.LookRotation(toOther);
    }

    /// <summary>
    /// Each player's health and mask, and the renderers that each player's camera draws.
    /// </summary>
    public string Status()
    {
        var text = new StringBuilder();
        foreach (GameObject player in Players)
        {
            var mask = player.GetComponentInChildren<IMaskAbility>() as Component;
            text.AppendLine($"{player.name}: health {player.GetComponent<PlayerHealth>().CurrentHealth:0.##}, mask {(mask ? mask.name : "none")}");
            text.AppendLine("  camera sees: " + string.Join(", ",
                player.GetComponentInChildren<Camera>().VisibleRenderers().Select(r => $"{r.name} {r.transform.position}")));
        }
        return text.ToString();
    }

    private static GameObject BuildPlayer(string name, Vector3 position, float yaw)
    {
        var player = new GameObject(name);
        player.transform.position = position;
        player.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        player.AddComponent<PlayerInput>().actions = InputActionAsset.FromJson(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions")));
        player.AddComponent<SphereCollider>().radius = 0.6f;
        player.AddComponent<PlayerHealth>();
        player.AddComponent<PlayerMaskController>();

        GameObject model = Child(player, name + "Body", Vector3.zero);
        model.AddComponent<MeshRenderer>();
        PlayerCombat combat = player.AddComponent<PlayerCombat>();
        combat.leftHand = BuildHand(model, "LeftHand", -0.3f);
        combat.rightHand = BuildHand(model, "RightHand", 0.3f);
        Scene.Set(player.AddComponent<FPSLocalHideSelf>(), "modelRoot", model);

        Child(player, "Camera", new Vector3(0f, 0.4f, 0f)).AddComponent<Camera>();
        return player;
    }

    // The hands sit inside the body, a little forward, and reach out of it.
    private static MeleeHand BuildHand(GameObject model, string name, float x)
    {
        GameObject hand = Child(model, name, new Vector3(x, 0.3f, 0.4f));
        SphereCollider reach = hand.AddComponent<SphereCollider>();
        reach.radius = 0.3f;
        reach.isTrigger = true;
        MeleeHand melee = hand.AddComponent<MeleeHand>();
        melee.handAnimator = hand.AddComponent<Animator>();
        return melee;
    }

    private static GameObject BuildAirMask()
    {
        GameObject mask = Scene.Prefab("AirMask");
        AirMaskAbility air = mask.AddComponent<AirMaskAbility>();
        GameObject shot = Shot<Projectile>("AirShot");
        Scene.Set(air, "spreadProjectilePrefab", shot);
        Scene.Set(air, "singleProjectilePrefab", shot);
        return mask;
    }

    private static GameObject BuildFireMask()
    {
        GameObject mask = Scene.Prefab("FireMask");
        FireMaskAbility fire = mask.AddComponent<FireMaskAbility>();
        GameObject fireball = Shot<FireProjectileDamage>("Fireball");
        fireball.AddComponent<Fireball>();
        Scene.Set(fire, "spreadProjectilePrefab", fireball);
        Scene.Set(fire, "wProjectilePrefab", fireball);
        return mask;
    }

    private static GameObject BuildSprayMask()
    {
        GameObject mask = Scene.Prefab("SprayMask");
        // Players' bodies are on the Default layer.
        Scene.Set(mask.AddComponent<SprayMaskAbility>(), "hitLayers", (LayerMask)(1 << LayerMask.NameToLayer("Default")));
        ParticleRangeSync sync = mask.AddComponent<ParticleRangeSync>();
        sync.fastParticles = Child(mask, "FastSpray", Vector3.zero).AddComponent<ParticleSystem>();
        sync.slowParticles = Child(mask, "SlowSpray", Vector3.zero).AddComponent<ParticleSystem>();
        return mask;
    }

    private static GameObject Shot<T>(string name) where T : Projectile, new()
    {
        GameObject shot = Scene.Prefab(name);
        shot.AddComponent<Rigidbody>();
        SphereCollider body = shot.AddComponent<SphereCollider>();
        body.radius = 0.2f;
        body.isTrigger = true;
        shot.AddComponent<MeshRenderer>();
        shot.AddComponent<T>();
        return shot;
    }

    private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }
}
