using System.Collections;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;
using System.Collections.Generic;
using System;
using QuameVio.Lannodex.Collection;

public class CollectionView : BaseView<ICollectionViewModel>
{
	// Serialized variables
	[SerializeField] private CollectionViewModel m_viewModel = null;
    [SerializeField] private RawImage m_backgroundRawImage = null;
	[SerializeField] private float m_blackoutFadeSeconds = 0.25f;
	[SerializeField] private Image m_blackoutImage = null;

    // Non-Serialized variables
    private Texture2D CurrentBackgroundTexture;

    void Start()
    {
        // Bind manually-plugged-in values
		ViewModel = m_viewModel;

		// Get rid of the x-seconds-ago blackout when this guy starts up again
		m_blackoutImage.enabled = false;
		m_blackoutImage.color = new Color(0f, 0f, 0f, 0f);
    }

	void OnDestroy()
	{
		if (CurrentBackgroundTexture != null)
		{
			Resources.UnloadAsset(CurrentBackgroundTexture);
		}
	}

    protected override void RefreshView()
    {
    }

    protected override void RefreshProperty(string key)
    {
    }

	// Magic methods
    protected override void BindToView(ICollectionViewModel viewModel)
    {
        base.BindToView(viewModel);
		if (viewModel != null)
		{
			viewModel.NewBackgroundAction -= HandleNewBackgroundRequest;
			viewModel.NewBackgroundAction += HandleNewBackgroundRequest;

			viewModel.FadeToBlackRequested -= HandleFadeToBlackRequested;
			viewModel.FadeToBlackRequested += HandleFadeToBlackRequested;

			viewModel.FadeFromBlackRequested -= HandleFadeFromBlackRequested;
			viewModel.FadeFromBlackRequested += HandleFadeFromBlackRequested;
		}
    }

	void HandleFadeFromBlackRequested(Action finishedCallback)
	{
		// Sure, we could have this kind of animation all in one thread, but it actually seems more clear to have 
		// unnattached render objects do all the work. This guy wants to say "Hi! I need this animation"
		StartCoroutine(FadeFromBlack(finishedCallback));
	}

	void HandleFadeToBlackRequested(Action finishedCallback)
	{
		// Sure, we could have this kind of animation all in one thread, but it actually seems more clear to have 
		// unnattached render objects do all the work. This guy wants to say "Hi! I need this animation"
		StartCoroutine(FadeToBlack(finishedCallback));
	}

    protected override void UnbindFromView(ICollectionViewModel viewModel)
    {
		if (viewModel != null)
		{
			viewModel.NewBackgroundAction -= HandleNewBackgroundRequest;
			viewModel.FadeToBlackRequested -= HandleFadeToBlackRequested;
			viewModel.FadeFromBlackRequested -= HandleFadeFromBlackRequested;
		}
    }

	void HandleNewBackgroundRequest(string newLocationId, bool isInstant, Action finishedCallback)
	{
		if (isInstant)
		{
			ChangeBackground(newLocationId);

			if (finishedCallback != null)
			{
				finishedCallback.Dispatch();
			}
		}
		else
		{
			StartCoroutine(BackgroundChangeRoutine(newLocationId, isInstant, finishedCallback));
		}
	}

