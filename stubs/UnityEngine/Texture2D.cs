// Stand-in for UnityEngine.Texture2D (Unity engine): keeps an image's encoded bytes and reads its size from the PNG/JPEG/GIF header.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        byte[] m_Data = new byte[0];
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Unity replaces the texture's contents and size; here the bytes are kept and the size read from the header.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 10) return false;
            m_Data = data;
            int w, h;
            if (data[0] == 0x89 && data[1] == (byte)'P' && data.Length >= 24) { w = BE(data, 16); h = BE(data, 20); }
            else if (data[0] == (byte)'G' && data[1] == (byte)'I' && data[2] == (byte)'F') { w = data[6] | data[7] << 8; h = data[8] | data[9] << 8; }
            else if (data[0] == 0xFF && data[1] == 0xD8 && Jpeg(data, out w, out h)) { }
            else { width = height = 8; return false; }   // Unity shows a small placeholder for data it cannot decode
            width = w; height = h;
            return true;
        }
        static int BE(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
        static bool Jpeg(byte[] d, out int w, out int h)
        {
            w = h = 0;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                byte m = d[i + 1];
                if (m >= 0xC0 && m <= 0xC3) { h = d[i + 5] << 8 | d[i + 6]; w = d[i + 7] << 8 | d[i + 8]; return true; }
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return false;
        }
        public byte[] EncodeToJPG() => (byte[])m_Data.Clone();
        public void Compress(bool highQuality) { }
    }
}
