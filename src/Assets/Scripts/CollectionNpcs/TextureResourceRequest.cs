/*
 * Wraps one texture load as a Unity yield instruction, so a coroutine can wait until either a
 * texture or an error is set. One constructor starts a WWW load from the local file system. The
 * other wraps a texture that already exists and is finished at once. Reading keepWaiting copies
 * the load's result and calls the optional callback.
 */
using System;
using UnityEngine;


namespace QuameVio.Art
{
    public class TextureResourceRequest : CustomYieldInstruction
    {
        private readonly Action<TextureResourceRequest> _finishedCallback;
        private readonly WWW _textureLoadingRequest;


        public TextureResourceRequest(string textureLocalPath, Action<TextureResourceRequest> finishedCallback = null)
        {
            LocalPath = textureLocalPath;
            _finishedCallback = finishedCallback;

            // With no path, the error is set and the callback runs during construction. No WWW is
            // created, so keepWaiting is false at once.
            if (string.IsNullOrEmpty(textureLocalPath))
            {
                Error = "Missing textureLocalPath.";
                DispatchFinished();
                return;
            }

            var fullPath = textureLocalPath;

            if (fullPath.StartsWith("file://") == false)
            {
                fullPath = "file://" + fullPath;
            }

            _textureLoadingRequest = new WWW(fullPath);
        }


        /// <summary>
        /// This constructor sets no callback, so DispatchFinished has nothing to call. A null
        /// texture sets Error instead of Asset.
        /// </summary>
        public TextureResourceRequest(Texture2D alreadyExistingTexture)
        {
            if (alreadyExistingTexture == null)
            {
                Error = "Constructor received a null texture.";
            }
            else
            {
                Asset = alreadyExistingTexture;
            }

            DispatchFinished();
        }


        public Texture2D Asset { get; private set; }
        public string Error { get; private set; }
        public string LocalPath { get; private set; }


        #region CustomYieldInstruction
        public override bool keepWaiting
        {
            get
            {
                // Once the WWW is done, each read of this property copies the result and calls the
                // callback again. It returns true only while Asset is null and Error is empty.
                if (_textureLoadingRequest != null)
                {
                    if (_textureLoadingRequest.isDone)
                    {
                        Asset = _textureLoadingRequest.textureNonReadable;
                        Error = _textureLoadingRequest.error;
                        DispatchFinished();
                    }
                }

                return Asset == null && string.IsNullOrEmpty(Error);
            }
        }
        #endregion


        private void DispatchFinished()
        {
            if (_finishedCallback != null)
            {
                _finishedCallback(this);
            }
        }
    }
}
