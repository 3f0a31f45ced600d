/*
 * Builds a rifle from bare Transforms with set angle and position ranges, a chamber holding one
 * live FMJ round, an alternate grip, a scope eye point and a hammer renderer, plus a separate
 * timed particle effect, then activates both objects so their Awake and OnEnable run. Step turns
 * each input word into hand, controller or head state through Apply, runs that frame and
 * SettleFrames more through Frame, then reports through Describe. Rifle.Events is cleared at the
 * start of each Step, so it holds what one input caused. The player body goes on the static GM, so
 * the newest host replaces it for every host.
 */
using System.Collections.Generic;
using FistVR;
using GarlaTro.Breech;
using UnityEngine;
using UnityEngine.Rendering;

// The game's part: builds the rifle and the particle effect as their prefabs would, lets Unity wake them,
// and hands the player's controller input to the rifle, one frame for each input.
public class GameHost
{
    /// <summary>
    /// The accepted inputs: Program rejects any argument not listed here, and Apply has a case for
    /// each one and ignores any other word.
    /// </summary>
    public static readonly string[] Words =
    {
        "grab", "release", "down", "up", "ax", "by", "trigger", "swipe", "grip", "ungrip",
        "together", "apart", "scope", "unscope", "load", "save", "restore"
    };

    /// <summary>
    /// At a Time.deltaTime of 0.02 this is one second of game time, so each Step advances the clock
    /// by 1.02 s, or by 1.04 s when a pulled trigger is first released.
    /// </summary>
    public const int SettleFrames = 50;

    public Sparks Rifle;
    public FVRFireArmChamber Chamber;
    public Renderer HammerRenderer;
    public ParticleSystem Effect;
    public FVRViveHand Hand = new FVRViveHand();
    public FVRViveHand OtherHand = new FVRViveHand();
    public List<FireArmRoundClass> Saved;

    /// <summary>
    /// Where the free hand returns at the end of every frame while it is off the alternate grip, so
    /// a swipe or a move counts for one frame only.
    /// </summary>
    private readonly Vector3 m_otherHandRest = new Vector3(0.3f, -0.2f, 0f);
    private readonly Vector3 m_headRest = new Vector3(0.1f, 0.25f, -0.35f);

    public GameHost()
    {
        GameObject rifle = new GameObject();
        Rifle = rifle.AddComponent<Sparks>();
        Rifle.Trigger = Part(0f, -0.02f, 0.02f);
        Rifle.Hammer = Part(0f, 0.03f, -0.02f);
        Rifle.Breech = Part(0f, 0f, 0.1f);
        Rifle.Lever = Part(0f, -0.04f, 0.03f);
        Rifle.LeverRoot = Part(0f, -0.04f, 0.03f);
        Rifle.BreechBlock = Part(0f, 0f, 0.05f);
        Rifle.Muzzle = Part(0f, 0.01f, 0.7f);
        Rifle.HammerRots = new Vector2(35f, 0f);
        Rifle.TriggerRots = new Vector2(0f, 20f);
        Rifle.BreechRots = new Vector2(0f, 50f);
        Rifle.BreechBlockPos_Up = new Vector3(0f, 0f, 0.05f);
        Rifle.BreechBlockPos_Down = new Vector3(0f, -0.02f, 0.05f);
        Rifle.LeverAngleRange = new Vector2(70f, 0f);
        Rifle.EjectSpeed = 1.5f;

        Chamber = new GameObject().AddComponent<FVRFireArmChamber>();
        Chamber.transform.position = new Vector3(0f, 0.01f, 0.1f);
        Chamber.Firearm = Rifle;
        // The chamber starts with one live round and shut, as IsAccessible defaults to false; its
        // Firearm link is where an ejection records its event.
        Chamber.Autochamber(FireArmRoundClass.FMJ);
        Rifle.Chamber = Chamber;

        Rifle.AltGrip = new GameObject().AddComponent<FVRAlternateGrip>();
        Rifle.AltGrip.transform.position = new Vector3(0f, -0.01f, 0.35f);

        rifle.AddComponent<EyeReliefAutoStock>().EyePoint = Part(0f, 0.08f, -0.12f);

        HammerRenderer = new GameObject().AddComponent<Renderer>();
        HammerRenderer.shadowCastingMode = ShadowCastingMode.On;
        Rifle.HideWhenCockedOnScope = new Renderer[] { HammerRenderer };

        GameObject effect = new GameObject();
        Effect = effect.AddComponent<ParticleSystem>();
        SpawnDurationRuntime timer = effect.AddComponent<SpawnDurationRuntime>();
        timer.Delay = 0.5f;
        timer.Duration = 2f;

        // EyeReliefAutoStock reads the head from here, so this must be set before any scope check
        // runs.
        GM.CurrentPlayerBody = new FVRPlayerBody();
        GM.CurrentPlayerBody.Head.position = m_headRest;
        Hand.OtherHand = OtherHand;
        OtherHand.OtherHand = Hand;
        OtherHand.PalmTransform.position = m_otherHandRest;

        // Activation comes last, so Awake and OnEnable see every field wired above.
        rifle.SetActive(true);
        effect.SetActive(true);
    }

    private static Transform Part(float x, float y, float z)
    {
        Transform part = new Transform();
        part.position = new Vector3(x, y, z);
        return part;
    }

    // One input as one frame, then the game runs on until the moving parts settle; returns what the player sees.
    public string Step(string word)
    {
        // Events collect from here until the next Step, so Describe and the tests see only this
        // input's results.
        Rifle.Events.Clear();
        if (Hand.Input.TriggerFloat > 0f)
        {
            // The finger leaves the trigger before the next input.
            Hand.Input.TriggerFloat = 0f;
            Frame();
        }
        Apply(word);
        Frame();
        for (int i = 0; i < SettleFrames; i++)
        {
            Frame();
        }
        return Describe(word);
    }

