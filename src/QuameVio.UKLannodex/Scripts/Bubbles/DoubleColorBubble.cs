/*
 * Shows one bubble whose two halves each have their own color, drawn by two Animator art
 * instances, and reports the bitwise OR of both halves as its color mask. Each half is either
 * fixed or randomizable, with its own randomizer and complement settings. Randomize rolls a new
 * color for each randomizable half. The LeftColor and RightColor setters clear that half's random
 * label and send the color to its animator. Normalize sets random halves to None and labels them
 * with their random type. OnBubbleThrown records the thrown bubble's color, and when this bubble
 * pops (rather than drops) that color picks which pooled effect plays.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace QuameVio.Lannodex.Bubbles
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using QuameVio.BubbleShooter;

    /// <inheritdoc/>
    /// <summary>
    /// A bubble with two colors, one on each half.
    /// </summary>
    public class DoubleColorBubble : ColoredBubbleBase, IHandleBubbleThrown
    {

		[SerializeField]
		Animator m_leftArtPrefab;

		[SerializeField]
		Animator m_rightArtPrefab;

		[SerializeField]
		Transform m_leftArtParent;

		[SerializeField]
		Transform m_rightArtParent;

        [SerializeField]
        GameObject m_rainbowBubblePopVfx;

		[SerializeField]
		ColorGameObjectPair[] popEffectPrefabPairs;

		/// <summary>
		/// Built lazily from popEffectPrefabPairs the first time popEffectPrefabs is read.
		/// Dictionary.Add throws if two pairs share the same color.
		/// </summary>
		Dictionary<BubbleColorMask, GameObject> m_popEffectPrefabs;
		Dictionary<BubbleColorMask, GameObject> popEffectPrefabs
		{
			get
			{
				if (m_popEffectPrefabs == null)
				{
					m_popEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
					foreach (var pair in popEffectPrefabPairs)
					{
						m_popEffectPrefabs.Add(pair.color, pair.gameObject);
					}
				}
				return m_popEffectPrefabs;
			}
		}

		Animator m_leftAnimator;
		Animator m_rightAnimator;

		/// <summary>
		/// The getter ORs both halves, so matching halves read as that single color. The setter
		/// writes the same value to both halves, which paints the whole bubble with one color.
		/// </summary>
		public override BubbleColorMask bubbleColorMask
		{
			get
			{
				return LeftColor | RightColor;
			}
			set
			{
				LeftColor = value;
				RightColor = value;

			}
		}

		/// <summary>
		/// The getter reads true when either half is randomizable. The setter only stores the base
		/// flag, which this getter never consults.
		/// </summary>
		public override bool isRandomizable
		{
			get
			{
				return isLeftRandomizable || isRightRandomizable;
			}
			set
			{
				base.isRandomizable = value;
			}
		}

		BubbleColorMask m_rightColor;
		public BubbleColorMask RightColor
        {
			get
			{
				return m_rightColor;
			}
			set
			{
				// Because of this equality check, assigning the current value neither clears the
				// label nor touches the animator.
				if (m_rightColor != value)
				{
					m_rightColor = value;
					if (rightRandomText)
					{
						rightRandomText.text = string.Empty;
					}
					SetColorOnAnimator(m_rightAnimator, m_rightColor);
				}
			}
		}

		public bool isRightRandomizable
		{
			get; set;
		}

		public ColorRandomizer rightColorRandomizer
		{
			get; set;
		}

		public RandomType rightRandomType
		{
			get; set;
		}

		public bool isRightRandomComplement
		{
			get; set;
		}

		public RandomComplementMethod rightRandomComplementMethod
		{
			get;
			set;
		}

		[SerializeField]
		TextMesh rightRandomText;

		BubbleColorMask m_leftColor;
		public BubbleColorMask LeftColor
        {
			get
			{
				return m_leftColor;
			}
			set
			{
				// Same rule as RightColor: the label is cleared and the animator is updated only
				// when the value actually changes.
				if (m_leftColor != value)
				{
					m_leftColor = value;
					if (leftRandomText)
					{
						leftRandomText.text = string.Empty;
					}
					SetColorOnAnimator(m_leftAnimator, m_leftColor);
				}
			}
		}

		public bool isLeftRandomizable
		{
			get;
			set;
		}

		public ColorRandomizer leftColorRandomizer
		{
			get; set;
		}

		public RandomType leftRandomType
		{
			get; set;
		}

		public bool isLeftRandomComplement
		{
			get; set;
		}

		public RandomComplementMethod leftRandomComplementMethod
		{
			get;
			set;
		}

		[SerializeField]
		TextMesh leftRandomText;

		/// <summary>
		/// Written by OnBubbleThrown and read by PopAnimationSequence to choose the pop effect. It
		/// holds the enum default until a throw has been recorded.
		/// </summary>
		BubbleColorMask m_lastThrownColor;

        /// <summary>
        /// Creates a separate art instance for each half under its parent transform. Color setters
        /// that run before this find a null animator, so SetColorOnAnimator logs an error and skips
        /// them.
        /// </summary>
        void Awake()
        {
            m_leftAnimator = Instantiate(m_leftArtPrefab, m_leftArtParent.position, m_leftArtParent.rotation, m_leftArtParent);
            m_rightAnimator = Instantiate(m_rightArtPrefab, m_rightArtParent.position, m_rightArtParent.rotation, m_rightArtParent);
        }

        /// <summary>
        /// Reapplies the stored half colors once both animators exist, so colors assigned before
        /// Awake still show up.
        /// </summary>
        void Start()
        {
			SetColorOnAnimator(m_leftAnimator, m_leftColor);
			SetColorOnAnimator(m_rightAnimator, m_rightColor);
		}

        public void OnBubbleThrown(IBubble bubble)
        {
            m_lastThrownColor = bubble.bubbleColorMask;
        }

        /// <summary>
        /// Hides both halves first. A dropped bubble gets no effect; otherwise the sequence waits
        /// until PlayVFXBasedOnBubble finishes.
        /// </summary>
        protected override IEnumerator PopAnimationSequence()
        {
            m_rightAnimator.gameObject.SetActive(false);
            m_leftAnimator.gameObject.SetActive(false);

            if (!isDropped)
            {
				yield return StartCoroutine(PlayVFXBasedOnBubble(m_lastThrownColor));
            }
        }

        /// <summary>
        /// Reactivates the art object, which undoes the hide in PopAnimationSequence. It then sets
        /// one bool per color parameter. Exactly one is true when the color equals a listed value;
        /// for example, Teal sets only "teal". A combined mask matches none of them and leaves all
        /// seven false.
        /// </summary>
        void SetColorOnAnimator(Animator anim, BubbleColorMask color)
        {
			if (anim == null)
			{
				LogIt.Error(this, "null anim");
				return;
			}

			
			if (anim.gameObject != null)
			{
				anim.gameObject.SetActive(true);
			}

			bool none = color == BubbleColorMask.None;
			bool red = color == BubbleColorMask.Red;
			bool blue = color == BubbleColorMask.Blue;
			bool green = color == BubbleColorMask.Green;
			bool yellow = color == BubbleColorMask.Yellow;
			bool teal = color == BubbleColorMask.Teal;
			bool purple = color == BubbleColorMask.Purple;

			anim.SetBool("colorless", none);
			anim.SetBool("red", red);
			anim.SetBool("blue", blue);
			anim.SetBool("green", green);
			anim.SetBool("yellow", yellow);
			anim.SetBool("teal", teal);
			anim.SetBool("purple", purple);
		}

		/// <summary>
		/// Maps each per-half key to its property name and removes the base class's single-color
		/// keys, so only the per-half settings are handled for this bubble. Add throws if the base
		/// map already holds any of the added keys.
		/// </summary>
		protected override Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			var baseMap = base.KeyAndPropertyNameMapping();
			baseMap.Add("LeftColor", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.LeftColor).Name);
			baseMap.Add("isLeftRandomizable", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isLeftRandomizable).Name);
			baseMap.Add("leftRandomType", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.leftRandomType).Name);
			baseMap.Add("isLeftRandomComplement", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isLeftRandomComplement).Name);
			baseMap.Add("leftRandomComplementMethod", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.leftRandomComplementMethod).Name);


			baseMap.Add("RightColor", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.RightColor).Name);
			baseMap.Add("isRightRandomizable", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isRightRandomizable).Name);
			baseMap.Add("rightRandomType", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.rightRandomType).Name);
			baseMap.Add("isRightRandomComplement", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.isRightRandomComplement).Name);
			baseMap.Add("rightRandomComplementMethod", PropertyHelper<DoubleColorBubble>.GetProperty(x => x.rightRandomComplementMethod).Name);

			if (baseMap.ContainsKey("colorMask"))
			{
				baseMap.Remove("colorMask");
			}

			if (baseMap.ContainsKey("isRandomizable"))
			{
				baseMap.Remove("isRandomizable");
			}

			if (baseMap.ContainsKey("randomType"))
			{
				baseMap.Remove("randomType");
			}

			if (baseMap.ContainsKey("randomComplement"))
			{
				baseMap.Remove("randomComplement");
			}

			if (baseMap.ContainsKey("randomComplementMethod"))
			{
				baseMap.Remove("randomComplementMethod");
			}

			return baseMap;
		}

		IEnumerator PlayVFXBasedOnBubble(BubbleColorMask thrownColor)
        {
            GameObject popEffect = null;
            // An override prefab takes precedence over the color lookup. If neither source yields
            // an instance, the coroutine ends without touching the collider or the art.
            if (OverridePopEffectPrefab != null)
            {
                popEffect = PoolManager.GetInstance(OverridePopEffectPrefab);
            }
            else if (popEffectPrefabs.ContainsKey(thrownColor))
            {
                popEffect = PoolManager.GetInstance(popEffectPrefabs[thrownColor]);
            }

            if (popEffect == null)
            {
                yield break;
            }

			// Parents the effect to the bubble and resets its local transform, so it plays
			// centered on the bubble at unit scale.
			popEffect.transform.SetParent(gameObject.transform);
			popEffect.transform.localPosition = Vector3.zero;
			popEffect.transform.localScale = Vector3.one;
			popEffect.transform.localRotation = Quaternion.identity;

			ParticleSystem childParticleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
            if (childParticleSystem != null)
            {
                childParticleSystem.Play(true);
            }

            if (this.collider2d != null)
            {
                this.collider2d.enabled = false;
            }

            if (bubbleArt != null)
            {
                bubbleArt.SetActive(false);
            }

            var effectPoolable = popEffect.GetComponent<IPopEffectPoolable>();
            if (effectPoolable != null)
            {
                // Drop takes precedence when both flags are set; if neither flag is set the result
                // is Unknown.
                var popOrDrop = isDropped ?
                    SuperManager.PopOrDrop.Drop : isPopped ?
                    SuperManager.PopOrDrop.Pop : SuperManager.PopOrDrop.Unknown;
                var canFillSuperMeter = superManager.CanFillSuperMeter(this, popOrDrop);

                // The effect is aimed at the meter orb only when the meter can be filled and the
                // HUD exists; otherwise it gets a null target.
                if (canFillSuperMeter && superMeterHud != null)
                {
                    effectPoolable.InitTarget(superMeterHud.MeterOrbLocationTransform);
                }
                else
                {
                    effectPoolable.InitTarget(null);
                }
            }

            // Waits for the particle system to stop playing. With no particle system, the instance
            // goes straight back to the pool.
            while (childParticleSystem != null && childParticleSystem.isPlaying)
            {
                yield return null;
            }

            PoolManager.PoolObject(popEffect);
        }

		/// <summary>
		/// For a randomizable half, setting the color to None clears its label before
		/// RollRandomName writes the type name, so this order matters. A fixed half just gets an
		/// empty label.
		/// </summary>
		public override void Normalize()
		{
			if (isLeftRandomizable)
			{
				LeftColor = BubbleColorMask.None;
				RollRandomName(leftColorRandomizer, isLeftRandomComplement, leftRandomComplementMethod, leftRandomText);
			}
			else
			{
				leftRandomText.text = string.Empty;
			}

			if (isRightRandomizable)
			{
				RightColor = BubbleColorMask.None;
				RollRandomName(rightColorRandomizer, isRightRandomComplement, rightRandomComplementMethod, rightRandomText);
			}
			else
			{
				rightRandomText.text = string.Empty;
			}
		}

		/// <summary>
		/// Builds the label from the upper-cased random type name. For a complement, the first
		/// letter is replaced with 'O' for Once or 'E' otherwise, so a name ABC becomes OBC or EBC.
		/// </summary>
		void RollRandomName(ColorRandomizer colorRandomizer, bool isRandomComplement, RandomComplementMethod randomComplementMethod, TextMesh randomBubbleText)
		{
			string randomName = colorRandomizer.randomType.ToString().ToUpper();
			if (isRandomComplement)
			{
				randomName = (randomComplementMethod == RandomComplementMethod.Once ? 'O' : 'E') + randomName.Substring(1, randomName.Length - 1);
			}

			if (randomBubbleText == null)
			{
				Debug.LogError("Cannot find randomBubbleText on " + randomName);
			}
			else
			{
				randomBubbleText.text = randomName;
			}
		}

		/// <summary>
		/// Does nothing unless at least one half is randomizable. A forced call first resets the
		/// shared base colorRandomizer, not the per-half randomizers, and then rolls.
		/// </summary>
		public override void Randomize(bool forced)
		{
			if (!isRandomizable)
			{
				return;
			}

            if (forced)
            {
				colorRandomizer.ResetActiveRandomBubble();
				Randomize();
            }
            else
            {
				Randomize();
            }
		}

		[ContextMenu("My Color")]
        public void ShowColor()
        {
			// Logs the left, right and combined masks; the method can be run from the component's
			// context menu.
			LogIt.Tom(string.Concat("Color L-", LeftColor, " R-", RightColor, " W-", bubbleColorMask));
        }

		/// <summary>
		/// Each randomizable half rolls from its own randomizer. Both animators are then refreshed
		/// explicitly, because the setters skip the update when a roll repeats the previous color.
		/// </summary>
		[ContextMenu("Randomize Me")]
		public override void Randomize()
		{
			if (isLeftRandomizable)
			{
				LeftColor = RollRandom(leftColorRandomizer, isLeftRandomComplement, leftRandomComplementMethod, leftRandomText);
			}

			if (isRightRandomizable)
			{
				RightColor = RollRandom(rightColorRandomizer, isRightRandomComplement, rightRandomComplementMethod, rightRandomText);
			}

			SetColorOnAnimator(m_leftAnimator, m_leftColor);
			SetColorOnAnimator(m_rightAnimator, m_rightColor);
		}

		/// <summary>
		/// Chooses the roll by the complement flag and method: a plain random color, a Once
		/// complement, or, for any other method, an Each complement. The label is then cleared
		/// because the half now has a concrete color.
		/// </summary>
		BubbleColorMask RollRandom(ColorRandomizer colorRandomizer, bool isRandomComplement, RandomComplementMethod randomComplementMethod, TextMesh randomBubbleText)
		{
			BubbleColorMask randomColor = BubbleColorMask.None;

			if (!isRandomComplement)
			{
				randomColor = colorRandomizer.GetRandomColor();
			}
			else if (randomComplementMethod == RandomComplementMethod.Once)
			{
				randomColor = colorRandomizer.GetRandomComplementOnce();
			}
			else
			{
				randomColor = colorRandomizer.GetRandomComplementEach();
			}
			

			if (randomBubbleText != null)
			{
				randomBubbleText.text = string.Empty;
			}
			return randomColor;
		}
	}

}