	IEnumerator BackgroundChangeRoutine(string newLocationId, bool isInstant, Action finishedCallback)
	{
		if (m_backgroundRawImage == null)
		{
			LogIt.Error(this, "null m_backgroundRawImage");
			finishedCallback.Dispatch();
			yield break; // outta here
		}

		CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(newLocationId);
		if (!locationData.HasValue)
		{
			LogIt.Error(this, "Cannot find CollectionLocationData for newLocationId " + newLocationId);
			finishedCallback.Dispatch();
			yield break; // outta here
		}
		CollectionLocationData lData = locationData.Value;

		// Remove the old background texture
		if (CurrentBackgroundTexture != null && m_backgroundRawImage.texture != null)
		{
			if (m_backgroundRawImage.texture != CurrentBackgroundTexture)
			{
				LogIt.Error(this, "How are we showing a background texture that isn't CurrentBackgroundTexture?");
			}
			m_backgroundRawImage.texture = null;

			LogIt.Garth(this, "Destroying CurrentBackgroundTexture. Did this unload memory?");
			CurrentBackgroundTexture = null;

			if (!isInstant)
			{
				AsyncOperation unloadOperation = Resources.UnloadUnusedAssets();
				yield return unloadOperation;
			}
		}

		string textureFilename = lData.TextureFilename;
		if (string.IsNullOrEmpty(textureFilename))
		{
			LogIt.Error(this, "null or empty textureFilename");
			finishedCallback.Dispatch();
			yield break; // outta here
		}

		if (!isInstant)
		{
			ResourceRequest textureRequest = Resources.LoadAsync<Texture2D>("CollectionBackgrounds/" + textureFilename);
			yield return textureRequest;
			CurrentBackgroundTexture = textureRequest.asset as Texture2D;
			if (CurrentBackgroundTexture == null)
			{
				LogIt.Error(this, "null CurrentBackgroundTexture");
			}
			else
			{
				m_backgroundRawImage.texture = CurrentBackgroundTexture;
			}
		}
		else
		{
			CurrentBackgroundTexture = Resources.Load<Texture2D>("CollectionBackgrounds/" + textureFilename);
			if (CurrentBackgroundTexture == null)
			{
				LogIt.Error(this, "null CurrentBackgroundTexture");
			}
			else
			{
				m_backgroundRawImage.texture = CurrentBackgroundTexture;
			}
		}

		finishedCallback.Dispatch();
	}

	void ChangeBackground(string newLocationId)
	{
		// Get the texture filename for this location
		CollectionLocationData? locationData = CollectionLocationDatabase.Instance.GetLocationData(newLocationId);
		if (!locationData.HasValue)
		{
			LogIt.Error(this, "Cannot find CollectionLocationData for newLocationId " + newLocationId);
			return;
		}
		CollectionLocationData lData = locationData.Value;

		// Remove the old background texture
		if (CurrentBackgroundTexture != null && m_backgroundRawImage.texture != null)
		{
			m_backgroundRawImage.texture = null;
			CurrentBackgroundTexture = null;
		}

		// Set the new background texture image
		string textureFileName = lData.TextureFilename;
		string texturePath = "CollectionBackgrounds/" + textureFileName;
		CurrentBackgroundTexture = Resources.Load<Texture2D>(texturePath);
		m_backgroundRawImage.texture = CurrentBackgroundTexture;
	}

	// FadeToBlack slightly eases the you into a fade to black
	public IEnumerator FadeToBlack(Action finishedCallback)
	{
		float alpha = 0f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
		m_blackoutImage.enabled = true;

		// We do this to ensure the one-frame unable tot ap and try to get away with something can't happen
		yield return null;

		// Fade in over X seconds
		float startTime = Time.time;
		while (Time.time < startTime + m_blackoutFadeSeconds)
		{
			float elapsedTime = Time.time - startTime;

			alpha = Interpolate.EaseInOutSine(0f, 1f, elapsedTime, m_blackoutFadeSeconds);

			m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
			yield return null;
		}

		alpha = 1f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);

		// Give one frame to do all the counfounded things that need to be done after we black out
		yield return null;

		finishedCallback.Dispatch();
	}

	public IEnumerator FadeFromBlack(Action finishedCallback)
	{
		float alpha = 1f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
		m_blackoutImage.enabled = true;

		// We do this to ensure the one-frame unable tot ap and try to get away with something can't happen
		yield return null;	

		// Fade in over X seconds
		float startTime = Time.time;
		while (Time.time < startTime + m_blackoutFadeSeconds)
		{
			float elapsedTime = Time.time - startTime;

			alpha = Interpolate.EaseInOutSine(1f, -1f, elapsedTime, m_blackoutFadeSeconds);

			m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
			yield return null;
		}

		alpha = 0f;
		m_blackoutImage.color = new Color(0f, 0f, 0f, alpha);
		m_blackoutImage.enabled = false;

		// Give one frame to do all the counfounded things that need to be done after we black out
		yield return null;

		finishedCallback.Dispatch();
	}
}
