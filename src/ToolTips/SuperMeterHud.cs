/*
 * Drives the HUD super meter. superValue, clamped to 0..1, fills an ImageFillMeter and plays a
 * particle effect while full; color swaps the orb and icon sprites for one of six bubble colors. A
 * click raises Clicked unless super input is locked, or, while isLocked, opens a tooltip naming
 * the level to beat. Begin and Start reset the meter to empty; Finish ends the fill meter and
 * stops the effect.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.ToolTips;

namespace QuameVio.Lannodex
{
	public class SuperMeterHud : QuameVio.BubbleShooter.SuperMeterHud
	{
		public event Action Clicked;
		
		/// <summary>
		/// Shown as the only field in the locked tooltip's text.
		/// </summary>
		public int requiredLevelToBeatToUnlock { get; set; }
		
		[SerializeField]
		private ImageFillMeter m_fillMeter;
		
		[SerializeField]
		private ParticleSystem m_fullEffect;

		[SerializeField]
		private Button m_superActivateButton;
		
		[SerializeField]
		private Image m_meterOrbImage;
		
		[SerializeField]
		private Image m_meterIconImage;
		
		/// <summary>
		/// Orb sprites, one per supported color; the Icon fields below pair with them by color.
		/// </summary>
		[SerializeField]
        private Sprite m_redSprite;

		[SerializeField]
        private Sprite m_greenSprite;

		[SerializeField]
        private Sprite m_blueSprite;

		[SerializeField]
        private Sprite m_yellowSprite;

		[SerializeField]
        private Sprite m_tealSprite;

		[SerializeField]
        private Sprite m_purpleSprite;
		
		[SerializeField]
        private Sprite m_redIcon;

		[SerializeField]
        private Sprite m_greenIcon;

		[SerializeField]
        private Sprite m_blueIcon;

		[SerializeField]
        private Sprite m_yellowIcon;

		[SerializeField]
        private Sprite m_tealIcon;

		[SerializeField]
        private Sprite m_purpleIcon;

		[SerializeField]
		private GameObject m_lockedArt;
		
		[SerializeField]
		private GameObject m_unlockedArt;

		private bool m_isLocked = false;
		private BubbleColorMask m_color;
		private float m_superValue;

		/// <summary>
		/// Setting toggles the locked and unlocked art into opposite states; either may be
		/// unassigned.
		/// </summary>
		public bool isLocked
		{
			get 
			{
				return m_isLocked;
			}
			set 
			{
				m_isLocked = value;

				if(m_unlockedArt)
				{
					m_unlockedArt.SetActive(!value);
				}

				if(m_lockedArt)
				{
					m_lockedArt.SetActive(value);
				}
			}		
		}
		
		void Start()
		{
			m_fillMeter.SetInitialValue(0.0f);
			superValue = 0.0f;
		}
		
		/// <summary>
		/// While locked, a click only shows the tooltip and never raises Clicked.
		/// </summary>
		public void Click()
		{
			if(isLocked)
			{
				Test();
				return;
			}
			
			if(!InputLocker.IsLocked(InputLocker.Inputs.SUPER))
			{
				if(Clicked != null)
				{
					Clicked();
				}
			}
		}
		
		public float superValue
		{
			get 
			{
				return m_superValue;
			}
			
			set
			{
				// Example: setting 1.4 stores 1.0 and starts the full effect; setting 0.4 after
				// that stops it. The fill is written only on a change, but the effect check runs
				// on every set.
				value = Mathf.Clamp(value, 0.0f, 1.0f);
				
				if (value != m_superValue)
				{
					m_superValue = value;
					m_fillMeter.fillAmount = m_superValue;
				}
				
				EnableOrDisableFullEffect();
			}
		}
		
		public override BubbleColorMask color
		{
			get 
			{
				return m_color;
			}
			set
			{
				// Any value other than the six listed colors is ignored, keeping the previous
				// color.
				if(IsValidSuperColor(value))
				{
					m_color = value;
					SetMeterColor(m_color);
				} 
			}
		}

		public override Transform MeterOrbLocationTransform
		{
			get 
			{
				// Returns null after logging when the orb image is unassigned.
				if(m_meterOrbImage == null)
				{
					LogIt.Error("SuperMeterHud", "Meter Orb Image not set. How is this possible..");
					return null;
				}
				
				return m_meterOrbImage.transform;
			} 
		}
		
		private void SetMeterColor(BubbleColorMask meterColor)
		{
			switch (meterColor)
			{
				case BubbleColorMask.Blue: 
					m_meterOrbImage.sprite = m_blueSprite;
					m_meterIconImage.sprite = m_blueIcon;
					break;
				case BubbleColorMask.Green:
					m_meterOrbImage.sprite = m_greenSprite;
					m_meterIconImage.sprite = m_greenIcon;
					break;
				case BubbleColorMask.Purple:
					m_meterOrbImage.sprite = m_purpleSprite;
					m_meterIconImage.sprite = m_purpleIcon;
					break;
				case BubbleColorMask.Red:
					m_meterOrbImage.sprite = m_redSprite;
					m_meterIconImage.sprite = m_redIcon;
					break;
				case BubbleColorMask.Teal:
					m_meterOrbImage.sprite = m_tealSprite;
					m_meterIconImage.sprite = m_tealIcon;
					break;
				case BubbleColorMask.Yellow:
					m_meterOrbImage.sprite = m_yellowSprite;
					m_meterIconImage.sprite = m_yellowIcon;
					break;
				default:
					LogIt.Error("SuperMeterHud", "Did not recognize color " + meterColor);
					break; 
			}
		}
		
		private bool IsValidSuperColor(BubbleColorMask value)
		{
			return (value == BubbleColorMask.Blue || value == BubbleColorMask.Green || value == BubbleColorMask.Purple || value == BubbleColorMask.Red || value == BubbleColorMask.Teal || value == BubbleColorMask.Yellow);
		}	
		
		//Use this to quickly hide super meter
		internal void Finish()
		{
			m_fillMeter.Finish();
			
			m_fullEffect.Stop();
		}
		
		internal void Begin()
		{
			m_fillMeter.Begin();
			
			// Resets after Begin so the meter restarts empty with the effect stopped.
			m_fillMeter.SetInitialValue(0.0f);
			superValue = 0.0f;
			
			EnableOrDisableFullEffect();
		}
		
		private void EnableOrDisableFullEffect()
		{
			// Only toggles on a state change, so repeated sets do not restart the particle system.
			if(m_superValue >= 1.0f && m_fullEffect.isPlaying == false)
			{
				m_fullEffect.Play();
			} 
			else if(m_superValue < 1.0f && m_fullEffect.isPlaying == true)
			{
				m_fullEffect.Stop();
			}
		}
		
		private void Test()
		{  	
	  		var toolTipText = ToolTipService.instance.GetToolTip<ToolTipText>("BoosterLockedToolTip");
	  	
	  		// The tooltip text uses the given id, with the required level as its one field.
	  		toolTipText.toolTipText.fields = new string[] {requiredLevelToBeatToUnlock.ToString()};
	  		toolTipText.toolTipText.id = "DecorationSubTabLocked_Text";

	  		// Opens 0.5 world units above the locked art; the cast drops z.
	  		ToolTipService.instance.OpenAt(toolTipText,(Vector2)(this.m_lockedArt.transform.position + new Vector3(0.0f,0.5f,0.0f)));
		}
	}
}
