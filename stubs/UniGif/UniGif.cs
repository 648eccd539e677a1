// Stand-in for UniGif (third-party GIF decoder for Unity): no frame decoding here; the GIF's bytes become one still
// texture through Texture2D.LoadImage, handed back as a one-frame list the way the decoder hands its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class UniGif
{
    public class GifTexture
    {
        public Texture2D m_texture2d;
    }

    public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback,
        FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
    {
        yield return null;
        // Unlike UniGif, filterMode and wrapMode are ignored here.
        var texture = new Texture2D(0, 0);
        texture.LoadImage(bytes);
        if (callback != null)
            callback(new List<GifTexture> { new GifTexture { m_texture2d = texture } }, 0, texture.width, texture.height);
    }
}
