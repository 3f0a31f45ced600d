/*
 * Runs a single-chamber firearm with a hammer, a lever and a breech through three states: hammer
 * forward, hammer back with the breech closed, and hammer back with the breech open. While the
 * rifle is held, UpdateInteraction reads the hand each frame and changes that state. Button or
 * touchpad presses, a backward swipe of the other hand near the hammer, and two-hand racking all
 * set a target lever angle, and a trigger press drops the hammer. FVRFixedUpdate eases the lever
 * toward that target and derives the breech rotation and block position from the lever angle.
 * FVRUpdate turns the hammer and trigger and hides chosen renderers while the player is on the
 * scope. Opening the breech makes the chamber accessible and ejects its round, and closing it
 * makes the chamber inaccessible again.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;
using UnityEngine.Rendering;

namespace GarlaTro.Breech
{
    public class Sparks : FVRFireArm
    {
        /// <summary>
        /// Degrees per second the hammer turns when its target angle is above its current x angle;
        /// hammerReturnSpeed applies otherwise.
        /// </summary>
        public float hammerCockSpeed = 45f;
        public float hammerReturnSpeed = 60f;
        /// <summary>
        /// Degrees per second the lever moves toward its target angle in FVRFixedUpdate.
        /// </summary>
        public float leverSpeed = 900f;
        /// <summary>
        /// Largest gap in degrees between the lever's actual angle and LeverAngleRange.y that still
        /// counts as closed for firing.
        /// </summary>
        public float LeverClosedTolerance = 0.5f;
        [Tooltip("How far apart (in meters) the hands need to move to fully open the lever.")]
        public float RackingDistanceForFullPull = 0.04f;
        /// <summary>
        /// With the defaults this is 0.125 × 0.04 = 0.005 m, so any accumulated displacement under
        /// 5 mm is set back to zero.
        /// </summary>
        [Tooltip("Fraction (0-1) of Racking Distance For Full Pull the hands must move before any pull counts.")]
        [Range(0f, 1f)]
        public float RackingDeadzoneFraction = 0.125f;
        /// <summary>
        /// With the defaults this is 0.875 × 0.04 = 0.035 m, so a displacement of 36 mm snaps to
        /// the full 40 mm and opens the breech.
        /// </summary>
        [Tooltip("Fraction (0-1) of Racking Distance For Full Pull after which the pull snaps to full.")]
        [Range(0f, 1f)]
        public float RackingSnapFraction = 0.875f;
        /// <summary>
        /// Cocking leads from HammerForward to HammerBackBreechClosed. Only that closed state can
        /// open the breech, fire or decock, and only the open state can close.
        /// </summary>
        public enum BreechRifleState
        {
            HammerForward,
            HammerBackBreechClosed,
            HammerBackBreechOpen
        }

        [Header("Chamber Settings")]
        public FVRFireArmChamber Chamber;

        [Header("Transform References")]
        public Transform Trigger;
        public Transform Hammer;
        public Transform Breech;
        public Transform Lever;
        public Transform LeverRoot;
        public Transform BreechBlock;

        [Header("Alternate Grip")]
        public FVRAlternateGrip AltGrip;

        [Header("Ejection Settings")]
        public float EjectOffset = 0f;
        public float EjectSpeed = 0f;
        /// <summary>
        /// When true, EjectRound leaves an unfired round in the chamber and ejects only spent
        /// cases.
        /// </summary>
        public bool bypassUnfiredEjection = false;

        /// <summary>
        /// x is the cocked hammer angle and y the forward angle, both as x-axis Euler degrees.
        /// </summary>
        [Header("Hammer Settings")]
        public Vector2 HammerRots;
        [Header("Hammer Sight Hiding")]
        [Tooltip("Eye relief component whose on-scope state hides the hammer. Found on this object if left empty.")]
        public EyeReliefAutoStock EyeRelief;
        [Tooltip("Renderers hidden (shadows kept) while the hammer is back and the " +
                 "player is looking through the scope, so the cocked hammer cannot clip " +
                 "into view. Shown again as soon as the player glances off the scope.")]
        public Renderer[] HideWhenCockedOnScope;

        /// <summary>
        /// x is the released angle and y the fully pulled angle; the trigger is lerped between them
        /// by the clamped trigger value.
        /// </summary>
        [Header("Trigger Settings")]
        public Vector2 TriggerRots;

        /// <summary>
        /// x, together with BreechBlockPos_Up, gives the closed pose, and y, together with
        /// BreechBlockPos_Down, gives the open pose; both are blended by lever progress.
        /// </summary>
        [Header("Breech Settings")]
        public Vector2 BreechRots;
        public Vector3 BreechBlockPos_Up;
        public Vector3 BreechBlockPos_Down;

        /// <summary>
        /// x is the open lever angle and y the closed one; the lever starts at y.
        /// </summary>
        [Header("Lever Settings")]
        public Vector2 LeverAngleRange;

        [Header("Swipe Interaction Settings")]
        public bool UseSwipeToInteract = true;
        /// <summary>
        /// A swipe cocks only if the other hand is within this many metres of the hammer, faster
        /// than SwipeVelocityThreshold, and moving within SwipeAngleThreshold degrees of the
        /// rifle's backward axis.
        /// </summary>
        public float SwipeInteractionDistance = 0.5f;
        public float SwipeVelocityThreshold = 1.0f;
        public float SwipeAngleThreshold = 30f;

        /// <summary>
        /// When true, grabbing the rifle after it was released with the breech open closes the
        /// breech at once.
        /// </summary>
        [Header("Auto Close Settings")]
        public bool AutoCloseOnRegrab = true;

        private BreechRifleState m_state;
        /// <summary>
        /// Angle UpdateHammerPhysics turns toward: HammerRots.x after cocking, HammerRots.y after a
        /// drop or decock.
        /// </summary>
        private float m_tarHammerRot;
        private float m_triggerVal;
        private bool m_isHammerCocked;
        /// <summary>
        /// Racking fraction from 0 to 1; only reaching 1 or 0 moves the lever target.
        /// </summary>
        private float leverProgress;
        private float m_curLeverRot;
        private float m_tarLeverRot;
        /// <summary>
        /// True when the trigger is already past 0.2 at grab, so a trigger held while grabbing
        /// cannot fire. It is cleared once the trigger falls to 0.2 or below.
        /// </summary>
        private bool m_triggerWasHeldOnGrab;
        /// <summary>
        /// Accumulated closing distance of the two palms in metres, kept within 0 to
        /// RackingDistanceForFullPull.
        /// </summary>
        private float m_rackingDisplacement;
        private float m_lastHandZ;
        private bool m_handZInitialized;
        private bool m_wasBreechOpenOnRelease;

        // Hammer pre-cock hiding: saved shadow modes and latched hidden state.
        private ShadowCastingMode[] m_hammerHideOrigShadow;
        private bool m_hammerHidden;
        /// <summary>
        /// Palm distance from the previous frame. A value of -1 means no anchor exists, so the next
        /// racking frame only records one.
        /// </summary>
        private float m_lastDistanceBetweenGrips = -1f;

        public override void Awake()
        {
            base.Awake();
            // Registers the single chamber with the base firearm's chamber list.
            FChambers.Add(Chamber);
            // Explicitly sync internal lever variables with the configured inspector values
            // to prevent drift or out-of-bounds rotation.
            m_tarLeverRot = LeverAngleRange.y;
            m_curLeverRot = LeverAngleRange.y;
            if (EyeRelief == null)
            {
                EyeRelief = GetComponent<EyeReliefAutoStock>();
            }
            // Saves each renderer's shadow mode so hiding can later restore it; null entries keep
            // the default and are skipped later.
            int hideCount = HideWhenCockedOnScope == null ? 0 : HideWhenCockedOnScope.Length;
            m_hammerHideOrigShadow = new ShadowCastingMode[hideCount];
            for (int i = 0; i < hideCount; i++)
            {
                if (HideWhenCockedOnScope[i] != null)
                {
                    m_hammerHideOrigShadow[i] = HideWhenCockedOnScope[i].shadowCastingMode;
                }
            }
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            // Resets racking and the lever to closed before closing, so the new grab starts from a
            // closed breech.
            if (AutoCloseOnRegrab && m_wasBreechOpenOnRelease)
            {
                leverProgress = 0f;
                m_rackingDisplacement = 0f;
                m_tarLeverRot = LeverAngleRange.y;
                m_state = BreechRifleState.HammerBackBreechClosed;
                CloseCustomBreech();
                m_wasBreechOpenOnRelease = false;
            }
            // Uses the same 0.2 threshold that UpdateInteraction uses to clear this flag.
            m_triggerWasHeldOnGrab = hand.Input.TriggerFloat > 0.2f;
            if (LeverRoot)
            {
                Vector3 localPos = LeverRoot.InverseTransformPoint(hand.PalmTransform.position);
                m_lastHandZ = localPos.z;
                m_handZInitialized = true;
            }
            // Seeds the racking anchor when the alternate grip is already held; otherwise the
            // first racking frame records it.
            if (AltGrip != null && AltGrip.m_hand != null)
            {
                m_lastDistanceBetweenGrips = Vector3.Distance(hand.PalmTransform.position, AltGrip.m_hand.PalmTransform.position);
            }
            else
            {
                m_lastDistanceBetweenGrips = -1f;
            }
        }
        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            // Remembered here so BeginInteraction can auto-close on the next grab.
            m_wasBreechOpenOnRelease = (m_state == BreechRifleState.HammerBackBreechOpen);
            m_handZInitialized = false;
            m_lastDistanceBetweenGrips = -1f;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            UpdateHammerPhysics();
            UpdateTriggerVisuals();
            UpdateHammerSightHiding();
        }

        /// <summary>
        /// While the hammer is cocked and the player looks through the scope, set the
        /// listed renderers to shadows-only so the cocked hammer cannot clip into view.
        /// Renderers are only touched when the hidden state changes.
        /// </summary>
        private void UpdateHammerSightHiding()
        {
            // Nothing to do when no renderers were listed.
            if (m_hammerHideOrigShadow == null || m_hammerHideOrigShadow.Length == 0) return;

            bool shouldHide = m_isHammerCocked
                              && IsHeld
                              && EyeRelief != null
                              && EyeRelief.IsEngaged;
            // Renderers are touched only on the frame the hidden state flips.
            if (shouldHide == m_hammerHidden) return;

            m_hammerHidden = shouldHide;
            for (int i = 0; i < HideWhenCockedOnScope.Length; i++)
            {
                Renderer rend = HideWhenCockedOnScope[i];
                if (rend == null) continue;
                // Hidden renderers still cast shadows; showing them restores the mode saved in
                // Awake.
                rend.shadowCastingMode = shouldHide
                    ? ShadowCastingMode.ShadowsOnly
                    : m_hammerHideOrigShadow[i];
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            base.UpdateInteraction(hand);
            // Clamp input to be safe
            m_triggerVal = Mathf.Clamp(hand.Input.TriggerFloat, 0f, 1f);
            if (m_triggerVal <= 0.2f)
            {
                m_triggerWasHeldOnGrab = false;
            }
            HandleInputControls(hand);
            HandleSwipeInteractions(hand);
            HandleHammerRelease(hand);
            // Manual racking runs only while the rifle has a holding hand.
            if (m_hand != null)
            {
                HandleLeverManualControl(hand);
            }
        }

        public override void FVRFixedUpdate()
        {
            base.FVRFixedUpdate();

            // Safety tracking:
            // If hammer is not cocked, lever must return to closed position
            if (!m_isHammerCocked)
            {
                leverProgress = 0f;
                m_rackingDisplacement = 0f;
                m_tarLeverRot = LeverAngleRange.y;
            }

            // Move lever towards its target rotation
            m_curLeverRot = Mathf.MoveTowards(m_curLeverRot, m_tarLeverRot, leverSpeed * Time.deltaTime);
            Lever.localEulerAngles = new Vector3(m_curLeverRot, 0f, 0f);

            // Compute how far the lever is open from its current rotation
            float progress = (LeverAngleRange.y - m_curLeverRot) / (LeverAngleRange.y - LeverAngleRange.x);
            progress = Mathf.Clamp01(progress);

            // Animate Breech and Breech Block based on progress
            if (Breech)
            {
                Breech.localEulerAngles = new Vector3(
                    Mathf.Lerp(BreechRots.x, BreechRots.y, progress),
                    0f,
                    0f
                );
            }

            if (BreechBlock)
            {
                BreechBlock.localPosition = Vector3.Lerp(BreechBlockPos_Up, BreechBlockPos_Down, progress);
            }

            // Gas out state follows the chamber's accessibility
            IsBreachOpenForGasOut = Chamber != null && Chamber.IsAccessible;
        }

        private bool IsLeverClosed()
        {
            // Uses the actual angle rather than the target, so firing waits until the lever has
            // really returned.
            return Mathf.Abs(m_curLeverRot - LeverAngleRange.y) < LeverClosedTolerance;
        }

        private void HandleInputControls(FVRViveHand hand)
        {
            bool upPressed = false;
            bool downPressed = false;

            // In streamlined mode, BY means up and AX means down.
            if (hand.IsInStreamlinedMode)
            {
                upPressed = hand.Input.BYButtonDown;
                downPressed = hand.Input.AXButtonDown;
            }
            else
            {
                if (hand.Input.TouchpadDown)
                {
                    // A touchpad press counts as up when its y axis is above zero and as down
                    // otherwise, so each press sets exactly one of the two.
                    upPressed = hand.Input.TouchpadAxes.y > 0f;
                    downPressed = hand.Input.TouchpadAxes.y <= 0f;
                }
            }

            if (upPressed)
            {
                HandleUpwardAction();
            }
            // Up runs before down, so in streamlined mode both buttons in one frame apply both
            // actions in that order.
            if (downPressed)
            {
                HandleDownwardAction();
            }
        }

        private void HandleUpwardAction()
        {
            if (m_state == BreechRifleState.HammerBackBreechOpen)
            {
                // Close breech using the touchpad up key
                leverProgress = 0f;
                m_rackingDisplacement = 0f;
                m_tarLeverRot = LeverAngleRange.y;
                m_state = BreechRifleState.HammerBackBreechClosed;
                CloseCustomBreech();
            }
            else if (m_state == BreechRifleState.HammerBackBreechClosed)
            {
                // Decock hammer with touchpad up key when breech is already closed
                m_state = BreechRifleState.HammerForward;
                DecockHammer();
            }
        }

        private void HandleDownwardAction()
        {
            // Down cocks a forward hammer. With the hammer cocked it opens a closed breech, and in
            // the open state it does nothing.
            if (!m_isHammerCocked)
            {
                // Cock hammer automatically if not back
                CockHammer();
            }
            else if (m_state == BreechRifleState.HammerBackBreechClosed)
            {
                // Open breech instantly using touchpad down key
                leverProgress = 1f;
                // Setting the displacement to full keeps racking consistent with the open lever,
                // so closing by hand starts from the open end.
                m_rackingDisplacement = RackingDistanceForFullPull;
                m_tarLeverRot = LeverAngleRange.x;
                m_state = BreechRifleState.HammerBackBreechOpen;

                // Play breech open sound
                PlayAudioEvent(FirearmAudioEventType.BreachOpen, 1f);

                Chamber.IsAccessible = true;

                // Eject the round directly for key presses
                EjectRound();
            }
        }

        private void HandleHammerRelease(FVRViveHand hand)
        {
            if (m_state == BreechRifleState.HammerBackBreechClosed)
            {
                // Only drop hammer / fire if the lever is fully closed and trigger is clicked
                if (IsLeverClosed() && hand.Input.TriggerDown && !m_triggerWasHeldOnGrab)
                {
                    DropHammer();
                    m_state = BreechRifleState.HammerForward;
                }
            }
        }

        private void HandleLeverManualControl(FVRViveHand hand)
        {
            // Racking needs the main hand plus a second hand on AltGrip; otherwise the anchor is
            // cleared.
            if (IsAltHeld || AltGrip == null || AltGrip.m_hand == null)
            {
                m_lastDistanceBetweenGrips = -1f;
                return;
            }
            float currentDistance = Vector3.Distance(hand.PalmTransform.position, AltGrip.m_hand.PalmTransform.position);
            bool hasLiveRound = Chamber != null && Chamber.IsFull && !Chamber.IsSpent;
            // When the hammer is forward, or when a live round sits behind a cocked, closed
            // breech, the anchor is refreshed every frame. No displacement accumulates then, so
            // racking cannot open the breech.
            bool chamberedRoundClipping = m_isHammerCocked && hasLiveRound && m_state == BreechRifleState.HammerBackBreechClosed;
            bool resetDistance = !m_isHammerCocked || chamberedRoundClipping;
            if (resetDistance || m_lastDistanceBetweenGrips < 0f)
            {
                m_lastDistanceBetweenGrips = currentDistance;
            }
            else
            {
                // Relative velocity between the two hands
                Vector3 relativeVel = hand.Input.VelLinearWorld - AltGrip.m_hand.Input.VelLinearWorld;

                // Limit the per-frame distance change to what the relative hand speed allows
                float maxAllowedChange = relativeVel.magnitude * Time.deltaTime * 2.0f;
                // Positive when the palms move closer, which pushes toward open; moving apart
                // reduces the displacement toward closed.
                float distanceChange = Mathf.Clamp(m_lastDistanceBetweenGrips - currentDistance, -maxAllowedChange, maxAllowedChange);

                m_lastDistanceBetweenGrips = currentDistance;

                // Accumulate Racking Displacement
                m_rackingDisplacement += distanceChange;
                m_rackingDisplacement = Mathf.Clamp(m_rackingDisplacement, 0f, RackingDistanceForFullPull);

                // Deadzone the bottom and snap the top (configurable)
                if (m_rackingDisplacement < RackingDeadzoneFraction * RackingDistanceForFullPull)
                {
                    m_rackingDisplacement = 0f;
                }

                if (m_rackingDisplacement > RackingSnapFraction * RackingDistanceForFullPull)
                {
                    m_rackingDisplacement = RackingDistanceForFullPull;
                }

                // Max keeps the division finite if the full-pull distance is set to zero.
                leverProgress = m_rackingDisplacement / Mathf.Max(0.0001f, RackingDistanceForFullPull);

                // Intermediate progress leaves the lever target unchanged; only the two ends
                // switch the state.
                if (leverProgress >= 1f && m_state == BreechRifleState.HammerBackBreechClosed)
                {
                    // Fully open breech
                    m_tarLeverRot = LeverAngleRange.x;
                    m_state = BreechRifleState.HammerBackBreechOpen;
                    PlayAudioEvent(FirearmAudioEventType.BreachOpen, 1f);
                    Chamber.IsAccessible = true;
                    EjectRound();
                    // Reset anchor here so it doesn't immediately close again
                    m_lastDistanceBetweenGrips = currentDistance;
                }
                else if (leverProgress <= 0f && m_state == BreechRifleState.HammerBackBreechOpen)
                {
                    // Fully close breech
                    m_tarLeverRot = LeverAngleRange.y;
                    m_state = BreechRifleState.HammerBackBreechClosed;
                    CloseCustomBreech();
                    // Reset anchor here so it doesn't immediately open again
                    m_lastDistanceBetweenGrips = currentDistance;
                }
            }
        }

        private void UpdateHammerPhysics()
        {
            if (!Hammer) return;

            Quaternion target = Quaternion.Euler(m_tarHammerRot, 0f, 0f);
            // Picks the cock speed when the target angle is above the hammer's current x angle,
            // and the return speed otherwise.
            float speed = (m_tarHammerRot > Hammer.localEulerAngles.x) ? hammerCockSpeed : hammerReturnSpeed;

            // The step is capped at speed × deltaTime degrees, for example 45 × 0.011 ≈ 0.5
            // degrees per frame at the default cock speed.
            Hammer.localRotation = Quaternion.RotateTowards(
                Hammer.localRotation,
                target,
                speed * Time.deltaTime
            );
        }

        private void CockHammer()
        {
            m_tarHammerRot = HammerRots.x;
            m_isHammerCocked = true;
            PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
            // Always leaves the breech closed, whatever state preceded.
            m_state = BreechRifleState.HammerBackBreechClosed;
        }

        private void DropHammer()
        {
            m_tarHammerRot = HammerRots.y;
            m_isHammerCocked = false;
            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);

            // With an empty chamber, dropping the hammer only plays its sound.
            if (Chamber.IsFull)
            {
                Fire();
            }
        }

        private void DecockHammer()
        {
            // Same hammer motion and sound as a drop, but it never fires.
            m_tarHammerRot = HammerRots.y;
            m_isHammerCocked = false;
            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);
        }

        private void CloseCustomBreech()
        {
            PlayAudioEvent(FirearmAudioEventType.BreachClose, 1f);
            // The next fixed step copies this into IsBreachOpenForGasOut.
            Chamber.IsAccessible = false;
        }

        private void EjectRound()
        {
            // An empty or missing chamber makes opening the breech eject nothing.
            if (Chamber == null || !Chamber.IsFull) return;

            if (!Chamber.IsSpent && bypassUnfiredEjection)
            {
                return; // Leave unspent rounds in the chamber
            }

            PlayAudioEvent(FirearmAudioEventType.BipodOpen, 1f);
            // The round leaves EjectOffset metres along the chamber's forward axis, at EjectSpeed
            // along that axis, with a right-axis spin vector.
            Chamber.EjectRound(
                Chamber.transform.position + Chamber.transform.forward * EjectOffset,
                Chamber.transform.forward * EjectSpeed,
                Vector3.right,
                false
            );
        }

        private void Fire()
        {
            // If Chamber.Fire reports false, nothing follows: no projectile, smoke, recoil or
            // sound.
            if (!Chamber.Fire()) return;

            Fire(Chamber, GetMuzzle(), true);
            FireMuzzleSmoke();

            Recoil(IsTwoHandStabilized(), IsForegripStabilized(), IsShoulderStabilized());
            PlayAudioGunShot(Chamber.GetRound(), GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);
        }

        public override List<FireArmRoundClass> GetChamberRoundList()
        {
            // Only a live round is reported; an empty or spent chamber returns null rather than an
            // empty list.
            if (Chamber.IsFull && !Chamber.IsSpent)
            {
                List<FireArmRoundClass> list = new List<FireArmRoundClass>();
                list.Add(Chamber.GetRound().RoundClass);
                return list;
            }
            return null;
        }

        public override void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
            // Only the first round class is used, and an empty list leaves the chamber unchanged.
            if (rounds.Count > 0)
            {
                Chamber.Autochamber(rounds[0]);
            }
        }

        private void UpdateTriggerVisuals()
        {
            if (!Trigger) return;

            // With TriggerRots (0, 20), a half pull of 0.5 gives 10 degrees.
            float ang = Mathf.Lerp(TriggerRots.x, TriggerRots.y, m_triggerVal);
            Trigger.localEulerAngles = new Vector3(ang, 0f, 0f);
        }

        private void HandleSwipeInteractions(FVRViveHand hand)
        {
            // Swipe cocking is skipped when it is disabled, when there is no other hand, or when
            // the rifle is unheld or two-hand stabilized.
            if (!UseSwipeToInteract || hand.OtherHand == null) return;
            if (!IsHeld || IsTwoHandStabilized()) return;

            FVRViveHand otherHand = hand.OtherHand;
            Vector3 otherVel = otherHand.Input.VelLinearWorld;

            float dist = Vector3.Distance(Hammer.position, otherHand.PalmTransform.position);
            if (dist > SwipeInteractionDistance || otherVel.magnitude <= SwipeVelocityThreshold) return;

            // Zero degrees means the other hand moves straight along the rifle's backward axis.
            float angle = Vector3.Angle(otherVel, -transform.forward);
            if (angle < SwipeAngleThreshold)
            {
                // Cock hammer if it is forward
                if (m_state == BreechRifleState.HammerForward)
                {
                    CockHammer();
                }
            }
        }
    }
}
