/*
 * Popup that shows a newly reached location's localized name and thumbnail sprite, refreshing both
 * each time ViewModel is assigned.
 */
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;

public class NewLocationPopupView : QuameVio.Lannodex.ExtraClosePopup, QuameVio.Windowing.IView<INewLocationPopupViewModel>
{
	INewLocationPopupViewModel m_viewModel;
	public INewLocationPopupViewModel ViewModel
	{
		private get
		{
			return m_viewModel;
		}

        set
        {
            m_viewModel = value;
            RefreshView();
        }
	}

    [SerializeField]
    Text m_locationPrettyNameText = null;

    [SerializeField]
    Image m_locationThumbnailImage = null;

    void RefreshView()
    {
        // Each serialized field is checked on its own, so a missing one is logged and skipped
        // without blocking the other.
        if (m_locationPrettyNameText == null)
        {
            LogIt.Error(this, "null m_locationPrettyNameText");
        }
        else
        {
            m_locationPrettyNameText.text = ViewModel.LocalizedPrettyName;
        }

        if (m_locationThumbnailImage == null)
        {
            LogIt.Error(this, "null m_locationThumbnailImage");
        }
        else
        {
            m_locationThumbnailImage.sprite = ViewModel.LocationThumbnailSprite;
        }
    }
}
