using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AldeTro.Composites;
using SQLite;

namespace AldeTro
{
    /// <summary>
    /// Video queued on the device for a later upload to one or more horses. Stored locally only,
    /// like HorseImage and VoiceNote.
    /// </summary>
    [DataContract]
    public class PendingVideo
    {
        /// <summary>
        /// SQLite assigns the key on insert; the file name cannot serve as the key, since videos
        /// are queued with an empty one.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [DataMember(EmitDefaultValue = false)]
        public int PendingVideoID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public DateTime Date { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string Title { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public string FileName { get; set; }

        /// <summary>
        /// Path of the video file. VideoUI queues an absolute path; see GetAdjustedFullFilePath.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string FilePath { get; set; }

        /// <summary>
        /// SQLite cannot store an array, so the IDs are kept in the HorseIDs text column through
        /// HorseIDsText.
        /// </summary>
        [Ignore]
        [DataMember(EmitDefaultValue = false)]
        public int[] HorseIDs { get; set; }

        /// <summary>
        /// The HorseIDs column: the IDs joined by commas, e.g. "12,40". Null stays null and an
        /// empty array is an empty string.
        /// </summary>
        [Column("HorseIDs")]
        public string HorseIDsText
        {
            get { return HorseIDs == null ? null : string.Join(",", HorseIDs); }
            set { HorseIDs = value?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray(); }
        }

        [DataMember(EmitDefaultValue = false)]
        public VideoQuality Quality { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool SkipIntro { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool SkipOutro { get; set; }

        /// <summary>
        /// Full path of the video file. An absolute FilePath is returned as it is; a relative one
        /// is combined with the app's external files folder, as HorseImage and VoiceNote paths
        /// are.
        /// </summary>
        public string GetAdjustedFullFilePath()
        {
            if (Path.IsPathRooted(FilePath))
                return FilePath;

            return Path.Combine(Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath, FilePath);
        }
    }
}
