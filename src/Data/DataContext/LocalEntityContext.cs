/*
 * Opens a database file with three tables, for horse images, pending videos and voice notes, each
 * wrapped as an UncachedTable. Every getter throws ObjectDisposedException once the context has
 * been disposed, so no table is handed out after the connection is closed.
 */
using AldeTro.Data.Tables;

namespace AldeTro.Data.DataContext
{
    public class LocalEntityContext : EntityContext
    {
        public LocalEntityContext(string databaseFilePath)
            : base(databaseFilePath)
        {
            __horseImages = UncachedRepo<HorseImage>();
            __pendingVideos = UncachedRepo<PendingVideo>();
            __voiceNotes = UncachedRepo<VoiceNote>();
        }

        private readonly UncachedTable<HorseImage> __horseImages;
        public UncachedTable<HorseImage> HorseImages
        {
            get { ThrowIfDisposed(); return __horseImages; }
        }

        private readonly UncachedTable<PendingVideo> __pendingVideos;
        public UncachedTable<PendingVideo> PendingVideos
        {
            get { ThrowIfDisposed(); return __pendingVideos; }
        }

        private readonly UncachedTable<VoiceNote> __voiceNotes;
        public UncachedTable<VoiceNote> VoiceNotes
        {
            get { ThrowIfDisposed(); return __voiceNotes; }
        }
    }
}
