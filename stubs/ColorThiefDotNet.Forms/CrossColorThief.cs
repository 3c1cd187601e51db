// Stand-in for ColorThiefDotNet.Forms (not served here): reads an image's bytes (URI over HTTP, file or
// stream), decodes them with StbImageSharp and returns its most frequent colour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using StbImageSharp;
using Xamarin.Forms;

namespace ColorThiefDotNet
{
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;

        public string ToHexString() => $"#{R:X2}{G:X2}{B:X2}";
    }

    public class QuantizedColor
    {
        public QuantizedColor(Color color, int population) { Color = color; Population = population; }
        public Color Color { get; }
        public int Population { get; }
    }
}

namespace ColorThiefDotNet.Forms
{
    public class ColorThief
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>Counts every quality-th pixel, colours reduced to 5 bits a channel; near-white pixels are skipped when ignoreWhite is set.</summary>
        public async Task<QuantizedColor> GetColor(ImageSource sourceImage, int quality = 10, bool ignoreWhite = true)
        {
            var image = ImageResult.FromMemory(await ReadBytes(sourceImage), ColorComponents.RedGreenBlue);
            var counts = new Dictionary<int, int>();
            for (var i = 0; i < image.Width * image.Height; i += Math.Max(1, quality))
            {
                int r = image.Data[i * 3], g = image.Data[i * 3 + 1], b = image.Data[i * 3 + 2];
                if (ignoreWhite && r > 250 && g > 250 && b > 250)
                    continue;
                var key = (r >> 3) << 10 | (g >> 3) << 5 | (b >> 3);
                counts[key] = counts.TryGetValue(key, out var n) ? n + 1 : 1;
            }
            // This stub takes the most frequent 5-bit bucket, where the library's GetColor
            // quantizes the sampled pixels with modified median cut, so the two can pick different
            // colours for the same image.
            var top = counts.OrderByDescending(c => c.Value).First();
            var color = new ColorThiefDotNet.Color { R = (byte)((top.Key >> 10 & 31) << 3 | 4), G = (byte)((top.Key >> 5 & 31) << 3 | 4), B = (byte)((top.Key & 31) << 3 | 4) };
            return new QuantizedColor(color, top.Value);
        }

        static async Task<byte[]> ReadBytes(ImageSource source)
        {
            switch (source)
            {
                case UriImageSource uri:
                    return await client.GetByteArrayAsync(uri.Uri);
                case FileImageSource file:
                    return File.ReadAllBytes(file.File);
                case StreamImageSource stream:
                    using (var input = await stream.Stream(CancellationToken.None))
                    using (var memory = new MemoryStream())
                    {
                        await input.CopyToAsync(memory);
                        return memory.ToArray();
                    }
                default:
                    throw new NotSupportedException(source?.GetType().Name);
            }
        }
    }

    public static class CrossColorThief
    {
        public static ColorThief Current { get; } = new ColorThief();
    }
}
