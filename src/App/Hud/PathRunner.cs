/*
 * Moves a runner along a spline track by accumulated distance and turns each step into a grounded
 * or airborne pose, while running a prompt game over the level's track items. Advance adds
 * Velocity times the time step to Distance and samples the track at that distance. It folds the
 * pending inputs set on RunnerBase into the current item's inputs and scores the item when it ends
 * or is already matched. It then raycasts for ground, integrates height, speed and a smoothed up
 * vector, and hands the resulting position and frame to Track. UpdateView reads Track at an
 * interpolation alpha and redraws the item's progress bar. The first Advance call seeds
 * PreviousPosition and the normals ring, and every later step builds on that state.
 */
using System.Collections.Generic;

using UnityEngine;

namespace App.Hud {
    public class PathRunner : RunnerBase {
        private const float DragCoefficient = 0.00015f;
        private const float BaseThrust = 1f;
        private const float Gravity = -10f;
        private const float JumpScale = 2f;
        /// <summary>
        /// Position from the previous Advance call; the next step's height integration, ray start
        /// and heading all start from it.
        /// </summary>
        public ClientUpdate.Vector3D PreviousPosition;
        public ClientUpdate.CameraPose CurrentFrame;
        public float LaneOffset;
        private ClientUpdate.Vector3D heading;
        /// <summary>
        /// Stays set until the first Advance call has seeded PreviousPosition and recentNormals.
        /// </summary>
        private bool firstStep = true;
        private bool grounded;
        private float airTime;
        private global::App.Achievements.TrackDataLoader.TrackDataItem currentItem;
        private int normalIndex;
        /// <summary>
        /// Fixed-size ring of recent surface normals, filled with 15 entries on the first step and
        /// then overwritten in place via normalIndex modulo its count.
        /// </summary>
        private List<ClientUpdate.Vector3D> recentNormals = new List<ClientUpdate.Vector3D>();
        private float lateralOffset;
        private float targetLateral;
        private float steerInput;
        private float liftInput;
        private bool jumpRequested;
        /// <summary>
        /// True once the current item has been scored, so each item is scored at most once until a
        /// different item begins.
        /// </summary>
        private bool itemResolved;
        private string[] hintTexts;
        private ClientUpdate.Vector3D trackDirection;
        private float verticalSpeed;
        /// <summary>
        /// Last progress bar step drawn by UpdateView, so the label is rewritten only when the step
        /// changes.
        /// </summary>
        private int progressStep;
        /// <summary>
        /// Item progress at which the first nonzero pending input arrived; zero means no input yet
        /// for this item.
        /// </summary>
        private float inputProgress;

        public PathRunner(global::Physics.PhysicsWorld physics, RaceWorld session)
            : base(physics, session) {
        }

        public override ClientUpdate.Vector3D SamplePosition() {
            return this.Track.b();
        }

        public override ClientUpdate.CameraPose SampleFrame() {
            return this.Track.C();
        }

        public override ClientUpdate.Vector3D CurrentPosition() {
            return this.SamplePosition();
        }

        public override ClientUpdate.Vector3D CurrentRotation() {
            return this.SamplePosition();
        }

        public override ClientUpdate.Vector3D DefaultPosition() {
            return global::ClientUpdate.Vector3D.agR;
        }

        public override ClientUpdate.Vector3D DefaultRotation() {
            return global::ClientUpdate.Vector3D.agr;
        }

        public override bool CanJump() {
            return false;
        }

