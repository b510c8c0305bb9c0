namespace syvelin.Video
{
    public interface IMjpegStream
    {
        /**
         * URL description
         */
        string host
        {
            get;
        }
        ushort port
        {
            get;
        }
        string source
        {
            get;
            set;
        }
        string url
        {
            get;
        }
        string user
        {
            get;
        }
        string password
        {
            get;
        }


        MjpegStream.PtrOnErrorCallback onErrorCallback
        {
            get;
            set;
        }
        MjpegStream.PtrOnDataCallback onDataCallback
        {
            get;
            set;
        }


        /**
         * Thread-safe, remove and free the input frame
         */
        byte[] DequeueFrame();

        /**
         * Thread-safe, see the input frame, but do not remove it
         */
        byte[] PeekFrame();

        /**
         * Thread-safe
         * Delete all frames
         */
        void DeleteAllFrames();

        /**
         * NON Thread-safe
         */
        string Dump();
    }
}
