/*
 * Turns pointer drags into an aim line and pointer presses into shots. Each LateUpdate first
 * checks whether aiming is allowed. If not, it clears the shared trajectory and the aim line.
 * While dragging, GetTrajectory circle-casts from the active bubble toward the pointer, mirroring
 * the direction at each bounce, and the aim line draws a trimmed copy of that path. On a press
 * with a usable path, the next bubble is dequeued and a coroutine moves it waypoint by waypoint,
 * then raises the landed event. Init must run before LateUpdate, because board and bubbleQueue are
 * read there without null checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter {
    public sealed class BubbleLauncher : MonoBehaviour {
        /// <summary>
        /// basic trims the drawn line to three points and bounces2 trims it to four. infinite and
        /// Static are not trimmed here. aimLine.isNormal is true only for basic.
        /// </summary>
        public enum AimLineMode {
            basic,
            bounces2,
            infinite,
            Static
        }

        /// <summary>
        /// Setting this field directly, as from the inspector, skips the aimLine.isNormal update
        /// that the aimLineMode property performs.
        /// </summary>
        [SerializeField] private AimLineMode m_aimLineMode;

        [SerializeField] private AudioClip bounceSfx;

        [SerializeField] private AimLine aimLine;
        public AudioClip bubbleFireSfx;

        /// <summary>
        /// Raised after the shot coroutine has set shooting and fired the animator trigger, but
        /// before the bubble has moved.
        /// </summary>
        public event Action<IBubble> BubbleThrownEvent;
        /// <summary>
        /// Arguments are the thrown bubble and trajectoryData.HitBubble. HitBubble can be null when
        /// the cast hit an object with no BaseBubble.
        /// </summary>
        public event Action<IBubble, IBubble> BubbleLandedEvent;

        /// <summary>
        /// Distance by which the drawn line's first point is pushed along the first segment, so the
        /// line starts ahead of the bubble.
        /// </summary>
        public float aimLineOffset = 0.8f;
        /// <summary>
        /// Fraction of board.cellRadius used for the narrower second cast. For example, cellRadius
        /// 0.5 gives a radius of 0.2.
        /// </summary>
        public float smallBubbleRadiusFactor = 0.4f;
        /// <summary>
        /// World units per second. At 60 fps, 30 moves the bubble about 0.5 units per frame.
        /// </summary>
        private float m_shootingSpeed = 30f;

        public AimLineMode aimLineMode {
            get { return m_aimLineMode; }
            set {
                m_aimLineMode = value;
                aimLine.isNormal = m_aimLineMode == AimLineMode.basic;
            }
        }

        public float shootingSpeed {
            get { return m_shootingSpeed; }
            set { m_shootingSpeed = value; }
        }

        public IBoard board { get; set; }
        public BubbleQueue bubbleQueue { get; set; }

        public bool shootingEnabled { get; set; }

        public bool shootingLocked { get { return InputLocker.IsLocked(InputLocker.Inputs.SHOOT); } }

        public IBubble lastBubbleShot { get; private set; }

        /// <summary>
        /// Filled by LateUpdate while aiming and read on the next press. The shot copies the list
        /// first, so later Clear calls do not affect a flight.
        /// </summary>
        private TrajectoryData trajectoryData;

        /// <summary>
        /// True from the coroutine's start until the bubble has landed. It blocks aiming and blocks
        /// overlapping shots.
        /// </summary>
        private bool shooting;

        public void Init(IBoard board, BubbleQueue bubbleQueue) {
            this.board = board;
            this.bubbleQueue = bubbleQueue;

            trajectoryData.WayPoints = new List<Vector2>();
        }

        private void OnDisable() {
            aimLine.Clear();
        }

        /// <summary>
        /// The coroutine runs synchronously up to its first yield. This sets shooting before the
        /// sound, lastBubbleShot and BubbleThrownEvent below.
        /// </summary>
        private void Shoot(IBubble thrownBubble, TrajectoryData trajectoryData, float speed) {
            if (shooting) {
                LogIt.Error(this, "Attempting to Shoot while we are already shooting.");
                return;
            }

            StartCoroutine(ShootBubbleCoroutine(thrownBubble, trajectoryData, speed));

            if (bubbleFireSfx) {
                AudioManager.instance.PlaySoundEffect(bubbleFireSfx);
            }

            lastBubbleShot = thrownBubble;

            if (BubbleThrownEvent != null) {
                BubbleThrownEvent(thrownBubble);
            }
        }

        /// <summary>
        /// Only fires the queue animator trigger. yield break makes the nested coroutine finish at
        /// once, so flight starts a frame later.
        /// </summary>
        private IEnumerator PreBubbleShootingSequence(IBubble bubble) {
            // prepare bubbles that require fire sequence animation before actual physical fire
            if (bubbleQueue.bubbleQueueAnimator) {
                bubbleQueue.bubbleQueueAnimator.SetTrigger("fire");
            }

            yield break;
        }

        private IEnumerator ShootBubbleCoroutine(IBubble bubble, TrajectoryData trajectoryData, float speed) {
            // A snapshot is needed because LateUpdate clears trajectoryData.WayPoints right after
            // Shoot returns.
            var waypoints = trajectoryData.WayPoints.ToArray();

            shooting = true;

            yield return StartCoroutine(PreBubbleShootingSequence(bubble));

            // shoot bubble
            Transform bubbleTransform = bubble.gameObject.transform;

            // Bubbles implementing IDontLandOnBoard can stop mid-flight through isDone, and they
            // call FinishedTrajectory instead of raising the landed event.
            var idontLandOnBoard = bubble as IDontLandOnBoard;
            var notifyShot = bubble as INotifyWhenShot;
            if (notifyShot != null) {
                notifyShot.NotifyShot();
            }

            
            // Index 0 is the launch point where the bubble already sits, so movement starts toward
            // waypoint 1.
            for (int i = 1; i < waypoints.Length; i++) {
                Vector2 currentWaypoint = waypoints[i];

                // Recomputed from the bubble's actual position at each waypoint, so small
                // overshoots do not accumulate.
                Vector2 direction = (currentWaypoint - (Vector2)bubbleTransform.position).normalized;
                bool reachedWaypoint = false;

                while (!reachedWaypoint && (idontLandOnBoard == null || !idontLandOnBoard.isDone)) {
                    float distance = ((Vector2)bubbleTransform.position - currentWaypoint).magnitude;
                    Vector2 moveDelta = direction*speed*Time.deltaTime;
                    // The final step is clamped so the bubble lands exactly on the waypoint. For
                    // example, speed 30 and deltaTime 0.02 give 0.6; with 0.25 left, the step
                    // becomes 0.25 and the loop ends.
                    if (moveDelta.magnitude > distance) {
                        moveDelta = Vector2.ClampMagnitude(moveDelta, distance);
                        reachedWaypoint = true;
                    }

                    bubbleTransform.position += (Vector3)moveDelta;

                    yield return null;
                }
                // Every waypoint except the last is a bounce point, so a path with n points plays
                // the bounce sound n−2 times.
                if (i != waypoints.Length - 1) {
                    OnBubbleHitWall();
                }
            }

            if (idontLandOnBoard == null) {
                // snap bubble to the board and attach it to hit bubble
                OnBubbleLanded(bubble, trajectoryData.HitBubble);
            } else {
                idontLandOnBoard.FinishedTrajectory();
            }


            // Listeners of BubbleLandedEvent run while shooting is still true.
            shooting = false;
        }

        private void OnBubbleHitWall() {
            if (bounceSfx) {
                AudioManager.instance.PlaySoundEffect(bounceSfx);
            }
        }

        /// <summary>
        /// With no subscriber the landing is only logged, and the bubble stays where it stopped.
        /// </summary>
        private void OnBubbleLanded(IBubble thrownBubble, IBubble hitBubble) {
            if (BubbleLandedEvent == null) {
                LogIt.Error(this, "OnBubbleLanded has no listeners.");
                return;
            }
            BubbleLandedEvent(thrownBubble, hitBubble);
        }

        /// <summary>
        /// Goes through the property so that aimLine.isNormal is reset as well.
        /// </summary>
        public void Finish() {
            aimLine.Clear();
            aimLineMode = AimLineMode.basic;
        }

        /// <summary>
        /// WayPoints holds the launch point, then bounce points, then usually the landing centre.
        /// HitBubble is what the final cast touched.
        /// </summary>
        public struct TrajectoryData {
            public List<UnityEngine.Vector2> WayPoints;
            public IBubble HitBubble;
        }

        /// <summary>
        /// -1 is the mouse pointer id for EventSystem queries, and 0 is the first touch.
        /// </summary>
        public int fingerId { get { return Input.mousePresent ? -1 : 0; } }

        bool isApplicationFocus = true;

        /// <summary>
        /// The parameter is Unity's has-focus flag. Losing focus blocks both aiming and firing.
        /// </summary>
        void OnApplicationFocus(bool pauseState) {
            isApplicationFocus = pauseState;
        }

        private void LateUpdate() {
            // when pointer is over UI, we shouldn't react to shooting stuff
            if (EventSystem.current.IsPointerOverGameObject(this.fingerId)) {
                // Recreated if null, otherwise emptied, so that a later press cannot fire a stale
                // path.
                if (trajectoryData.WayPoints == null) {
                    trajectoryData.WayPoints = new List<Vector2>();
                } else {
                    trajectoryData.WayPoints.Clear();
                }
                aimLine.Clear();
                return;
            }


            if (shooting || bubbleQueue.isAnimating || bubbleQueue.activeBubble == null || !shootingEnabled ||
                shootingLocked || !isApplicationFocus) {
                if (trajectoryData.WayPoints == null) {
                    trajectoryData.WayPoints = new List<Vector2>();
                } else {
                    trajectoryData.WayPoints.Clear();
                }
                aimLine.Clear();
                return;
            }

            Vector3 target;
            bool down;
            bool drag;
            int fingerId;

            MouseInput.GetMouse(out target, out down, out drag, out fingerId);

            // Only pointer ids below 2 update the aim.
            if (drag && fingerId < 2) {
                // On failure the out struct can hold partial waypoints, which is why the failure
                // branch clears them.
                bool isTrajectorySuccessful = GetTrajectory(bubbleQueue.activeBubble.gameObject.transform.position, target - bubbleQueue.activeBubble.gameObject.transform.position, false, out trajectoryData);

                aimLine.SetColorMask(bubbleQueue.activeBubble.bubbleColorMask);
                if (isTrajectorySuccessful) {
                    // Edits are made to this copy so the drawn line differs from the path the
                    // bubble will fly. wayPoints below is the same list, not a second copy.
                    var originalWayPoints = new List<Vector2>(trajectoryData.WayPoints);
                    var wayPoints = originalWayPoints;
                    // For example, a first segment from (0,0) to (0,5) with offset 0.8 starts the
                    // drawn line at (0,0.8).
                    wayPoints[0] += (wayPoints[1] - wayPoints[0]).normalized * aimLineOffset;
                    // The drawn end is pushed one cell radius past the landing centre along the
                    // last segment.
                    wayPoints[wayPoints.Count - 1] += (wayPoints[wayPoints.Count - 1] - wayPoints[wayPoints.Count - 2]).normalized * board.cellRadius;

                    // Basic mode shows the first bounce plus a short stub. When that segment is
                    // longer than 1, it is set to exactly 2 units. A path with no bounce is drawn
                    // in full.
                    if (wayPoints.Count >= 3 && m_aimLineMode == AimLineMode.basic) {
                        if (wayPoints.Count > 3) {
                            wayPoints.RemoveRange(3, wayPoints.Count - 3);
                        }
                        float removeDistance = 2f;
                        var diff = wayPoints[2] - wayPoints[1];
                        if (diff.magnitude > 1) {
                            wayPoints[2] = wayPoints[1] + (wayPoints[2] - wayPoints[1]).normalized * removeDistance;
                        }
                    } else if (wayPoints.Count >= 4 && m_aimLineMode == AimLineMode.bounces2) {
                        if (wayPoints.Count > 4) {
                            wayPoints.RemoveRange(4, wayPoints.Count - 4);
                        }
                        float removeDistance = 2f;
                        var diff = wayPoints[3] - wayPoints[2];
                        if (diff.magnitude > 1) {
                            wayPoints[3] = wayPoints[2] + (wayPoints[3] - wayPoints[2]).normalized * removeDistance;
                        }
                    }

                    aimLine.bubbleBeingHit = trajectoryData.HitBubble;
                    aimLine.SetWorldSpacePoints(wayPoints.ToArray());

                    // A ColorClearBoosterBubble must hit a bubble that is not one of these types.
                    // Otherwise the waypoints are emptied, so the press check below fails, and the
                    // line is shown as disabled.
                    if (bubbleQueue.activeBubble is ColorClearBoosterBubble &&
                        (trajectoryData.HitBubble == null ||
                         trajectoryData.HitBubble is FreezeBallBubble ||
                         trajectoryData.HitBubble is ItemBubble ||
                         trajectoryData.HitBubble is NpcBubble)) {
                        trajectoryData.WayPoints.Clear();
                        aimLine.isDisabled = true;
                    } else {
                        aimLine.isDisabled = false;
                    }
                } else {
                    trajectoryData.WayPoints.Clear();
                    aimLine.Clear();
                }
            }

            // Uses whatever trajectory was last computed, so a press on a frame without a drag
            // fires the path from the latest drag.
            if (down && isApplicationFocus) {
                LogIt.Garth(this, "trajectoryData has " + trajectoryData.WayPoints.Count + " waypoints.");

                // At least two points are needed: the launch point and one destination.
                if (trajectoryData.WayPoints.Count >= 2) {
                    var nextBubble = bubbleQueue.Dequeue();

                    // Bubbles that do not land recompute their path with a mask of only the pool
                    // and ice-ball layers. Other layers are passed through.
                    bool ignoreBubbles = nextBubble as IDontLandOnBoard != null;
                    if (!ignoreBubbles) {
                        Shoot(nextBubble, trajectoryData, shootingSpeed);
                    }
                    else {
                        GetTrajectory(nextBubble.gameObject.transform.position, target - nextBubble.gameObject.transform.position, ignoreBubbles, out trajectoryData);
                        Shoot(nextBubble, trajectoryData, shootingSpeed);
                    }
                }

                // Cleared after every press, whether or not a shot happened. Shoot has already
                // taken its snapshot.
                trajectoryData.WayPoints.Clear();
                aimLine.Clear();
            }
        }

        /// <summary>
        /// Returns false, leaving partial data, for rejected angles, casts that hit nothing, or ten
        /// casts without finishing.
        /// </summary>
        public bool GetTrajectory(Vector2 initialPoint, Vector2 direction, bool ignoreBubbles, out TrajectoryData trajectoryData) {
            trajectoryData = new TrajectoryData();
            trajectoryData.WayPoints = new List<Vector2>();


            const float minAngle = 25f;
            float angle = Vector2.Angle(Vector2.right, direction);

            // Rejects downward aims and aims within 25° of horizontal. For example, (1,0.3) is
            // about 16.7° and fails, while (-1,1) is 135°, leaving 45°, and passes.
            if (direction.y < 0 || angle < minAngle || 180 - angle < minAngle) {
                return false;
            }

            var tempPoint = initialPoint;
            trajectoryData.WayPoints.Add(tempPoint);
            direction = direction.normalized;

            float bigCellRadius = board.cellRadius;
            float smallCellRadius = bigCellRadius*smallBubbleRadiusFactor;

            int raycastCount = 0;

            const int raycastLayer = 10;
            const int wallLayer = 8;
            const int poolLayer = 11;
            const int iceBallLayer = 12;
            const int smallItemLayer = 20;
            

            // Each layer number sets one bit.
            int layerMask;
            if (ignoreBubbles) {
                layerMask = (1 << poolLayer) | (1 << iceBallLayer);
            } else {
                layerMask = (1 << poolLayer) | (1 << iceBallLayer) | (1 << wallLayer) | (1 << smallItemLayer);
            }

            const int loopLimit = 10;

            bool terminateWithSuccess = false;
            // Each pass casts along the current direction, appends a hit point and mirrors x. A
            // hit on the pool layer is treated as a bounce, and any other hit ends the path.
            while (!terminateWithSuccess) {
                Vector2 hitPoint;

                // The 0.1 start offset keeps the cast from immediately hitting the surface it just
                // left.
                var bigCircle = Physics2D.CircleCast(tempPoint + direction*0.1f, bigCellRadius, direction,
                    Mathf.Infinity, layerMask);
                if (bigCircle.collider) {
                    hitPoint = bigCircle.centroid;

                    // A wide hit on a non-pool object is rechecked with a narrower circle. If the
                    // narrow cast reaches the pool layer first, it was a graze, and the path
                    // bounces off the pool layer instead.
                    if (bigCircle.collider.gameObject.layer != poolLayer) {
                        var smallCircle = Physics2D.CircleCast(tempPoint, smallCellRadius, direction, Mathf.Infinity,
                            layerMask);
                        if (smallCircle.collider.gameObject.layer == poolLayer) {
                            var bigCircle2 = Physics2D.CircleCast(tempPoint + direction*0.1f, bigCellRadius, direction,
                                Mathf.Infinity, 1 << poolLayer);
                            if (bigCircle2.collider) {
                                hitPoint = bigCircle2.centroid;
                            }
                        } else {
                            if (smallCircle.collider.gameObject.layer == smallItemLayer) {
                                // The small-circle centroid plus its radius approximates the
                                // contact point. With centroid (0,8), radius 0.2, cellRadius 0.5
                                // and direction (0,1), small items give (0,8.7) and others give
                                // (0,7.7).
                                hitPoint = smallCircle.centroid + smallCellRadius*direction + direction*bigCellRadius;
                            } else {
                                hitPoint = smallCircle.centroid + smallCellRadius*direction - direction*bigCellRadius;    
                            }
                            

                            terminateWithSuccess = true;

                            trajectoryData.HitBubble =
                                smallCircle.collider.gameObject.GetComponentInChildren<BaseBubble>();

                            // Breaking here drops this landing point, so the path ends at the last
                            // bounce. With no bounce, only one point remains and the check below
                            // fails.
                            if (hitPoint.y < tempPoint.y) {
                                // the trajectory is heading downwards
                                break;
                            }
                        }
                    }
                } else {
                    return false;
                }

                trajectoryData.WayPoints.Add(hitPoint);

                // Mirrors off a vertical surface: (0.6,0.8) becomes (-0.6,0.8).
                direction = new Vector2(-direction.x, direction.y);
                tempPoint = trajectoryData.WayPoints[trajectoryData.WayPoints.Count - 1];


                // The counter also increments on the finishing pass, so a tenth cast fails even if
                // it lands.
                if (++raycastCount == loopLimit) {
                    Debug.LogWarning("Going On Infinite Loop. Breaking the loop.");
                    return false;
                }
            }

            // Only reached through the downward break before any bounce was recorded.
            if (trajectoryData.WayPoints.Count < 2) {
                LogIt.Error("BubbleLauncher",
                    "Cannot have a trajectory with " + trajectoryData.WayPoints.Count + " points. Went through " + raycastCount + " raycasts.");

                trajectoryData.WayPoints.Clear();

                trajectoryData.HitBubble = null;

                return false;
            }

            return true;
        }
    }
}
