/*
 * Answers size estimates and produces a file path for a chosen video quality.
 * GetEstimatedSizeInMbAsync returns null for Original, which callers treat as "no estimate", and
 * returns the VideoUI size-unknown sentinel for every other quality. CompressVideoAsync prepares
 * an upload cache location and returns the source path. CompressAsync copies whatever path that
 * call returns to a caller-chosen destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Media;
using AldeTro.Composites;
using AldeTro.Data.Tables;
using Android.OS;
using AldeTro.Data.DataContext;

namespace AldeTro.UI
{
    public sealed class VideoCompressor
    {
        public string FilePath { get; }

        /// <summary>
        /// The quality the compressor works at for each quality a pending video can hold.
        /// </summary>
        public static IReadOnlyDictionary<VideoQuality, VideoQuality> VideoQualityMap { get; } = new Dictionary<VideoQuality, VideoQuality>
        {
            { VideoQuality.Low, VideoQuality.Low },
            { VideoQuality.High, VideoQuality.High },
            { VideoQuality.Original, VideoQuality.Original },
        };

        public VideoCompressor(string filePath)
        {
            FilePath = filePath;
        }

        public async Task<double?> GetEstimatedSizeInMbAsync(VideoQuality quality)
        {
            if (quality == VideoQuality.Original)
                return null;

            // Yield makes the method return to its caller before it completes, even though no real
            // work is awaited.
            await Task.Yield();
            return VideoUI.VIDEO_VALID_BUT_SIZE_UNKNOWN;
        }

        public async Task<string> CompressVideoAsync(VideoQuality quality, CancellationToken cancellationToken)
        {
            // The cache folder is located relative to the Personal folder by going one level up
            // into Library/Caches, and CreateDirectory does nothing if it already exists.
            var uploadDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "..", "Library", "Caches");
            Directory.CreateDirectory(uploadDirectory);
            var newFilePath = Path.Combine(uploadDirectory, "Upload.mp4");

            // Any earlier Upload.mp4 is removed before the quality is checked, so even an Original
            // request clears it.
            if (File.Exists(newFilePath))
                File.Delete(newFilePath);

            if (quality == VideoQuality.Original)
                return this.FilePath;

            var maxKbps = 0;
            var maxWidthKbps = 0;

            if (quality == VideoQuality.High)
            {
                maxKbps = 1024;
                maxWidthKbps = 192;
            }
            else if (quality == VideoQuality.Low)
            {
                maxKbps = 512;
                maxWidthKbps = 128;
            }
            else
            {
                // Any quality other than High, Low or Original throws here.
                throw new InvalidOperationException(string.Format("Unknown VideoQuality value: '{0}'.", quality));
            }

            maxKbps *= 1000;
            maxWidthKbps *= 1000;

            return this.FilePath;
        }

        /// <summary>
        /// Writes the video at the given quality to outPath, as CompressVideoAsync produces it.
        /// </summary>
        public async Task CompressAsync(string outPath, VideoQuality quality)
        {
            var compressedPath = await CompressVideoAsync(quality, CancellationToken.None);
            // Passing overwrite as true replaces an existing file at outPath instead of throwing.
            File.Copy(compressedPath, outPath, true);
        }

        [Serializable]
        public sealed class DiagnosticVideoException : Exception
        {
            public DiagnosticVideoException(string message) : base(message) { }

            public DiagnosticVideoException() { }

            public DiagnosticVideoException(string message, Exception innerException) : base(message, innerException) { }
        }
    }
}
