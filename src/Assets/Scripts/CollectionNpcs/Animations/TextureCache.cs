/*
 * Hands out texture load requests keyed by local file path, so that callers asking for the same
 * path share one texture or one load. A lookup checks finished textures first, then loads still in
 * progress, and only then starts a new request.
 */
using System.Collections.Generic;
using QuameVio.Art;
using UnityEngine;


public class TextureCache
{
    /// <summary>
    /// Requests still loading, keyed by path; a second caller for a path that is still loading gets
    /// back the same request object.
    /// </summary>
    private readonly Dictionary<string, TextureResourceRequest> m_loadingTextures =
        new Dictionary<string, TextureResourceRequest>();
    private readonly Dictionary<string, Texture2D> m_textureCache = new Dictionary<string, Texture2D>();


    public TextureResourceRequest LoadTextureAsync(string textureLocalPath)
    {
        // An empty path returns a request that has already finished with an error, and nothing is
        // stored.
        if (string.IsNullOrEmpty(textureLocalPath))
        {
            return new TextureResourceRequest(string.Empty, null);
        }

        Texture2D texture;

        // e.g. animation frames on same atlas
        if (m_textureCache.TryGetValue(textureLocalPath, out texture))
        {
            return new TextureResourceRequest(texture);
        }

        TextureResourceRequest request;
        if (m_loadingTextures.TryGetValue(textureLocalPath, out request))
        {
            return request;
        }

        request = new TextureResourceRequest(textureLocalPath, HandleTextureLoaded);
        // Reading keepWaiting polls the load; if it has already finished, the texture is cached at
        // once and the request is not kept as pending.
        if (request.keepWaiting == false)
        {
            // A request that finished without a texture falls through and is stored as pending.
            if (request.Asset == null)
            {
                LogIt.Error(this, "Null asset even though keepWaiting is false. Error: " + request.Error);
            }
            else
            {
                m_textureCache[textureLocalPath] = request.Asset;
                return request;
            }
        }

        m_loadingTextures[textureLocalPath] = request;

        return request;
    }


    void HandleTextureLoaded(TextureResourceRequest obj)
    {
    }
}
