/*
 * Tests drive a GameHost with space-separated input words through Run, then assert on the events
 * of the last Step only (Step clears them), on ChamberState, or on part angles and renderer modes.
 * Some tests call Apply and Frame directly, to skip the trigger release or the settle frames and
 * catch a state mid-motion. GM.CurrentPlayerBody, the clock and the pending Invokes are static, so
 * every host in a run shares them.
 */
using FistVR;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

public class RifleTests
{
    /// <summary>
    /// Passing a host lets a test continue from its current state; the words must be separated by
    /// single spaces.
    /// </summary>
    private static GameHost Run(string words, GameHost host = null)
    {
        host = host ?? new GameHost();
        foreach (string word in words.Split(' '))
        {
            host.Step(word);
        }
        return host;
    }

    /// <summary>
    /// The stub's Fire adds a "shot" event, so this looks for any shot since the last Step began.
    /// </summary>
    private static bool Shot(GameHost host)
    {
        return host.Rifle.Events.Exists(e => e.StartsWith("shot"));
    }

    [Fact]
    public void TouchpadDownCocksTheHammer()
    {
        GameHost host = Run("grab down");
        Assert.Contains("Prefire", host.Rifle.Events);
        Assert.Equal(35f, host.Rifle.Hammer.localEulerAngles.x, 1);
    }

    [Fact]
    public void SwipeBackPastTheHammerCocksIt()
    {
        Assert.Equal(35f, Run("grab swipe").Rifle.Hammer.localEulerAngles.x, 1);
    }

    [Fact]
    public void TouchpadDownWhenCockedOpensTheBreechAndEjects()
    {
        GameHost host = Run("grab down down");
        // The order is exact: opening sounds first, then the live round ejected at EjectSpeed 1.5.
        Assert.Equal(new[] { "BreachOpen", "BipodOpen", "ejected live FMJ at 1.5 m/s" }, host.Rifle.Events);
        Assert.Equal("empty open", host.ChamberState());
        Assert.True(host.Rifle.IsBreachOpenForGasOut);
        // The open positions match the ranges set in GameHost: lever at 70, breech at 50, block
        // lowered to y -0.02.
        Assert.Equal(70f, host.Rifle.Lever.localEulerAngles.x, 1);
        Assert.Equal(50f, host.Rifle.Breech.localEulerAngles.x, 1);
        Assert.Equal(-0.02f, host.Rifle.BreechBlock.localPosition.y, 3);
    }

    [Fact]
    public void TouchpadUpClosesTheBreech()
    {
        // The load refills the open, empty chamber, so closing leaves it live and shut.
        GameHost host = Run("grab down down load up");
        Assert.Contains("BreachClose", host.Rifle.Events);
        Assert.Equal("live shut", host.ChamberState());
        Assert.Equal(0f, host.Rifle.Lever.localEulerAngles.x, 1);
    }

    [Fact]
    public void TouchpadUpWithTheBreechClosedDecocks()
    {
        GameHost host = Run("grab down up");
        Assert.Equal(new[] { "HammerHit" }, host.Rifle.Events);
        Assert.Equal("live shut", host.ChamberState());
        Assert.Equal(0f, host.Rifle.Hammer.localEulerAngles.x, 1);
    }

    [Fact]
    public void TriggerDropsTheHammerAndFires()
    {
        GameHost host = Run("grab down trigger");
        // The muzzle Part sits at (0, 0.01, 0.7) with no rotation, hence the position and +z
        // direction; with no grip, plain "recoil" is expected.
        Assert.Equal(new[] { "HammerHit", "shot FMJ from (0.00, 0.01, 0.70) along (0.00, 0.00, 1.00)", "smoke", "recoil", "gunshot FMJ Outdoors" }, host.Rifle.Events);
        Assert.Equal("spent shut", host.ChamberState());
        Assert.Equal(20f, host.Rifle.Trigger.localEulerAngles.x, 1);
    }

