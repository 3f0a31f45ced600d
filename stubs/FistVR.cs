// Stand-in for the game H3VR (FistVR), which does not run here: only what the mod, the start and the tests call.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FirearmAudioEventType
    {
        BreachOpen,
        BreachClose,
        Prefire,
        HammerHit,
        BipodOpen
    }

    public enum FireArmRoundClass
    {
        FMJ
    }

    public enum FVRSoundEnvironment
    {
        Outdoors
    }

    public class FVRPlayerBody
    {
        public Transform Head = new Transform();
        public FVRSoundEnvironment SoundEnvironment = FVRSoundEnvironment.Outdoors;

        public FVRSoundEnvironment GetCurrentSoundEnvironment()
        {
            return SoundEnvironment;
        }
    }

    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
    }

    public class HandInput
    {
        public float TriggerFloat;
        public bool TriggerDown;
        public bool AXButtonDown;
        public bool BYButtonDown;
        public bool TouchpadDown;
        public Vector2 TouchpadAxes;
        public Vector3 VelLinearWorld;
    }

    public class FVRViveHand
    {
        public HandInput Input = new HandInput();
        public Transform PalmTransform = new Transform();
        public bool IsInStreamlinedMode;
        public FVRViveHand OtherHand;
    }

    public class FVRAlternateGrip : MonoBehaviour
    {
        public FVRViveHand m_hand;
    }

    public class FVRFireArmRound
    {
        public FireArmRoundClass RoundClass;
        public bool IsSpent;
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public FVRFireArm Firearm;
        public bool IsAccessible;
        private FVRFireArmRound m_round;

        public bool IsFull
        {
            get { return m_round != null; }
        }

        public bool IsSpent
        {
            get { return m_round != null && m_round.IsSpent; }
        }

        public FVRFireArmRound GetRound()
        {
            return m_round;
        }

        // Sets off the chambered round: true when a live one was there.
        public bool Fire()
        {
            if (!IsFull || IsSpent) return false;
            m_round.IsSpent = true;
            return true;
        }

        public void EjectRound(Vector3 position, Vector3 velocity, Vector3 angularVelocity, bool forceCaseLessEject)
        {
            FVRFireArmRound round = m_round;
            m_round = null;
            if (round != null)
            {
                Firearm.Events.Add("ejected " + (round.IsSpent ? "spent " : "live ") + round.RoundClass + " at " + velocity.magnitude.ToString("F1") + " m/s");
            }
        }

        public void Autochamber(FireArmRoundClass roundClass)
        {
            m_round = new FVRFireArmRound { RoundClass = roundClass };
        }
    }

    public class FVRFireArm : MonoBehaviour
    {
        public FVRViveHand m_hand;
        public bool IsHeld;
        public bool IsAltHeld;
        public bool IsBreachOpenForGasOut;
        public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();
        public Transform Muzzle;
        // What the game would do (sounds, shots, smoke, recoil, ejections), for the start to print.
        public List<string> Events = new List<string>();
        // Set by the host from where the player's hands and shoulder are.
        public bool TwoHandStabilized;
        public bool ForegripStabilized;
        public bool ShoulderStabilized;

        public virtual void Awake()
        {
        }

        public virtual void BeginInteraction(FVRViveHand hand)
        {
            m_hand = hand;
            IsHeld = true;
        }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            m_hand = null;
            IsHeld = false;
        }

        public virtual void UpdateInteraction(FVRViveHand hand)
        {
        }

        public virtual void FVRUpdate()
        {
        }

        public virtual void FVRFixedUpdate()
        {
        }

        public void PlayAudioEvent(FirearmAudioEventType eventType, float pitchMod)
        {
            Events.Add(eventType.ToString());
        }

        public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment environment, float globalLoudnessMultiplier)
        {
            Events.Add("gunshot " + round.RoundClass + " " + environment);
        }

        public Transform GetMuzzle()
        {
            return Muzzle;
        }

        public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuckshot)
        {
            Events.Add("shot " + chamber.GetRound().RoundClass + " from " + muzzle.position + " along " + muzzle.forward);
        }

        public void FireMuzzleSmoke()
        {
            Events.Add("smoke");
        }

        public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized)
        {
            Events.Add(twoHandStabilized || foregripStabilized || shoulderStabilized ? "recoil (stabilised)" : "recoil");
        }

        public bool IsTwoHandStabilized()
        {
            return TwoHandStabilized;
        }

        public bool IsForegripStabilized()
        {
            return ForegripStabilized;
        }

        public bool IsShoulderStabilized()
        {
            return ShoulderStabilized;
        }

        public virtual List<FireArmRoundClass> GetChamberRoundList()
        {
            return null;
        }

        public virtual void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
        }
    }
}
