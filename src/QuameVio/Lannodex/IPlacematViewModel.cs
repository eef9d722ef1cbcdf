// The placemat: the model of the characters placed at the shown location, and their view models.
using QuameVio.Windowing;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// PlacematView handles change keys NpcViewModels, Model and LocationId; any other key is
    /// logged as an error.
    /// </summary>
    public interface IPlacematViewModel : IViewModel, System.ComponentModel.INotifyPropertyChanged
    {
        IPlacematModel Model { get; }
        string LocationId { get; set; }
        IPlacematNpcViewModel[] NpcViewModels { get; }
    }
}