    [Fact]
    public void HandsTogetherRackTheBreechOpenAndApartClose()
    {
        // After the shot, the second "down" only recocks; the breech opens and ejects the spent
        // case only when the hands come together.
        GameHost host = Run("grab down trigger down grip together");
        Assert.Contains("ejected spent FMJ at 1.5 m/s", host.Rifle.Events);
        Assert.Equal("empty open", host.ChamberState());
        host.Step("apart");
        Assert.Equal("empty shut", host.ChamberState());
    }

    [Fact]
    public void ABreechLeftOpenClosesOnRegrab()
    {
        // Compare AutoCloseOnRegrabOffLeavesTheBreechOpen, which expects the same inputs to leave
        // it open.
        GameHost host = Run("grab down down release grab");
        Assert.Contains("BreachClose", host.Rifle.Events);
        Assert.Equal("empty shut", host.ChamberState());
    }

    [Fact]
    public void CockedHammerHidesOnTheScopeAndShowsOffIt()
    {
        GameHost host = Run("grab down");
        Assert.Equal(ShadowCastingMode.On, host.HammerRenderer.shadowCastingMode);
        // "scope" puts the head on the eye point with no yaw, and "unscope" turns it 40°, beyond
        // the 15° EngageAngle.
        host.Step("scope");
        Assert.Equal(ShadowCastingMode.ShadowsOnly, host.HammerRenderer.shadowCastingMode);
        host.Step("unscope");
        Assert.Equal(ShadowCastingMode.On, host.HammerRenderer.shadowCastingMode);
    }

    [Fact]
    public void VaultSavesAndRestoresTheLiveRound()
    {
        // The save comes before the grab, while the round is still live, so the restore after
        // firing brings back a live round.
        GameHost host = Run("save grab down trigger");
        Assert.Equal(new[] { FireArmRoundClass.FMJ }, host.Saved);
        host.Step("restore");
        Assert.Equal("live shut", host.ChamberState());
    }

    [Fact]
    public void EffectStopsAfterDelayPlusDuration()
    {
        // The effect waits 0.5 s and runs for 2 s, so 2.5 s in all. Two steps take 2.04 s and it
        // still emits; the third brings the clock to 3.06 s, and it is expected to have stopped.
        GameHost host = Run("grab grab");
        Assert.True(host.Effect.isEmitting);
        host.Step("grab");
        Assert.False(host.Effect.isEmitting);
    }

    [Fact]
    public void StreamlinedAxCocksAndByDecocks()
    {
        // "ax" and "by" switch the hand to streamlined mode, where the buttons, not the touchpad,
        // cock and decock.
        GameHost host = Run("grab ax");
        Assert.Contains("Prefire", host.Rifle.Events);
        host.Step("by");
        Assert.Equal(new[] { "HammerHit" }, host.Rifle.Events);
    }

    [Fact]
    public void TriggerHeldWhenGrabbingDoesNotFireUntilLetGo()
    {
        GameHost host = new GameHost();
        // The trigger is already half pulled at the grab. Apply and Frame skip Step's release
        // frame, so the trigger is never let go, and no shot is expected.
        host.Hand.Input.TriggerFloat = 0.5f;
        foreach (string word in new[] { "grab", "down", "trigger" })
        {
            host.Apply(word);
            host.Frame();
        }
        Assert.False(Shot(host));
        // Step first releases the held trigger for one frame, so this pull is a fresh one.
        host.Step("trigger");
        Assert.True(Shot(host));
    }

    [Fact]
    public void NoShotWhileTheLeverIsStillClosing()
    {
        GameHost host = Run("grab down down load");
        // "up" and "trigger" land in the same frame, before any settle frames let the lever finish
        // closing.
        host.Apply("up");
        host.Apply("trigger");
        host.Frame();
        Assert.False(Shot(host));
        // The chamber is now full and shut, so "load" does nothing; its Step just releases the
        // trigger and lets the lever settle before the pull.
        Run("load trigger", host);
        Assert.True(Shot(host));
    }

