/*
 * A board bubble that can't be popped. Outside the level editor it spawns with its art shrunk to
 * almost nothing. PlayCastAnimation then flies that art in from a fixed viewport point, grows it
 * to full size and turns on a freeze effect. It then takes over the cell beneath, moves to layer 0
 * and raises CastAnimationCompleted. When dropped, it falls under 2D physics, tweens back to that
 * viewport point, hits the boss, pops and dispatches the drop end event.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class FreezeBallBubble : BaseBubble
    {

        /// <summary>
        /// Prefab placed under artPlacement by OnSpawn; its FreezeBallArtPoolable, if present,
        /// supplies the freeze effect.
        /// </summary>
        [SerializeField]
        private GameObject artPrefab;

        /// <summary>
        /// Raised with this bubble after the cast flight ends and the bubble has moved to layer 0.
        /// </summary>
        public Action<IBubble> CastAnimationCompleted;

        /// <summary>
        /// Viewport coordinates, 0 to 1 on each axis, of the point the art flies in from and the
        /// dropped bubble returns to; the default is centred horizontally and 85% of the way up the
        /// screen.
        /// </summary>
        [SerializeField]
        private Vector2 viewportCastSource = new Vector2(0.5f, 0.85f);

        /// <summary>
        /// Freeze effect taken from the art at spawn, kept inactive until 0.2 seconds into the cast
        /// flight.
        /// </summary>
        private GameObject m_effectParticle;

        public override bool isPoppable {
            get {
                return false;
            }
        }

        private bool isLevelEditor {
            get {
                // Matches any active scene whose name contains "editor" in any letter case, so
                // "LevelEditor" counts.
                return SceneManager.GetActiveScene().name.ToLower().Contains("editor");
            }
        }

        public override void OnSpawn() {
            // Art must be set first, because both branches below read artPlacement or bubbleArt.
            SetArt(artPrefab, artPlacement);

            if (isLevelEditor) {
                // In the editor no cast runs, so the art is shown at full size straight away.
                artPlacement.localScale = Vector3.one;
            }
            else {
                // A tiny nonzero scale hides the art until CastRoutine grows it back to one.
                artPlacement.localScale = 0.00001f * Vector3.one;
                if(bubbleArt.GetComponent<FreezeBallArtPoolable>()) {
                    m_effectParticle = bubbleArt.GetComponent<FreezeBallArtPoolable>().FreezeBubbleEffect;
                    m_effectParticle.SetActive(false);
                }
            }

            base.OnSpawn();
        }

        public void PlayCastAnimation() {
            StartCoroutine(CastRoutine());
        }

        private IEnumerator CastRoutine() {
            if(bubbleArt == null || bubbleArt.transform == null) {
                global::LogIt.Error(this, "null bubbleArt or bubbleArt.transform");
                yield break;
            }

            // The art's placed position becomes the flight target; the art is moved to the cast
            // source and flies back to it.
            Vector3 targetPosition = bubbleArt.transform.position;
            Vector3 viewportPosition = (Vector3)viewportCastSource;
            if(Camera.main == null || Camera.main.transform == null) {
                global::LogIt.Error(this, "null Camera.main or transform");
                yield break;
            }
            // Using the camera-to-art depth puts the start point on the art's own plane: with the
            // art at z 0 and the camera at z -10 the distance is 10, so the returned point has z
            // 0.
            viewportPosition.z = (bubbleArt.transform.position.z - Camera.main.transform.position.z);
            bubbleArt.transform.position = Camera.main.ViewportToWorldPoint(viewportPosition);

            Vector3 startPosition = bubbleArt.transform.position;

            // A random delay of up to one second staggers freeze balls that cast together.
            yield return new WaitForSeconds(UnityEngine.Random.value);

            float elapsedTime = 0;
            while (elapsedTime <= 1) {
                // One eased fraction over one second drives both position and scale, so the art
                // reaches full size as it lands.
                float t = Interpolate.EaseOutSine(0, 1, elapsedTime, 1);

                Vector3 newPosition = Vector3.Lerp(startPosition, targetPosition, t);
                bubbleArt.transform.position = newPosition;

                if (artPlacement != null) {
                    artPlacement.localScale = (t) * Vector3.one;
                }
            
                elapsedTime += Time.deltaTime;
                if(m_effectParticle == null) {
                    global::LogIt.Error(this, "null m_effectParticle");
                } 
                else if(elapsedTime > 0.2f && m_effectParticle.activeSelf == false) {
                    // Switches on once, on the first frame after 0.2 seconds have elapsed.
                    m_effectParticle.SetActive(true);
                }
                yield return null;
            }
            // Snaps to exact end values, since the last loop frame can stop short of t equal to
            // one.
            bubbleArt.transform.position = targetPosition;
            if(artPlacement != null) {
                artPlacement.localScale = Vector3.one;
            }
            yield return null;

            RemoveBubbleUnderneathAndSetLayerToZero();

            if (CastAnimationCompleted != null) {
                CastAnimationCompleted(this);
            }
        }

        /// <summary>
        /// Removes and pools whatever the board reports at this position, then moves this bubble to
        /// layer 0 in the same cell. The old entry must be removed while layer still holds its old
        /// value; otherwise RemoveCell would target layer 0.
        /// </summary>
        private void RemoveBubbleUnderneathAndSetLayerToZero() {
            IBubble bubbleUnderneath = board.GetCell(Position);
            if (bubbleUnderneath != null) {
                board.RemoveCell(bubbleUnderneath.Position, bubbleUnderneath.layer);
                PoolManager.PoolObject(bubbleUnderneath.gameObject);
            }
            VectorHex currentPosition = Position;
            board.RemoveCell(Position, layer);
            layer = 0;
            board.SetCell(currentPosition, this, layer);
        }

        public void SetToFrontLayerForLevelEditor() {
            // Called by FreezeBallPaintable so the editor stores this bubble on layer 1, above the
            // colored bubble at layer 0; CastRoutine later moves it to layer 0.
            layer = 1;
        }

        public override void Pop() {
            
        }

        protected override IEnumerator DropSequenceRoutine() {
            if (!gameObject.activeInHierarchy) {
                global::LogIt.Error(this, "Cannot run DropSequenceRoutine on an inactive gameObject.");
                yield break;
            }
            float minHorizontalForce = -100f;
            float maxHorizontalForce = 100f;
            float minVerticalForce = -50;
            float maxVerticalForce = 50f;
            float minTorque = 0f;
            float maxTorque = 0f;
            float popOnYPosition = -3.5f;
            float minDropDuration = 0.5f;
            float maxDropDuration = 1.0f;

            gameObject.layer = 10;

            // A dynamic body with normal gravity makes the bubble fall; the random push is at most
            // 100 sideways and 50 up or down.
            Rigidbody2D rigidbody2d = gameObject.AddComponent<Rigidbody2D>();
            rigidbody2d.isKinematic = false;
            rigidbody2d.gravityScale = 1;
            
            Vector2 horizontalForce = Vector2.right * UnityEngine.Random.Range(minHorizontalForce, maxHorizontalForce);
            Vector2 verticalForce = Vector2.up * UnityEngine.Random.Range(minVerticalForce, maxVerticalForce);
            Vector2 totalForce = horizontalForce + verticalForce;

            rigidbody2d.AddForce(totalForce);

            float torqueForce = UnityEngine.Random.Range(minTorque, maxTorque);
            rigidbody2d.AddTorque(torqueForce);

            float elapsedTime = 0;
            // Physics runs for a random 0.5 to 1 second before the scripted tween takes over.
            float dropDuration = UnityEngine.Random.Range(minDropDuration, maxDropDuration);
            while(elapsedTime < dropDuration) {
                elapsedTime += Time.deltaTime;
                yield return null;
                // The routine stops with an error if the bubble was deactivated while waiting for
                // the frame.
                if (gameObject.activeInHierarchy) {
                }
                else {
                    global::LogIt.Error(this, "Unexpected destroy during drop.");
                    yield break;
                }
            }

            yield return StartCoroutine(TweenToBossRoutine());

            if (!gameObject.activeInHierarchy) {
                global::LogIt.Error(this, "Unexpected destroy mid drop.");
                yield break;
            }
            BossAnimationController bossAnim = FindObjectOfType<BossAnimationController>();
            if (bossAnim == null) {
                global::LogIt.Error(this, "null bossAnim");
            }
            else {
                bossAnim.GetHit();
            }
            // Removing the body stops gravity from moving the bubble during the pop animation.
            if (rigidbody2d != null) { Destroy(rigidbody2d); }

            yield return StartCoroutine(PopAnimationSequence());
            if (!gameObject.activeInHierarchy) {
                global::LogIt.Error(this, "Unexpected destroy during pop.");
                yield break;
            }
            DispatchDropEndEvent();
        }

        private IEnumerator TweenToBossRoutine() {
            float elapsedTime = 0;
            Vector3 viewportPosition = (Vector3)viewportCastSource;
            viewportPosition.z = (bubbleArt.transform.position.z - Camera.main.transform.position.z);
            Vector3 target = Camera.main.ViewportToWorldPoint(viewportPosition);
            while(elapsedTime <= 0.75f) {
                float t = Interpolate.EaseInExpo(0, 1, elapsedTime, 0.75f);

                elapsedTime += Time.deltaTime;
                // Lerps from the current position each frame, so the bubble closes in faster as t
                // rises; the assignment after the loop makes it land exactly.
                transform.position = Vector3.Lerp(transform.position, target, t);
                yield return null;
            }
            transform.position = target;
        }

        public override Dictionary<string, object> GetSaveData() {
            var info = new Dictionary<string, object>();
            info.Add("col", col);
            info.Add("row", row);
            info.Add("layer", layer);
            return info;
        }

        public override void Load(Dictionary<string, object> saveData) {
            // Convert.ToInt32 also accepts boxed long or double values, so a deserialized 3L
            // becomes 3.
            col = Convert.ToInt32(saveData["col"]);
            row = Convert.ToInt32(saveData["row"]);
            // Save data without a layer entry leaves the current layer unchanged.
            if (saveData.ContainsKey("layer")) {
                layer = Convert.ToInt32(saveData["layer"]);
            }
        }

    }
}
