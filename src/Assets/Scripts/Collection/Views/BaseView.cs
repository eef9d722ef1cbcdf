// A view bound to one view model: it refreshes when handed a view model and when the view model reports a change.
using System.ComponentModel;
using UnityEngine;

namespace QuameVio.Windowing
{
    public abstract class BaseView<T> : MonoBehaviour, IView<T>
    {
        private T m_viewModel;

        public T ViewModel
        {
            get { return m_viewModel; }
            set
            {
                INotifyPropertyChanged oldNotifier = m_viewModel as INotifyPropertyChanged;
                if (oldNotifier != null)
                {
                    oldNotifier.PropertyChanged -= HandlePropertyChanged;
                }
                if (m_viewModel != null)
                {
                    UnbindFromView(m_viewModel);
                }

                m_viewModel = value;

                INotifyPropertyChanged newNotifier = m_viewModel as INotifyPropertyChanged;
                if (newNotifier != null)
                {
                    newNotifier.PropertyChanged += HandlePropertyChanged;
                }
                BindToView(m_viewModel);
                RefreshView();
            }
        }

        // Subscribe to what the view model raises besides property changes.
        protected virtual void BindToView(T viewModel)
        {
        }

        protected virtual void UnbindFromView(T viewModel)
        {
        }

        // Show the whole view model.
        protected abstract void RefreshView();

        // Show one property that changed; by default the whole view.
        protected virtual void RefreshProperty(string key)
        {
            RefreshView();
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshProperty(e.PropertyName);
        }
    }
}