    [Theory]
    [InlineData("grab down trigger down")]
    [InlineData("grab down down up")]
    public void DryFireOnASpentOrEmptyChamber(string words)
    {
        // The first case leaves a spent round after the recock, and the second an empty chamber
        // after ejection and closing; only the hammer strike is expected.
        GameHost host = Run(words + " trigger");
        Assert.Equal(new[] { "HammerHit" }, host.Rifle.Events);
    }

    [Theory]
    [InlineData("grab down down", "live open")]
    [InlineData("grab down trigger down down", "empty open")]
    public void BypassUnfiredEjectionKeepsOnlyALiveRound(string words, string chamber)
    {
        GameHost host = new GameHost();
        // With the bypass on, opening keeps a live round in the chamber but still ejects a spent
        // one.
        host.Rifle.bypassUnfiredEjection = true;
        Assert.Equal(chamber, Run(words, host).ChamberState());
    }

    [Fact]
    public void RackingIsBlockedByALiveRoundThenHasDeadzoneAndSnap()
    {
        // While gripping, the free hand is not returned to rest, so each move starts where the
        // last one ended.
        GameHost host = Run("grab down grip together");
        Assert.Equal("live shut", host.ChamberState());
        Run("apart trigger down", host);
        // Ten pulls of a tenth each, one per frame, add up to a full pull, yet the breech is
        // expected to stay shut.
        for (int i = 0; i < 10; i++)
        {
            host.MoveOtherHand(0.1f * host.Rifle.RackingDistanceForFullPull);
            host.Frame();
        }
        Assert.Equal("spent shut", host.ChamberState());
        // One pull of nine tenths in a single frame is expected to open the breech and eject the
        // case.
        host.MoveOtherHand(0.9f * host.Rifle.RackingDistanceForFullPull);
        host.Frame();
        Assert.Equal("empty open", host.ChamberState());
    }

    [Theory]
    [InlineData(0f, -0.5f, false)]
    [InlineData(0.6f, -2f, false)]
    [InlineData(0f, 2f, false)]
    [InlineData(0f, -2f, true)]
    public void SwipeTooSlowTooFarWrongWayOrTwoHandedDoesNotCock(float offset, float speed, bool twoHanded)
    {
        // The cases are: too slow at 0.5 m/s, 0.6 m to the side, moving forward, and a correct
        // swipe with the other hand on the grip. One frame is run, with no settle frames.
        GameHost host = Run(twoHanded ? "grab grip" : "grab");
        host.Swipe(host.Rifle.Hammer.position + new Vector3(offset, 0f, 0f), new Vector3(0f, 0f, speed));
        host.Frame();
        Assert.DoesNotContain("Prefire", host.Rifle.Events);
    }

    [Fact]
    public void AutoCloseOnRegrabOffLeavesTheBreechOpen()
    {
        GameHost host = new GameHost();
        host.Rifle.AutoCloseOnRegrab = false;
        Assert.Equal("empty open", Run("grab down down release grab", host).ChamberState());
    }

    [Fact]
    public void DecockingOnTheScopeRestoresTheRenderersOwnMode()
    {
        // The hammer hides on the scope and then decocks there; the renderer is expected back at
        // its own mode, On.
        GameHost host = Run("grab down scope up");
        Assert.Equal(ShadowCastingMode.On, host.HammerRenderer.shadowCastingMode);
    }

    [Fact]
    public void SpentChamberSavesNullAndRestoresNothing()
    {
        // With a spent round, the save is null, so the restore passes an empty list and the spent
        // round stays.
        GameHost host = Run("grab down trigger save restore");
        Assert.Null(host.Saved);
        Assert.Equal("spent shut", host.ChamberState());
    }

    [Fact]
    public void EffectWithDurationZeroNeverStops()
    {
        GameObject effect = new GameObject();
        ParticleSystem particles = effect.AddComponent<ParticleSystem>();
        // Duration is left unset here. Run builds another host whose steps advance the shared
        // clock past the 0.5 s delay, yet this effect is expected to keep emitting.
        effect.AddComponent<SpawnDurationRuntime>().Delay = 0.5f;
        effect.SetActive(true);
        Run("grab grab grab grab");
        Assert.True(particles.isEmitting);
    }
}
