using System.Collections;
using QuameVio.Windowing;
using QuameVio.Lannodex;
using System;

public class CollectionViewModel : MonoViewModel, ICollectionViewModel
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances")]
	public event Action<string /* newBackgroundId */, bool /* isInstant */, Action> NewBackgroundAction;

	public event Action<Action /* fadeFinished */> FadeToBlackRequested;
	public event Action<Action /* fadeFinished */> FadeFromBlackRequested;

	public event Action NewBackgroundInstantRequested;

	[UnityEngine.SerializeField] PlacematViewModel m_placematViewModel = null;

	IPlacematViewModel PlacematViewModel
	{
		get { return m_placematViewModel; }
	}

	public IEnumerator ChangeBackgroundRoutine(string newBackgroundId)
	{
		// Send out a request to display a new background
		bool complete = false;
		Action completeCallback = () =>
			{
				if (PlacematViewModel == null)
					LogIt.Error(this, "null PlacematViewModel");
				else
				{
                    // Weird to imply upwards-facing Flow with things set in here, but this got done in order to back
                    // channel a detail that an object doesn't have any data model affecting it
					if (m_placematViewModel.Model == null)
						m_placematViewModel.Model = new LocalPlayerPlacematModel(); // Ensure a model exists
					PlacematViewModel.LocationId = newBackgroundId; // Upward flow. Do we care? This is definitely news to the model
				}

				complete = true;
			};

		if (NewBackgroundAction != null)
		{
			NewBackgroundAction(newBackgroundId, false, completeCallback);
		}

		while (!complete)
		{
			yield return null;
		}
	}

	public void ChangeBackground(string newBackgroundId)
	{
		if (NewBackgroundAction != null)
		{
			NewBackgroundAction(newBackgroundId, true, null);
		}
	}

	public IEnumerator FadeToBlackRoutine()
	{
		// Kick off a request for a fade to black
		bool complete = false;
		Action completeCallback = () =>
			{
				complete = true;
			};
		FadeToBlackRequested.Dispatch(completeCallback);

		// Wait until we know it's cool to go
		while (!complete)
		{
			yield return null;
		}
	}

	public IEnumerator FadeFromBlackRoutine()
	{
		bool complete = false;
		Action completeCallback = () =>
			{
				complete = true;
			};
		FadeFromBlackRequested.Dispatch(completeCallback);

		while (!complete)
		{
			yield return null;
		}
	}
}