    public void Apply(string word)
    {
        switch (word)
        {
            case "grab": Rifle.BeginInteraction(Hand); break;
            case "release": Rifle.EndInteraction(Hand); break;
            case "down": Touchpad(-1f); break;
            case "up": Touchpad(1f); break;
            case "ax": Hand.IsInStreamlinedMode = true; Hand.Input.AXButtonDown = true; break;
            case "by": Hand.IsInStreamlinedMode = true; Hand.Input.BYButtonDown = true; break;
            case "trigger": Hand.Input.TriggerFloat = 1f; Hand.Input.TriggerDown = true; break;
            // With the rifle unrotated its forward is +z, so this puts the free hand at the
            // hammer, moving backward at 2 m/s.
            case "swipe": Swipe(Rifle.Hammer.position, Rifle.transform.forward * -2f); break;
            case "grip": Grip(true); break;
            case "ungrip": Grip(false); break;
            case "together": MoveOtherHand(Rifle.RackingDistanceForFullPull); break;
            case "apart": MoveOtherHand(-Rifle.RackingDistanceForFullPull); break;
            case "scope": Look(Rifle.GetComponent<EyeReliefAutoStock>().EyePoint.position, 0f); break;
            case "unscope": Look(GM.CurrentPlayerBody.Head.position, 40f); break;
            case "load":
                // Loading needs an open, empty chamber; otherwise the word does nothing.
                if (Chamber.IsAccessible && !Chamber.IsFull) Chamber.Autochamber(FireArmRoundClass.FMJ);
                break;
            case "save":
                Saved = Rifle.GetChamberRoundList();
                Rifle.Events.Add("vault saved " + (Saved == null ? "nothing" : string.Join(", ", Saved)));
                break;
            // A null save, or no save at all, restores an empty list.
            case "restore": Rifle.SetLoadedChambers(Saved ?? new List<FireArmRoundClass>()); break;
        }
    }

    public void Frame()
    {
        // The held rifle reads the hand first, then its updates run, then the clock advances and
        // due Invokes fire; only after that are the one-frame flags cleared. TriggerFloat stays
        // set until Step releases it.
        if (Rifle.IsHeld) Rifle.UpdateInteraction(Hand);
        Rifle.FVRUpdate();
        Rifle.FVRFixedUpdate();
        Time.Advance();
        Hand.Input.TriggerDown = Hand.Input.AXButtonDown = Hand.Input.BYButtonDown = Hand.Input.TouchpadDown = false;
        OtherHand.Input.VelLinearWorld = new Vector3();
        if (Rifle.AltGrip.m_hand == null) OtherHand.PalmTransform.position = m_otherHandRest;
    }

    private void Touchpad(float y)
    {
        Hand.IsInStreamlinedMode = false;
        Hand.Input.TouchpadDown = true;
        Hand.Input.TouchpadAxes = new Vector2(0f, y);
    }

    public void Swipe(Vector3 from, Vector3 velocity)
    {
        OtherHand.PalmTransform.position = from;
        OtherHand.Input.VelLinearWorld = velocity;
    }

    private void Grip(bool on)
    {
        // Gripping and letting go both put the free hand on the grip; after letting go, it returns
        // to rest at the end of the next frame.
        Rifle.AltGrip.m_hand = on ? OtherHand : null;
        OtherHand.PalmTransform.position = Rifle.AltGrip.transform.position;
        Rifle.TwoHandStabilized = Rifle.ForegripStabilized = on;
    }

    // The other hand moves this far toward the main hand within one frame (away when negative).
    public void MoveOtherHand(float distance)
    {
        Vector3 offset = Hand.PalmTransform.position - OtherHand.PalmTransform.position;
        // The step points toward the main hand and has length distance. For example, from the grip
        // at (0, -0.01, 0.35) toward a main hand at the origin, a distance of 0.1 moves the hand
        // by about (0, 0.003, -0.100).
        Vector3 step = offset * (distance / offset.magnitude);
        OtherHand.PalmTransform.position = OtherHand.PalmTransform.position + step;
        // The velocity treats that step as taken in one frame: 0.1 m over 0.02 s gives 5 m/s.
        OtherHand.Input.VelLinearWorld = step * (1f / Time.deltaTime);
    }

    private void Look(Vector3 position, float yaw)
    {
        GM.CurrentPlayerBody.Head.position = position;
        GM.CurrentPlayerBody.Head.rotation = Quaternion.Euler(0f, yaw, 0f);
    }

    public string ChamberState()
    {
        string round = !Chamber.IsFull ? "empty" : Chamber.IsSpent ? "spent" : "live";
        return round + (Chamber.IsAccessible ? " open" : " shut");
    }

    public string Describe(string word)
    {
        // Angles come from localEulerAngles, in degrees from 0 to under 360, and the block
        // position prints with two decimals.
        return string.Format("{0,-8} hammer {1,4:F1} trigger {2,4:F1} lever {3,4:F1} breech {4,4:F1} block {5} | chamber {6} | {7} | hammer {8} | effect {9}",
            word, Rifle.Hammer.localEulerAngles.x, Rifle.Trigger.localEulerAngles.x, Rifle.Lever.localEulerAngles.x,
            Rifle.Breech.localEulerAngles.x, Rifle.BreechBlock.localPosition, ChamberState(),
            Rifle.Events.Count == 0 ? "-" : string.Join(", ", Rifle.Events),
            HammerRenderer.shadowCastingMode == ShadowCastingMode.ShadowsOnly ? "hidden" : "shown",
            Effect.isEmitting ? "emitting" : "stopped");
    }
}
