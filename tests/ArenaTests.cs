/*
 * Plays each scenario in a simulated arena and checks what results: each test starts from a fresh
 * Arena, replaces it through TakeMask when a mask is needed, drives player 0 with Move, Wait and
 * input actions that are pressed and released, then asserts on health, components, what each
 * camera sees and what was printed. The helpers read player 0 from whatever arena the field holds
 * at that moment. Log swaps the console writer to capture output, and Origin and AboutView turn a
 * shot's velocity back into where it spawned and which way it flew.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The scene is shared by the whole program, as in the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job of JOBS.md played in the example's arena through frames and button presses, then the
/// rules that the jobs rest on.
/// </summary>
public class ArenaTests
{
    /// <summary>
    /// One simulation step. Tests wait exactly this long to catch shots on the frame they spawn,
    /// and Origin steps a shot back by one frame of its velocity.
    /// </summary>
    private const float Frame = 1f / Arena.FramesPerSecond;
    /// <summary>
    /// xUnit makes a new class instance per test, so each test begins with its own maskless arena.
    /// </summary>
    private Arena arena = new Arena();

    /// <summary>
    /// These are recomputed on each read, so they follow the field after TakeMask or a test assigns
    /// a new arena.
    /// </summary>
    private GameObject P0 => arena.Players[0];
    private PlayerCombat Hands => P0.GetComponent<PlayerCombat>();
    private bool HasMask => P0.GetComponent<PlayerMaskController>().HasMask;

    private float Health(GameObject player) => player.GetComponent<PlayerHealth>().CurrentHealth;
    private InputAction Action(string name) => P0.GetComponent<PlayerInput>().actions[name];

    /// <summary>
    /// Matches renderers by exact name; spawned shots carry Unity's "(Clone)" suffix, so callers
    /// pass names such as "AirShot(Clone)".
    /// </summary>
    private Renderer[] Seen(string name, int byPlayer = 0) =>
        arena.Players[byPlayer].GetComponentInChildren<Camera>().VisibleRenderers().Where(r => r.name == name).ToArray();

    // Player 0 walks into the pickup, then back, and waits until a shot is ready.
    private void TakeMask(string mask)
    {
        // Discards the current arena. Moving for 0.1 s reaches the pickup; stopping and waiting
        // 0.2 s lets the equip settle before any firing.
        arena = new Arena(mask);
        arena.Move(2f, 0f);
        arena.Wait(0.1f);
        arena.Move(0f, 0f);
        arena.Wait(0.2f);
    }

    // Player 0 turns away from player 1, so that the screen centre is over nothing and shots fly
    // along the view.
    private void FaceAway() => P0.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

    // A direction's yaw and pitch, in degrees, about player 0's view.
    private (float yaw, float pitch) AboutView(Vector3 direction)
    {
        // The inverse rotation puts the direction in player 0's local frame. Yaw is atan2(x, z),
        // positive to the right, and pitch negates asin(y), so up is negative; local (1, 0, 1)
        // gives yaw 45 and pitch 0.
        Vector3 local = Quaternion.Inverse(P0.transform.rotation) * direction.normalized;
        return (MathF.Atan2(local.x, local.z) * 180f / MathF.PI, -MathF.Asin(local.y) * 180f / MathF.PI);
    }

    // Player 0 takes the air mask, turns away and holds Fire for the given time; the log meanwhile.
    private string HoldAirFire(float seconds)
    {
        TakeMask("air");
        FaceAway();
        // Only output printed while Fire is held ends up in the returned string.
        return Log(() =>
        {
            Action("Fire").Press();
            arena.Wait(seconds);
        });
    }

    private static Vector3 Velocity(Renderer shot) => shot.GetComponent<Rigidbody>().linearVelocity;
    /// <summary>
    /// Valid only for a shot seen one frame after it spawned and moving at constant velocity;
    /// otherwise the back-step misses the hand.
    /// </summary>
    private static Vector3 Origin(Renderer shot) => shot.transform.position - Velocity(shot) * Frame;

    private static string Log(Action play)
    {
        // The writer is restored in finally so that a failing assertion inside play cannot leave
        // later tests writing into this log.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            play();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void TakeMask_EquipsItAndHidesThePickupForRespawnTime()
    {
        TakeMask("air");
        Renderer pickup = arena.Pickup.GetComponent<Renderer>();

        Assert.True(HasMask);
        Assert.NotNull(P0.GetComponentInChildren<AirMaskAbility>());
        Assert.False(pickup.enabled);
        Assert.False(arena.Pickup.GetComponent<Collider>().enabled);
        // Counting the time TakeMask spent, the pickup must still be hidden after this wait and
        // shown 0.2 s later, which pins the respawn between the two.
        arena.Wait(4.6f);
        Assert.False(pickup.enabled);
        arena.Wait(0.2f);
        Assert.True(pickup.enabled);
        Assert.True(arena.Pickup.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void Pickup_LeftAsItIsByAPlayerWithAMaskOrWhenEmpty()
    {
        TakeMask("fire");
        var mask = P0.GetComponentInChildren<FireMaskAbility>();
        // Standing on the pickup for 5 s with a mask already worn neither swaps the mask nor takes
        // the respawned pickup.
        arena.Move(2f, 0f);
        arena.Wait(5f);
        Assert.Same(mask, P0.GetComponentInChildren<IMaskAbility>());
        Assert.True(arena.Pickup.GetComponent<Renderer>().enabled);

        arena = new Arena();
        // With the pickup's prefab list emptied, touching it equips nothing and the pickup stays
        // shown.
        Scene.Set(arena.Pickup.GetComponent<MaskPickup>(), "maskPrefabs", new GameObject[0]);
        arena.Move(2f, 0f);
        arena.Wait(0.1f);
        Assert.False(HasMask);
        Assert.True(arena.Pickup.GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void FloatingPickup_BobsAndSpins()
    {
        arena.Wait(0.5f);

        // The expected height is about 1.2104 (1 + 0.8415 × 0.25), checked to three decimals; the
        // spin after half a second is checked to whole degrees.
        Assert.Equal(1f + MathF.Sin(1f) * 0.25f, arena.Pickup.transform.localPosition.y, 3);
        Assert.Equal(45f, Vector3.Angle(arena.Pickup.transform.forward, Vector3.forward), 0);
    }

    [Fact]
    public void AirMask_FiresAFanFromTheLeftHandAndOneShotFromTheRight()
    {
        string log = HoldAirFire(Frame);
        Renderer[] fan = Seen("AirShot(Clone)");
        // Rounded yaws are sorted so that spawn order does not matter: a volley is three shots at
        // −15, 0 and 15 degrees.
        Assert.Equal(new[] { -15f, 0f, 15f }, fan.Select(s => MathF.Round(AboutView(Velocity(s)).yaw)).OrderBy(y => y));
        Assert.All(fan, s => Assert.True(Vector3.Distance(Origin(s), Hands.leftHand.transform.position) < 0.01f));
        // One volley costs 5 of 100 ammo.
        Assert.Contains("[AIR MASK] Player0 | Ammo: 95/100", log);

        Action("Fire").Release();
        arena.Wait(0.2f);
        Action("AltFire").Press();
        arena.Wait(Frame);
        // Except removes the fan, and Single fails unless exactly one new shot remains.
        Renderer single = Seen("AirShot(Clone)").Except(fan).Single();
        Assert.True(Vector3.Distance(Origin(single), Hands.rightHand.transform.position) < 0.01f);
        // 100 − 5 for the volley − 5 for the single shot leaves 90, so 0.9.
        Assert.Equal(0.9f, P0.GetComponentInChildren<AirMaskAbility>().AmmoNormalized, 3);
        // Shots that miss go away after their lifetime.
        Action("AltFire").Release();
        // Every shot, fan and single alike, is gone 3.1 s after release.
        arena.Wait(3.1f);
        Assert.Empty(Seen("AirShot(Clone)"));
    }

    [Fact]
    public void AirMask_DestroyedAfterItsLastVolley_ThenAnotherCanBeTaken()
    {
        string log = HoldAirFire(4.5f);
        // The split count minus one is the number of volley lines: 20 volleys × 5 empties 100 ammo
        // within 4.5 s, after which the mask is removed.
        Assert.Equal(20, log.Split("[AIR MASK]").Length - 1);
        Assert.Contains("Ammo: 0/100", log);
        Assert.False(HasMask);

        Action("Fire").Release();
        // By now the pickup has respawned and the player is maskless, so walking in equips a new
        // one.
        arena.Move(2f, 0f);
        arena.Wait(0.7f);
        Assert.True(HasMask);
    }

    [Fact]
    public void FireMask_PelletsWithinTheConeGoneAfterTheirLifetime()
    {
        TakeMask("fire");
        FaceAway();

        Action("Fire").Press();
        arena.Wait(Frame);
        Action("Fire").Release();
        Renderer[] pellets = Seen("Fireball(Clone)");
        Assert.Equal(12, pellets.Length);
        // The 0.01 slack absorbs float error for pellets right at the 15-degree edge of the cone.
        Assert.All(pellets.Select(p => AboutView(Velocity(p))), a => Assert.True(Math.Abs(a.yaw) <= 15.01f && Math.Abs(a.pitch) <= 15.01f));

        // Pellets still exist just under 2 s after spawning and are gone by 2 s.
        arena.Wait(1.9f);
        Assert.Equal(12, Seen("Fireball(Clone)").Length);
        arena.Wait(0.1f);
        Assert.Empty(Seen("Fireball(Clone)"));

        // Disabled, the mask no longer answers the button.
        P0.GetComponentInChildren<FireMaskAbility>().Disable();
        Action("Fire").Press();
        arena.Wait(0.3f);
        Assert.Empty(Seen("Fireball(Clone)"));
    }

    [Fact]
    public void FireMask_WArcEvenlySpreadAndShort_DestroyedWhenEmpty()
    {
        TakeMask("fire");
        FaceAway();

        Action("AltFire").Press();
        arena.Wait(Frame);
        Renderer[] arc = Seen("Fireball(Clone)");
        // Five shots spaced 11.25 degrees apart across ±22.5, compared to two decimals, each
        // moving at speed 10.
        Assert.Equal(new[] { -22.5f, -11.25f, 0f, 11.25f, 22.5f }, arc.Select(s => MathF.Round(AboutView(Velocity(s)).yaw, 2)).OrderBy(y => y));
        Assert.All(arc, s => Assert.Equal(10f, Velocity(s).magnitude, 3));
        Action("AltFire").Release();
        // Arc shots outlive 0.9 s but not 1.1 s, shorter than the pellets.
        arena.Wait(0.9f);
        Assert.Equal(5, Seen("Fireball(Clone)").Length);
        arena.Wait(0.2f);
        Assert.Empty(Seen("Fireball(Clone)"));

        // Holding Fire for 4 s drains the fire mask, which then removes itself.
        Action("Fire").Press();
        arena.Wait(4f);
        Assert.False(HasMask);
    }

    [Fact]
    public void SprayMask_FastRayHurtsTheOtherPlayerWhileHeld()
    {
        TakeMask("spray");
        ParticleSystem fast = P0.GetComponentInChildren<ParticleRangeSync>().fastParticles;

        // The fast particle system plays only while Fire is held and stops within half a second of
        // release.
        Action("Fire").Press();
        arena.Wait(1f);
        Assert.True(fast.isPlaying);
        Action("Fire").Release();
        arena.Wait(0.5f);

        Assert.False(fast.isPlaying);
        // One second of spray leaves player 1 at 60, compared to one decimal.
        Assert.Equal(60f, Health(arena.Players[1]), 1);
        Assert.Equal(100f, Health(P0));
    }

    [Fact]
    public void SprayMask_AutoAimTakesTheTargetNearestTheHandsForwardWithinTheAngle_DestroyedWhenDrained()
    {
        TakeMask("spray");
        arena.Move(0f, 2f);
        // Both extra targets are within reach but farther from the hand's forward than player 1,
        // so auto-aim must not pick them.
        GameObject offside = Target("Offside", new Vector3(1f, 1.3f, 3.8f));
        GameObject aside = Target("Aside", new Vector3(2.5f, 1f, 2f));

        Action("AltFire").Press();
        arena.Wait(0.5f);
        Assert.Equal(60f, Health(arena.Players[1]), 0);
        Assert.Equal(100f, Health(offside));
        Assert.Equal(100f, Health(aside));
        Assert.Equal(100f, Health(P0));

        // Facing away, every target in reach is outside the angle.
        FaceAway();
        arena.Wait(0.5f);
        Assert.Equal(60f, Health(arena.Players[1]), 0);
        Assert.Equal(100f, Health(aside));

        // About 4.1 s of AltFire in total drains the spray mask and removes it.
        arena.Wait(3.1f);
        Assert.False(HasMask);
    }

    /// <summary>
    /// A bare object with only a sphere collider and PlayerHealth, enough to be hit and to report
    /// health without any player components.
    /// </summary>
    private static GameObject Target(string name, Vector3 position)
    {
        var target = new GameObject(name);
        target.transform.position = position;
        target.AddComponent<SphereCollider>();
        target.AddComponent<PlayerHealth>();
        return target;
    }

    [Fact]
    public void ParticleRangeSync_FitsLifetimeAndScaleToTheRanges()
    {
        TakeMask("spray");
        ParticleRangeSync sync = P0.GetComponentInChildren<ParticleRangeSync>();

        // Speed 5 for the lifetime, stretched by the z scale, reaches the range once.
        float Reach(ParticleSystem ps) => 5f * ps.main.startLifetime.constant * ps.transform.localScale.z;

        // The particle systems sit under the player's hierarchy and start fitted to ranges 12 and
        // 3.
        Assert.Same(P0.transform, sync.fastParticles.transform.root);
        Assert.Equal(12f, Reach(sync.fastParticles), 3);
        Assert.Equal(3f, Reach(sync.slowParticles), 3);
        Assert.Equal(12f, sync.fastParticles.transform.localScale.z);
        // SetRanges refits both systems, so the reach follows the new ranges.
        sync.SetRanges(10f, 2f);
        Assert.Equal(10f, Reach(sync.fastParticles), 3);
        Assert.Equal(2f, sync.slowParticles.transform.localScale.z);
    }

    [Fact]
    public void ParticleRangeSync_SpeedOfZeroCountsAsOne_ScaleOnlyWithCone()
    {
        TakeMask("spray");
        ParticleRangeSync sync = P0.GetComponentInChildren<ParticleRangeSync>();
        ParticleSystem.MainModule main = sync.fastParticles.main;
        // MainModule is a handle onto the system, so setting startSpeed through this copy changes
        // the particles themselves.
        main.startSpeed = 0f;
        sync.useConeScale = false;

        // Speed 0 is treated as 1, so the lifetime becomes 6 / 1 = 6; with cone scaling off, the z
        // scale keeps its earlier 12.
        sync.SetRanges(6f, 3f);

        Assert.Equal(6f, main.startLifetime.constant);
        Assert.Equal(12f, sync.fastParticles.transform.localScale.z);
    }

    [Fact]
    public void ShotsHurtTheOtherPlayerAndNeverTheirOwner()
    {
        // TakeMask rebuilds the arena for each mask, so each pass starts with both players at full
        // health.
        foreach (string mask in new[] { "air", "fire" })
        {
            TakeMask(mask);
            Action("AltFire").Press();
            arena.Wait(Frame);
            Action("AltFire").Release();
            arena.Wait(1f);

            // At least 10 damage must land on player 1 within one second of the single shot.
            Assert.InRange(Health(arena.Players[1]), 0f, 90f);
            Assert.Equal(100f, Health(P0));
        }
    }

    [Fact]
    public void Melee_APunchAtCloseRangeTakes25()
    {
        // Moving forward brings player 0 within punching reach of player 1 before the press.
        arena.Move(0f, 3f);
        arena.Wait(Frame);

        Action("MeleeLeft").Press();
        arena.Wait(0.1f);

        Assert.Equal(75f, Health(arena.Players[1]));
        Assert.Equal(100f, Health(P0));
        Assert.Equal("Attack", Hands.leftHand.handAnimator.LastTrigger);
    }

    [Fact]
    public void Melee_APressDuringASwingIsIgnored()
    {
        arena.Move(0f, 3f);
        arena.Wait(Frame);
        Collider reach = Hands.rightHand.GetComponent<Collider>();

        // The second press lands 0.2 s into the first swing. By 0.35 s the reach collider is off
        // and only one 25-point hit has landed.
        Action("MeleeRight").Press();
        arena.Wait(0.2f);
        Action("MeleeRight").Press();
        arena.Wait(0.15f);
        Assert.False(reach.enabled);
        Assert.Equal(75f, Health(arena.Players[1]));

        // A new swing lasts its whole time: the ignored press left nothing to end it early.
        Action("MeleeRight").Press();
        arena.Wait(0.2f);
        // 0.2 s into a fresh swing the collider is still on, and the second hit brings player 1 to
        // 50.
        Assert.True(reach.enabled);
        Assert.Equal(50f, Health(arena.Players[1]));
    }

    [Fact]
    public void Health_NeverBelowZero_HitsAndDeathLogged()
    {
        arena.Wait(Frame);
        PlayerHealth health = arena.Players[1].GetComponent<PlayerHealth>();

        string log = Log(() =>
        {
            // 30 damage leaves 70, 100 clamps to 0, and a further 10 at 0 still logs a hit; the
            // death is logged once, so there are three hits and one kill.
            health.TakeDamage(30f, P0);
            Assert.Equal(70f, health.CurrentHealth);
            health.TakeDamage(100f, P0);
            health.TakeDamage(10f, P0);
        });

        Assert.Equal(0f, health.CurrentHealth);
        Assert.Equal(3, log.Split("Hit by Player0").Length - 1);
        Assert.Equal(1, log.Split("Killed by Player0").Length - 1);
    }

    [Fact]
    public void HideSelf_OwnCameraSkipsOwnBodyOthersDrawIt()
    {
        arena.Wait(Frame);

        // Player 0's body is on its own self layer, so its own camera skips it while the other
        // player's camera draws it.
        Assert.Equal(LayerMask.NameToLayer("PlayerSelf0"), P0.GetComponentInChildren<MeshRenderer>().gameObject.layer);
        Assert.Empty(Seen("Player0Body", 0));
        Assert.Single(Seen("Player1Body", 0));
        Assert.Single(Seen("Player0Body", 1));
        Assert.Empty(Seen("Player1Body", 1));
    }
}
