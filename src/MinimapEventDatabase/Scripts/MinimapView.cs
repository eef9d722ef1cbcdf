/*
 * Shows a play button and a row of prize slots bound to an IMinimapViewModel. Clicks are forwarded
 * to the view model while the component is enabled. RefreshView fills each image and quantity text
 * slot from ViewModel.PrizeAndQuantities by index, and hides or blanks any slot that has no
 * matching entry. Individual property refreshes are not handled; they are only logged.
 */
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class MinimapView : BaseView<IMinimapViewModel>
{
    #region members

    [SerializeField] private Button m_playButton;
	[SerializeField] private Image[] m_prizeWindowImages;
	[SerializeField] private Text[] m_prizeWindowQuantityTexts;
	[SerializeField] private ScriptableObjectIconDatabase m_iconDatabase;
	
	#endregion
	
	#region private methods
	
	/// <summary>
	/// Exposes the serialized ScriptableObjectIconDatabase through the IIconDatabase interface that
	/// RefreshPrizeImages uses.
	/// </summary>
	private IIconDatabase IconDatabase
	{
		get
		{
			return m_iconDatabase;
		}
	}
	
	#endregion

	#region MonoBehaviour methods

	private void OnEnable()
	{
        if (m_playButton == null)
        {
            LogIt.Error(this, "null m_playButton");
            return;
        }

	    // The listener is added on enable and removed on disable, so disabling and re-enabling the
	    // view leaves exactly one handler.
	    m_playButton.onClick.AddListener(HandlePlayButtonClicked);
	}

	private void OnDisable()
	{
        if (m_playButton != null)
        {
            m_playButton.onClick.RemoveListener(HandlePlayButtonClicked);
        }
	}

	#endregion
	#region EventHandling
	private void HandlePlayButtonClicked()
	{
		ViewModel.HandlePlayButtonClicked();
	}

	#endregion
    #region OverloadedMethods

    private void RefreshPrizeWindow()
	{
		RefreshPrizeImages();
		RefreshPrizeQuantities();
	}

	private void RefreshPrizeImages()
	{
		if (m_prizeWindowImages == null)
		{
			LogIt.Error(this, "null m_prizeWindowImages");
			return;
		}

		// Image slots and prize entries are matched by index. For example, with 3 images and 2
		// prizes, slot 2 is disabled.
		for (int index = 0; index < m_prizeWindowImages.Length; index++)
		{
			if (ViewModel == null ||
				ViewModel.PrizeAndQuantities == null ||
				IconDatabase == null)
			{
				m_prizeWindowImages[index].enabled = false;
				LogIt.Error(this, "Missing PrizeAndQuantities or IconDatabase");
				continue;
			}

			if (ViewModel.PrizeAndQuantities.Length <= index)
			{
				m_prizeWindowImages[index].enabled = false;
				continue;
			}

			var iconId = ViewModel.PrizeAndQuantities[index].IconId;
			if (string.IsNullOrEmpty(iconId))
			{
				LogIt.Error(this, "Missing IconId");
				m_prizeWindowImages[index].enabled = false;
				continue;
			}

			Sprite icon = IconDatabase.GetIcon(iconId);
			if (icon == null)
			{
				LogIt.Error(this, "Cannot find icon for " + iconId);
			}

			// A missing icon is only logged. The slot is still enabled with a null sprite.
			m_prizeWindowImages[index].sprite = icon;
			m_prizeWindowImages[index].enabled = true;
		}
	}

	private void RefreshPrizeQuantities()
	{
		if (m_prizeWindowQuantityTexts == null)
		{
			LogIt.Error(this, "null m_prizeWindowQuantityTexts");
			return;
		}

		for (int index = 0; index < m_prizeWindowQuantityTexts.Length; index++)
		{
			if (ViewModel == null ||
				ViewModel.PrizeAndQuantities == null)
			{
				m_prizeWindowQuantityTexts[index].text = string.Empty;
				LogIt.Error(this, "Missing PrizeAndQuantities");
				continue;
			}

			if (ViewModel.PrizeAndQuantities.Length <= index)
			{
				m_prizeWindowQuantityTexts[index].text = string.Empty;
				continue;
			}

			// Shows the quantity with an "X" prefix, so a quantity of 5 reads "X5".
			m_prizeWindowQuantityTexts[index].text = "X" + ViewModel.PrizeAndQuantities[index].Quantity;
		}
	}
	#endregion

	#region OverloadedMethods
	protected override void RefreshView()
    {
		RefreshPrizeWindow();
    }

    /// <summary>
    /// Keyed refreshes are not supported, so any change needing an update must go through
    /// RefreshView.
    /// </summary>
    protected override void RefreshProperty(string key)
    {
        LogIt.Error(this, "Ignoring key " + key);
    }

    #endregion //OverloadedMethods
}
