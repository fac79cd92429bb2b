// Stand-in for Unity's Texture2D and ImageConversion: real pixel arrays, real PNG and baseline JPEG files.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    // Pixels are kept bottom row first, as Unity hands them out.
    public class Texture2D : Texture
    {
        int w, h;
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            w = width; h = height;
            pixels = new Color[w * h];
        }

        public override int width => w;
        public override int height => h;

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != w * h)
                throw new ArgumentException("Texture2D.SetPixels: " + (colors?.Length ?? 0) + " colors given for " + w + "x" + h + " pixels");
            pixels = (Color[])colors.Clone();
        }

        // The pixels are already the texture; there is no GPU copy to upload.
        public void Apply() { }

        internal void Replace(int width, int height, Color[] colors) { w = width; h = height; pixels = colors; }
    }

    public static class ImageConversion
    {
        static byte ToByte(float v) => (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);

        // ---------- PNG: 8-bit RGBA, one zlib stream, filter 0 on every row.
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.GetPixels();
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color c = px[y * w + x];
                        row[1 + x * 4] = ToByte(c.r); row[2 + x * 4] = ToByte(c.g);
                        row[3 + x * 4] = ToByte(c.b); row[4 + x * 4] = ToByte(c.a);
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            var o = new MemoryStream();
            o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            Be32(ihdr, 0, w); Be32(ihdr, 4, h);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(o, "IHDR", ihdr);
            Chunk(o, "IDAT", raw.ToArray());
            Chunk(o, "IEND", new byte[0]);
            return o.ToArray();
        }

        // Reads PNG (8-bit gray, RGB, gray+alpha, RGBA, not interlaced) or baseline JPEG.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 8) return false;
            try
            {
                if (data[0] == 137 && data[1] == 80) return LoadPng(tex, data);
                if (data[0] == 0xFF && data[1] == 0xD8) return new JpegDecoder(data).Load(tex);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is NullReferenceException || e is InvalidDataException || e is ArgumentException) { }
            return false;
        }

        static void Be32(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }
        static int Be32(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        static uint[] crcTable;
        static uint Crc(byte[] a, byte[] b)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; t[n] = c; }
                crcTable = t;
            }
            uint crc = 0xFFFFFFFF;
            foreach (var arr in new[] { a, b }) foreach (byte x in arr) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFF;
        }

        static void Chunk(Stream o, string type, byte[] data)
        {
            var len = new byte[4]; Be32(len, 0, data.Length);
            var t = System.Text.Encoding.ASCII.GetBytes(type);
            o.Write(len, 0, 4); o.Write(t, 0, 4); o.Write(data, 0, data.Length);
            var crc = new byte[4]; Be32(crc, 0, (int)Crc(t, data));
            o.Write(crc, 0, 4);
        }

        static bool LoadPng(Texture2D tex, byte[] d)
        {
            int w = 0, h = 0, colorType = 0, pos = 8;
            var idat = new MemoryStream();
            while (pos + 8 <= d.Length)
            {
                int len = Be32(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                if (type == "IHDR")
                {
                    w = Be32(d, pos + 8); h = Be32(d, pos + 12); colorType = d[pos + 17];
                    if (d[pos + 16] != 8 || d[pos + 20] != 0 || colorType == 3 || colorType == 1 || colorType > 6) return false;
                }
                else if (type == "IDAT") idat.Write(d, pos + 8, len);
                else if (type == "IEND") break;
                pos += 12 + len;
            }
            if (w <= 0 || h <= 0) return false;
            int bpp = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : 4, stride = w * bpp;
            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var r = raw.ToArray();
            var cur = new byte[stride]; var prev = new byte[stride];
            var px = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = r[y * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int x = r[y * (stride + 1) + 1 + i], a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    cur[i] = (byte)(x + pred);
                }
                for (int x = 0; x < w; x++)
                {
                    int i = x * bpp;
                    float g0 = cur[i] / 255f;
                    px[(h - 1 - y) * w + x] = bpp == 1 ? new Color(g0, g0, g0, 1) : bpp == 2 ? new Color(g0, g0, g0, cur[i + 1] / 255f)
                        : new Color(g0, cur[i + 1] / 255f, cur[i + 2] / 255f, bpp == 4 ? cur[i + 3] / 255f : 1f);
                }
                var t = prev; prev = cur; cur = t;
            }
            tex.Replace(w, h, px);
            return true;
        }

        // ---------- JPEG (baseline, YCbCr 4:4:4). Alpha is dropped, as in Unity.
        static readonly int[] zigzag = {
            0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5, 12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
            35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51, 58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };
        static readonly int[] lumQ = {
            16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55, 14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
            18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92, 49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };
        static readonly int[] chromaQ = {
            17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99, 24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99 };

        static float[,] cosTable;
        internal static float[,] Cos
        {
            get
            {
                if (cosTable != null) return cosTable;
                var t = new float[8, 8];
                for (int u = 0; u < 8; u++)
                    for (int x = 0; x < 8; x++)
                        t[u, x] = (u == 0 ? 1f / Mathf.Sqrt(2) : 1f) * 0.5f * (float)Math.Cos((2 * x + 1) * u * Math.PI / 16);
                return cosTable = t;
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            quality = Mathf.Clamp(quality, 1, 100);
            int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
            var q = new int[2][];
            for (int t = 0; t < 2; t++)
            {
                q[t] = new int[64];
                for (int i = 0; i < 64; i++)
                    q[t][i] = Mathf.Clamp(((t == 0 ? lumQ[i] : i < 32 ? chromaQ[i] : 99) * scale + 50) / 100, 1, 255);
            }
            // Fixed-length Huffman codes: 12 DC categories of 4 bits, 162 AC symbols of 8 bits.
            var acSyms = new List<byte> { 0x00, 0xF0 };
            for (int run = 0; run < 16; run++) for (int size = 1; size <= 10; size++) acSyms.Add((byte)(run << 4 | size));
            var acCode = new int[256];
            for (int i = 0; i < acSyms.Count; i++) acCode[acSyms[i]] = i;

            var o = new MemoryStream();
            void Marker(int m, params byte[] body)
            {
                o.WriteByte(0xFF); o.WriteByte((byte)m);
                o.WriteByte((byte)((body.Length + 2) >> 8)); o.WriteByte((byte)(body.Length + 2));
                o.Write(body, 0, body.Length);
            }
            o.WriteByte(0xFF); o.WriteByte(0xD8);
            Marker(0xE0, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0);
            for (int t = 0; t < 2; t++)
            {
                var b = new byte[65]; b[0] = (byte)t;
                for (int i = 0; i < 64; i++) b[1 + i] = (byte)q[t][zigzag[i]];
                Marker(0xDB, b);
            }
            int w = tex.width, h = tex.height;
            Marker(0xC0, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1);
            for (int t = 0; t < 2; t++)
            {
                var dc = new List<byte> { (byte)t, 0, 0, 0, 12, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                for (int i = 0; i < 12; i++) dc.Add((byte)i);
                Marker(0xC4, dc.ToArray());
                var ac = new List<byte> { (byte)(0x10 | t), 0, 0, 0, 0, 0, 0, 0, (byte)acSyms.Count, 0, 0, 0, 0, 0, 0, 0, 0 };
                ac.AddRange(acSyms);
                Marker(0xC4, ac.ToArray());
            }
            Marker(0xDA, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0);

            int bitBuf = 0, bitCnt = 0;
            void Bits(int value, int count)
            {
                for (int i = count - 1; i >= 0; i--)
                {
                    bitBuf = (bitBuf << 1) | ((value >> i) & 1);
                    if (++bitCnt == 8) { o.WriteByte((byte)bitBuf); if (bitBuf == 0xFF) o.WriteByte(0); bitBuf = 0; bitCnt = 0; }
                }
            }
            int Category(int v) { v = Math.Abs(v); int s = 0; while (v > 0) { s++; v >>= 1; } return s; }
            int Extra(int v, int s) => v >= 0 ? v : v + (1 << s) - 1;

            var px = tex.GetPixels();
            var cos = Cos;
            var pred = new int[3];
            var blk = new float[3][]; for (int c = 0; c < 3; c++) blk[c] = new float[64];
            var tmp = new float[64];
            for (int by = 0; by < h; by += 8)
                for (int bx = 0; bx < w; bx += 8)
                {
                    for (int y = 0; y < 8; y++)
                        for (int x = 0; x < 8; x++)
                        {
                            Color c = px[(h - 1 - Math.Min(by + y, h - 1)) * w + Math.Min(bx + x, w - 1)];
                            float r = Mathf.Clamp01(c.r) * 255, g = Mathf.Clamp01(c.g) * 255, b = Mathf.Clamp01(c.b) * 255;
                            blk[0][y * 8 + x] = 0.299f * r + 0.587f * g + 0.114f * b - 128;
                            blk[1][y * 8 + x] = -0.168736f * r - 0.331264f * g + 0.5f * b;
                            blk[2][y * 8 + x] = 0.5f * r - 0.418688f * g - 0.081312f * b;
                        }
                    for (int c = 0; c < 3; c++)
                    {
                        var f = blk[c];
                        for (int v = 0; v < 8; v++) for (int x = 0; x < 8; x++) { float s = 0; for (int y = 0; y < 8; y++) s += cos[v, y] * f[y * 8 + x]; tmp[v * 8 + x] = s; }
                        for (int v = 0; v < 8; v++) for (int u = 0; u < 8; u++) { float s = 0; for (int x = 0; x < 8; x++) s += cos[u, x] * tmp[v * 8 + x]; f[v * 8 + u] = s; }
                        var qt = q[c == 0 ? 0 : 1];
                        int dc = Mathf.Clamp((int)Math.Round(f[0] / qt[0]), -1023, 1023), diff = dc - pred[c], cat = Category(diff);
                        pred[c] = dc;
                        Bits(cat, 4); Bits(Extra(diff, cat), cat);
                        int run = 0;
                        for (int k = 1; k < 64; k++)
                        {
                            int n = zigzag[k], a = Mathf.Clamp((int)Math.Round(f[n] / qt[n]), -1023, 1023);
                            if (a == 0) { run++; continue; }
                            while (run >= 16) { Bits(acCode[0xF0], 8); run -= 16; }
                            int s = Category(a);
                            Bits(acCode[run << 4 | s], 8); Bits(Extra(a, s), s);
                            run = 0;
                        }
                        if (run > 0) Bits(acCode[0x00], 8);
                    }
                }
            if (bitCnt > 0) Bits(0x7F, 8 - bitCnt);
            o.WriteByte(0xFF); o.WriteByte(0xD9);
            return o.ToArray();
        }

        // Baseline (huffman, 8-bit) JPEG reader: one scan, any sampling factors, restart markers.
        class JpegDecoder
        {
            readonly byte[] d;
            int pos, bitBuf, bitCnt, width, height, restartInterval;
            readonly int[][] qt = new int[4][];
            readonly Huff[] dcT = new Huff[4], acT = new Huff[4];
            Comp[] comps;

            class Huff { public int[] maxCode = new int[18], valPtr = new int[17], minCode = new int[17]; public byte[] vals; }
            class Comp { public int id, h, v, tq, td, ta, pred, bw, bh; public byte[] plane; }

            public JpegDecoder(byte[] data) { d = data; pos = 2; }

            int U16() { int v = (d[pos] << 8) | d[pos + 1]; pos += 2; return v; }

            public bool Load(Texture2D tex)
            {
                while (pos < d.Length)
                {
                    if (d[pos++] != 0xFF) continue;
                    int m = d[pos++];
                    if (m == 0xD8 || m == 0xFF || (m >= 0xD0 && m <= 0xD7) || m == 0x01) { if (m == 0xFF) pos--; continue; }
                    if (m == 0xD9) break;
                    int len = U16(), end = pos + len - 2;
                    if (m == 0xDB)
                        while (pos < end)
                        {
                            int pq = d[pos] >> 4, tq = d[pos++] & 3;
                            qt[tq] = new int[64];
                            for (int i = 0; i < 64; i++) qt[tq][zigzag[i]] = pq == 0 ? d[pos++] : U16();
                        }
                    else if (m == 0xC4)
                        while (pos < end)
                        {
                            int tc = d[pos] >> 4, th = d[pos++] & 3;
                            var hf = new Huff();
                            int total = 0, code = 0;
                            for (int l = 1; l <= 16; l++)
                            {
                                int n = d[pos + l - 1];
                                hf.valPtr[l] = total; hf.minCode[l] = code;
                                code += n; total += n;
                                hf.maxCode[l] = n > 0 ? code - 1 : -1;
                                code <<= 1;
                            }
                            hf.maxCode[17] = int.MaxValue;
                            pos += 16;
                            hf.vals = new byte[total];
                            Array.Copy(d, pos, hf.vals, 0, total);
                            pos += total;
                            (tc == 0 ? dcT : acT)[th] = hf;
                        }
                    else if (m == 0xC0 || m == 0xC1)
                    {
                        if (d[pos] != 8) return false;
                        height = (d[pos + 1] << 8) | d[pos + 2]; width = (d[pos + 3] << 8) | d[pos + 4];
                        comps = new Comp[d[pos + 5]];
                        for (int i = 0; i < comps.Length; i++)
                        {
                            int p = pos + 6 + i * 3;
                            comps[i] = new Comp { id = d[p], h = d[p + 1] >> 4, v = d[p + 1] & 15, tq = d[p + 2] };
                        }
                    }
                    else if (m >= 0xC2 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) return false;
                    else if (m == 0xDD) restartInterval = (d[pos] << 8) | d[pos + 1];
                    else if (m == 0xDA)
                    {
                        if (comps == null || width <= 0 || height <= 0) return false;
                        int n = d[pos];
                        var scan = new Comp[n];
                        for (int i = 0; i < n; i++)
                        {
                            var c = Array.Find(comps, x => x.id == d[pos + 1 + i * 2]);
                            if (c == null) return false;
                            c.td = d[pos + 2 + i * 2] >> 4; c.ta = d[pos + 2 + i * 2] & 15;
                            scan[i] = c;
                        }
                        pos = end;
                        Scan(scan);
                        return Finish(tex);
                    }
                    pos = end;
                }
                return false;
            }

            int Bit()
            {
                if (bitCnt == 0)
                {
                    int b = pos < d.Length ? d[pos] : 0;
                    if (b == 0xFF) { int nx = pos + 1 < d.Length ? d[pos + 1] : 0; if (nx == 0) pos += 2; else b = 0; }
                    else pos++;
                    bitBuf = b; bitCnt = 8;
                }
                return (bitBuf >> --bitCnt) & 1;
            }

            int Receive(int s) { int v = 0; for (int i = 0; i < s; i++) v = (v << 1) | Bit(); return s > 0 && v < (1 << (s - 1)) ? v - (1 << s) + 1 : v; }

            int Decode(Huff hf)
            {
                int code = 0;
                for (int l = 1; l <= 16; l++)
                {
                    code = (code << 1) | Bit();
                    if (code <= hf.maxCode[l]) return hf.vals[hf.valPtr[l] + code - hf.minCode[l]];
                }
                throw new InvalidDataException("bad huffman code");
            }

            void Scan(Comp[] scan)
            {
                int hMax = 1, vMax = 1;
                foreach (var c in comps) { hMax = Math.Max(hMax, c.h); vMax = Math.Max(vMax, c.v); }
                int mcuX, mcuY;
                if (scan.Length == 1)
                {
                    var c = scan[0];
                    mcuX = (int)Math.Ceiling(Math.Ceiling(width * c.h / (double)hMax) / 8); mcuY = (int)Math.Ceiling(Math.Ceiling(height * c.v / (double)vMax) / 8);
                    c.bw = mcuX; c.bh = mcuY;
                }
                else
                {
                    mcuX = (width + 8 * hMax - 1) / (8 * hMax); mcuY = (height + 8 * vMax - 1) / (8 * vMax);
                    foreach (var c in scan) { c.bw = mcuX * c.h; c.bh = mcuY * c.v; }
                }
                foreach (var c in scan) { c.plane = new byte[c.bw * 8 * c.bh * 8]; c.pred = 0; }
                var coef = new float[64];
                for (int mcu = 0; mcu < mcuX * mcuY; mcu++)
                {
                    if (restartInterval > 0 && mcu > 0 && mcu % restartInterval == 0)
                    {
                        bitCnt = 0;
                        while (pos + 1 < d.Length && !(d[pos] == 0xFF && d[pos + 1] >= 0xD0 && d[pos + 1] <= 0xD7)) pos++;
                        pos += 2;
                        foreach (var c in scan) c.pred = 0;
                    }
                    int mx = mcu % mcuX, my = mcu / mcuX;
                    foreach (var c in scan)
                    {
                        int hs = scan.Length == 1 ? 1 : c.h, vs = scan.Length == 1 ? 1 : c.v;
                        for (int by = 0; by < vs; by++)
                            for (int bx = 0; bx < hs; bx++)
                            {
                                Array.Clear(coef, 0, 64);
                                var q = qt[c.tq];
                                int s = Decode(dcT[c.td]);
                                c.pred += Receive(s);
                                coef[0] = c.pred * q[0];
                                for (int k = 1; k < 64;)
                                {
                                    int rs = Decode(acT[c.ta]), r = rs >> 4; s = rs & 15;
                                    if (s == 0) { if (r == 15) { k += 16; continue; } break; }
                                    k += r;
                                    if (k > 63) break;
                                    coef[zigzag[k]] = Receive(s) * q[zigzag[k]];
                                    k++;
                                }
                                Idct(coef, c, (mx * hs + bx) * 8, (my * vs + by) * 8);
                            }
                    }
                }
            }

            static void Idct(float[] f, Comp c, int ox, int oy)
            {
                var cos = Cos;
                var tmp = new float[64];
                for (int v = 0; v < 8; v++) for (int x = 0; x < 8; x++) { float s = 0; for (int u = 0; u < 8; u++) s += cos[u, x] * f[v * 8 + u]; tmp[v * 8 + x] = s; }
                int stride = c.bw * 8;
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                    {
                        float s = 0; for (int v = 0; v < 8; v++) s += cos[v, y] * tmp[v * 8 + x];
                        c.plane[(oy + y) * stride + ox + x] = (byte)Mathf.Clamp(Mathf.RoundToInt(s + 128), 0, 255);
                    }
            }

            bool Finish(Texture2D tex)
            {
                if (comps.Length != 1 && comps.Length != 3) return false;
                int hMax = 1, vMax = 1;
                foreach (var c in comps) { if (c.plane == null) return false; hMax = Math.Max(hMax, c.h); vMax = Math.Max(vMax, c.v); }
                var px = new Color[width * height];
                var val = new float[3];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        for (int i = 0; i < comps.Length; i++)
                        {
                            var c = comps[i];
                            val[i] = c.plane[(y * c.v / vMax) * c.bw * 8 + x * c.h / hMax];
                        }
                        Color col;
                        if (comps.Length == 1) col = new Color(val[0] / 255f, val[0] / 255f, val[0] / 255f, 1);
                        else
                        {
                            float yy = val[0], cb = val[1] - 128, cr = val[2] - 128;
                            col = new Color(Mathf.Clamp01((yy + 1.402f * cr) / 255f), Mathf.Clamp01((yy - 0.344136f * cb - 0.714136f * cr) / 255f),
                                Mathf.Clamp01((yy + 1.772f * cb) / 255f), 1);
                        }
                        px[(height - 1 - y) * width + x] = col;
                    }
                tex.Replace(width, height, px);
                return true;
            }
        }
    }
}
