// Stand-in for Android (Mono.Android's Android.Media and Android.Hardware.Camera): the recorder writes a small file where the app asks.
using System;
using System.IO;

namespace Android.Media
{
	public enum AudioSource
	{
		Default = 0,
		Mic = 1
	}

	public enum VideoSource
	{
		Camera = 1
	}

	public enum OutputFormat
	{
		ThreeGpp = 1
	}

	public enum AudioEncoder
	{
		AmrNb = 1
	}

	public enum CamcorderQuality
	{
		High = 1
	}

	public class CamcorderProfile : Java.Lang.Object
	{
		public static CamcorderProfile Get(CamcorderQuality quality) => new CamcorderProfile { VideoFrameWidth = 1280, VideoFrameHeight = 720 };

		public int VideoFrameWidth { get; set; }

		public int VideoFrameHeight { get; set; }
	}

	/// <summary>
	/// Records from the stand-in microphone or camera: Stop writes a small file to the output
	/// path, standing for what was recorded between Start and Stop.
	/// </summary>
	public class MediaRecorder : Java.Lang.Object
	{
		string OutputFile;
		bool Video;
		DateTime Started;
		bool Prepared, Recording;

		public MediaRecorder()
		{
		}

		public void SetAudioSource(AudioSource audioSource)
		{
		}

		public void SetVideoSource(VideoSource videoSource)
		{
			Video = true;
		}

		public void SetOutputFormat(OutputFormat outputFormat)
		{
		}

		public void SetAudioEncoder(AudioEncoder audioEncoder)
		{
		}

		public void SetOutputFile(string path)
		{
			OutputFile = path;
		}

		public void SetProfile(CamcorderProfile profile)
		{
		}

		public void SetVideoFrameRate(int rate)
		{
		}

		public void SetVideoEncodingBitRate(int bitRate)
		{
		}

		public void SetPreviewDisplay(Android.Views.Surface sv)
		{
		}

		public void SetCamera(Android.Hardware.Camera c)
		{
		}

		/// <summary>
		/// Needs an output file, as on Android.
		/// </summary>
		public void Prepare()
		{
			if (OutputFile == null)
				throw new InvalidOperationException("No output file set.");
			Prepared = true;
		}

		public void Start()
		{
			if (!Prepared)
				throw new InvalidOperationException("start called in an invalid state");
			Recording = true;
			Started = DateTime.UtcNow;
		}

		/// <summary>
		/// Ends the recording and writes the file.
		/// </summary>
		public void Stop()
		{
			if (!Recording)
				throw new InvalidOperationException("stop called in an invalid state");
			Recording = false;
			var seconds = Math.Max(1, (int)(DateTime.UtcNow - Started).TotalSeconds);
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(OutputFile)));
			File.WriteAllText(OutputFile, string.Format("stand-in {0} recording, {1} s\n", Video ? "video" : "audio", seconds));
			AndroidHost.Screen.AddEvent(string.Format("Recorded {0} ({1} s)", OutputFile, seconds));
		}

		public void Release()
		{
			Recording = false;
		}
	}
}
namespace Android.Hardware
{
	/// <summary>
	/// The stand-in camera; it only keeps its lock state.
	/// </summary>
	public class Camera : Java.Lang.Object
	{
		public static Camera Open() => new Camera();

		public void Unlock()
		{
		}

		public void Lock()
		{
		}

		public void StartPreview()
		{
		}

		public void StopPreview()
		{
		}

		public void Release()
		{
		}

		public void SetPreviewDisplay(Android.Views.ISurfaceHolder holder)
		{
		}
	}
}
