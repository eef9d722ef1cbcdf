using UnityEngine;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex.Collection;

		//all viewmodels need to implement their own IViewModel type for their view to use. If you don't have any methods, that's ok. Just leave it as an empty inheritance of IViewModel.
namespace QuameVio.Lannodex
{
    public class NewLocationPopupViewModel : BaseViewModel, INewLocationPopupViewModel
	{

        private string _mLocalizedPrettyName;

        public NewLocationPopupViewModel (CollectionLocationData newLocation)
        {
            LocalizedPrettyName = Localization.GetText (newLocation.NameLocalizationId);
            LocationThumbnailSprite = Resources.Load<Sprite> ("CollectionBackgrounds_Thumbs/" + newLocation.ThumbnailFilename);
        }

        public string LocalizedPrettyName {
            get {
                return (_mLocalizedPrettyName);
            }
            private set {
                SetProperty (ref _mLocalizedPrettyName, value);
            }
        }

        public Sprite LocationThumbnailSprite { get; set; }
	}
}