        public override void UpdateView(float alpha) {
            this.PlayerTransform.position = this.Track.A(alpha).A();
            this.PlayerTransform.rotation = this.Track.a(alpha).A();
            if (this.currentItem != null && !this.itemResolved) {
                // progress is the fraction of the item covered, e.g. Distance 130 between
                // StartDistance 100 and EndDistance 150 gives 0.6, step 6, a yellow bar and
                // BuildProgressBar(7); step 8 turns orange and step 9 or above red.
                var progress = (this.Distance - this.currentItem.StartDistance) / (this.currentItem.EndDistance - this.currentItem.StartDistance);
                var step = (int)(progress * 10f);
                if (step != this.progressStep) {
                    var label = GameObject.Find("guiprogress").GetComponent<GUIText>();
                    // When the label is missing, progressStep is left unchanged, so the redraw is
                    // tried again on the next call.
                    if (label != null) {
                        if (step > 7) {
                            if (step > 8)
                                label.color = Color.red;
                            else label.color = new Color(1f, 0.5f, 0f);
                        } else label.color = Color.yellow;
                        label.text = this.BuildProgressBar(step + 1);
                        this.progressStep = step;
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the inputs gathered for the current item satisfy it: MathUtil.G of
        /// steerInput and liftInput must equal MathUtil.G of Curvature and Camber, and a jump must
        /// have been requested exactly when IsJump is nonzero; with no current item it returns
        /// false.
        /// </summary>
        private bool MatchesCurrentItem() {
            if (this.currentItem == null) return false;
            if (global::ClientUpdate.MathUtil.G(this.steerInput) != global::ClientUpdate.MathUtil.G(this.currentItem.Curvature) || global::ClientUpdate.MathUtil.G(this.liftInput) != global::ClientUpdate.MathUtil.G(this.currentItem.Camber)) return false;
            if (this.jumpRequested != (this.currentItem.IsJump != 0f)) return false;
            return true;
        }

        public override void Advance(float deltaTime) {
            {
                // Distance grows by Velocity times deltaTime; the track is then sampled at that
                // distance rather than by following the previous position.
                var step = this.Velocity * deltaTime;
                this.Distance += step;
                // When heading.C() gives zero, heading is seeded from the tangent at parameter 0
                // so the slope term further down has a direction.
                if (this.heading.C() == 0f)
                    this.TrackSampler.TryGetTangent(out this.heading, 0f);

                var debugText = GameObject.Find("guidebug").GetComponent<GUIText>();
                if (debugText != null) {
                    // The debug label shows the truncated distance, e.g. 42.9 shows "dist: 42".
                    debugText.text = "dist: " + (int)(this.Distance);
                }

                var position = this.TrackSampler.GetPositionAtLength(this.Distance);
                var trackParam = this.TrackSampler.GetNormalizedTime(this.Distance);
                this.TrackSampler.TryGetTangent(out this.trackDirection, trackParam);
                this.trackDirection.B();

                // side is built from agR and the track direction, and lateralOffset times side
                // later shifts the sampled position sideways.
                var side = global::ClientUpdate.Vector3D.A(global::ClientUpdate.Vector3D.agR, this.trackDirection);
                side.B();

                var progress = 0f;
                // Pending inputs count toward an item only while one is current; they are cleared
                // below in every case, so input arriving between items is dropped.
                if (this.currentItem != null) {
                    progress = (this.Distance - this.currentItem.StartDistance) / (this.currentItem.EndDistance - this.currentItem.StartDistance);
                    if (this.inputProgress == 0f) {
                        // inputProgress records only the first input of an item because it is set
                        // only while still zero; scoring later compares it with the progress at
                        // that time.
                        if (this.PendingJumpBoost != 0f || this.PendingDrop != 0f || this.PendingBonus != 0f || this.PendingSlideBoost != 0f)
                            this.inputProgress = progress;
                    }
                    
                    this.steerInput += this.PendingJumpBoost;
                    this.steerInput += this.PendingSlideBoost;
                    this.liftInput += this.PendingDrop;
                    if (this.PendingBonus > 0f)
                        this.jumpRequested = true;
                }
                this.PendingBonus = 0f;
                this.PendingJumpBoost = 0f;
                this.PendingSlideBoost = 0f;
                this.PendingDrop = 0f;

                if (this.Level != null) {
                    var item = this.Level.FindItemAt(this.Distance);
                    // An item is scored either when Distance moves to a different item or as soon
                    // as the gathered inputs already match it, whichever comes first.
                    if (!global::App.Achievements.TrackDataLoader.TrackDataItem.ItemsEqual(item, this.currentItem) || this.MatchesCurrentItem()) {
                        if (this.currentItem != null && !this.itemResolved) {
                            if (this.MatchesCurrentItem()) {
                                var inputLag = global::ClientUpdate.MathUtil.A(this.inputProgress - progress);
                                // A speed bonus needs the item past halfway and a small input lag,
                                // e.g. progress 0.8 multiplies Velocity by 1.08.
                                if (progress > 0.5f && inputLag < 0.2f) {
                                    this.Velocity *= 1f + progress * 0.1f;
                                    global::Core.Logger.e("Speed bonus");
                                }

                                targetLateral = this.currentItem.Curvature;
                                // PendingBonus was cleared earlier in this call, so this value
                                // feeds only the grounded jump check near the end of the same
                                // step.
                                if (this.jumpRequested)
                                    this.PendingBonus = 1f;
                            }
                            else {
                                global::Core.Logger.e("MISSED, x=" + steerInput + ", y=" + liftInput + ", j=" + jumpRequested);
                                // A missed item cuts speed by 30 percent, e.g. Velocity 10 becomes
                                // 7.
                                this.Velocity *= 0.7f;
                            }

                            var label = GameObject.Find("guihints").GetComponent<GUIText>();
                            if (label != null)
                                label.text = string.Empty;

                            label = GameObject.Find("guiprogress").GetComponent<GUIText>();
                            if (label != null)
                                label.text = string.Empty;

                            // Inputs are reset and itemResolved is set so the same item is not
                            // scored again while Distance stays inside it.
                            steerInput = 0f;
                            liftInput = 0f;
                            this.jumpRequested = false;
                            this.inputProgress = 0f;
                            itemResolved = true;
                        }
                    }

                    // On entering a new item the hint label shows its prompt; the curvature sign
                    // is checked before camber, and " & JUMP!" is appended when IsJump is nonzero.
                    if (!global::App.Achievements.TrackDataLoader.TrackDataItem.ItemsEqual(item, currentItem) && item != null) {
                        var hints = GameObject.Find("guihints").GetComponent<GUIText>();
                        if (hints != null) {
                            var suffix = string.Empty;
                            if (item.IsJump != 0f) {
                                suffix = " & JUMP!";
                            }
                            if (item.Curvature < 0f)
                                hints.text = "<" + suffix;
                            else if (item.Curvature > 0f)
                                hints.text = ">" + suffix;
                            else if (item.Camber > 0f)
                                hints.text = "^" + suffix;
                            else if (item.Camber < 0f)
                                hints.text = "v" + suffix;
                            else
                                hints.text = item.IsJump != 0f ? "JUMP!" : string.Empty;
                                
                        }
                        // Inputs gathered for the previous item are cleared so they cannot count
                        // toward this one.
                        steerInput = 0f;
                        liftInput = 0f;
                        this.jumpRequested = false;
                        this.inputProgress = 0f;
                        this.itemResolved = false;
                    }

                    this.currentItem = item;
                }

                if (!this.grounded)
                    this.PendingJumpBoost = 0f;

                // lateralOffset moves toward targetLateral by 0.05 times MathUtil.A of the gap
                // with -1 and 1, then MathUtil.C and MathUtil.b are applied with 5 and -5 before
                // the offset shifts the position along side.
                this.lateralOffset += global::ClientUpdate.MathUtil.A(this.targetLateral - this.lateralOffset, -1f, 1f) * 0.05f;
                this.lateralOffset = global::ClientUpdate.MathUtil.C(5f, this.lateralOffset);
                this.lateralOffset = global::ClientUpdate.MathUtil.b(-5f, this.lateralOffset);
                position += side * this.lateralOffset;

                // First step only: PreviousPosition takes the current position and recentNormals
                // gets 15 copies of agR, which fixes the ring size used by the normals update.
                if (firstStep) {
                    firstStep = false;
                    this.PreviousPosition = position;
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                    this.recentNormals.Add(global::ClientUpdate.Vector3D.agR);
                }

                var rayStart = position;
                // The ray starts from the higher agM of the current and previous positions plus
                // 0.25, and ends 100 units from the position along agR negated.
                if (rayStart.agM < this.PreviousPosition.agM) rayStart.agM = this.PreviousPosition.agM;
                rayStart.agM += 0.25f;
                var rayEnd = position + global::ClientUpdate.Vector3D.agR * -100f;
                {
                    global::Physics.RayHit hit;
                    grounded = this.Physics.A(out hit, rayStart, rayEnd, true);

                    var up = global::ClientUpdate.Vector3D.agr;

                    // The track-sampled agM is discarded; height comes from the previous height
                    // plus a gravity step, e.g. deltaTime 0.02 and verticalSpeed 0 give (-0.2 + 0)
                    // * 0.02 = -0.004.
                    position.agM = this.PreviousPosition.agM;
                    var fall = (Gravity * deltaTime + this.verticalSpeed) * deltaTime;
                    position.agM += fall;

                    if (this.grounded) {
                        // A hit counts as ground only if its agM is no more than 0.05 below the
                        // fallen height, so a surface far below leaves the runner airborne.
                        grounded = hit.aUs.agM >= position.agM - 0.05f;
                    }

                    // Quadratic drag, e.g. Velocity 10 loses 10 * 10 * 0.00015 = 0.015 per step.
                    this.Velocity -= this.Velocity * this.Velocity * DragCoefficient;
                    if (this.grounded) {
                        position.agM = hit.aUs.agM;
                        // The slope term comes from the heading and the agR gravity vector and is
                        // doubled; thrust is 1, or 20 when the hit's aUR.aUe equals 1.
                        var slope = global::ClientUpdate.Vector3D.a(this.heading, global::ClientUpdate.Vector3D.agR * Gravity);
                        slope *= 2f;
                        var thrust = 1f;
                        if (hit.aUR != null && hit.aUR.aUe == 1) {
                            thrust *= 20f;
                        }
                        this.Velocity += (thrust + slope) * deltaTime;
                        this.Velocity = global::ClientUpdate.MathUtil.b(5f, this.Velocity);
                        this.airTime = 0f;
                    }
                    else {
                        this.airTime += deltaTime;
                    }
                    // The newest normal overwrites the oldest slot, agR while airborne; up is agr
                    // plus all 15 entries before B(), so the frame's up changes gradually.
                    this.recentNormals[this.normalIndex % this.recentNormals.Count] = this.grounded ? hit.aUr : global::ClientUpdate.Vector3D.agR;
                    this.normalIndex++;
                    foreach (var normal in this.recentNormals) up += normal;
                    up.B();

                    // Heading follows actual motion; in the air its agM part is scaled by
                    // MathUtil.b of 0 and 1 - airTime/3, e.g. 1.5 s airborne gives 0.5, and a
                    // heading whose C() is below 0.1 falls back to the track direction.
                    this.heading = position - this.PreviousPosition;
                    if (!this.grounded) this.heading.agM *= global::ClientUpdate.MathUtil.b(0f, 1f - (this.airTime / 3f));
                    if (this.heading.C() < 0.1f)
                        this.heading = this.trackDirection;
                    this.heading.B();
                    var right = global::ClientUpdate.Vector3D.A(up, this.heading);
                    var upAxis = global::ClientUpdate.Vector3D.A(this.heading, right);
                    var forward = this.heading;
                    right.B();
                    upAxis.B();
                    forward.B();
                    var basis = new ClientUpdate.FrameBasis(ref right, ref upAxis, ref forward, false);
                    this.CurrentFrame = global::ClientUpdate.CameraPose.A(basis);
                    this.PositionDelta = position - this.PreviousPosition;
                    // verticalSpeed is this step's height change per second passed through
                    // MathUtil.C with 0; a grounded jump bonus then adds 6 times PendingBonus.
                    this.verticalSpeed = (position.agM - this.PreviousPosition.agM) / deltaTime;
                    this.verticalSpeed = global::ClientUpdate.MathUtil.C(0f, this.verticalSpeed);

                    if (this.grounded) {
                        if (this.PendingBonus > 0f) {
                            this.verticalSpeed += 3f * 2f * this.PendingBonus;
                        }
                    }
                    this.PreviousPosition = position;
                    // Passes position and frame to Track, the object UpdateView samples;
                    // PendingBonus is then cleared, so a bonus not used while grounded is lost.
                    this.Track.A(this.PreviousPosition, this.CurrentFrame);
                    this.PendingBonus = 0f;
                }
            }
        }

        public override bool CanAccept(ClientUpdate.CameraPose pose, ClientUpdate.Vector3D position) {
            return true;
        }

        /// <summary>
        /// Builds a 10-slot bar between pipes with '=' per filled slot and two spaces per empty
        /// one, e.g. 3 gives "|===" followed by 14 spaces and "|"; capacity 22 fits the all-empty
        /// case.
        /// </summary>
        private string BuildProgressBar(int filled) {
            var builder = new System.Text.StringBuilder(22);
            builder.Append('|');
            for (var i = 0; i < 10; i++) {
                if (i < filled)
                    builder.Append('=');
                else
                    builder.Append("  ");
            }
            builder.Append('|');
            return builder.ToString();
        }
    }
}
