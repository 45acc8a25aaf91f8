namespace Valvador.Queue
{
    using System;
    using System.IO;

    /// <summary>
    /// Messages are stored in one MemoryStream as records made of a 4-byte length (BitConverter,
    /// platform byte order) followed by the payload. Enqueue appends at the stream's current
    /// position, which reads put back, and read_point_ marks the oldest unread record.
    /// </summary>
    public class NpMessageQueue : IDisposable
    {
        private static readonly int kDefaultBufferSize = 0x2000;

        private MemoryStream message_buffer_;
        /// <summary>
        /// This is static, so one lock is shared by every queue instance.
        /// </summary>
        private static readonly object sync_object_ = new object();
        /// <summary>
        /// Offset of the next record to read; it is reset to 0 once the buffer is emptied.
        /// </summary>
        private long read_point_;
        private bool mIsDispose = false;

        public NpMessageQueue() : this(kDefaultBufferSize)
        {
        }

        public NpMessageQueue(int buffer_size)
        {
            // The size is only the initial capacity; the stream grows as records are written.
            message_buffer_ = new MemoryStream(buffer_size);
        }

        ~NpMessageQueue()
        {
            // From the finalizer only the disposed flag is set; the stream is left alone.
            Dispose(false);
        }

        public void Dequeue()
        {
            IsDispose();

            lock (sync_object_) {
                // An empty stream means nothing is queued, so the call returns quietly.
                if (message_buffer_.Length == 0L) {
                    return;
                }
                // Saved so that later Enqueue writes still land at the end after this read moves
                // the cursor.
                long position = message_buffer_.Position;
                message_buffer_.Seek(read_point_, SeekOrigin.Begin);

                byte[] buffer = new byte[4];
                message_buffer_.Read(buffer, 0, buffer.Length);
                int count = BitConverter.ToInt32(buffer, 0);

                byte[] data = new byte[count];
                message_buffer_.Read(data, 0, count);
                // Example: after enqueuing 3 and 2 bytes the stream is 13 long. The first Dequeue
                // ends at 7, so read_point_ becomes 7; the second ends at 13 and takes this
                // branch.
                if (message_buffer_.Position >= message_buffer_.Length) {
                    buffer = message_buffer_.GetBuffer();
                    Array.Clear(buffer, 0, buffer.Length);
                    // Truncating once every record is consumed stops the buffer growing while
                    // messages keep flowing through.
                    message_buffer_.SetLength(0L);
                    read_point_ = 0L;
                }
                else {
                    read_point_ = message_buffer_.Position;
                    message_buffer_.Seek(position, SeekOrigin.Begin);
                }
            }
        }

        public void Enqueue(byte[] data)
        {
            IsDispose();

            if (data == null) {
                throw new ArgumentNullException("data");
            }

            byte[] buffer = BitConverter.GetBytes(data.Length);
            lock (sync_object_) {
                message_buffer_.Write(buffer, 0, buffer.Length);
                message_buffer_.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Reads the oldest record like Dequeue but leaves read_point_ unchanged, so repeated calls
        /// return the same message; it returns false with data null when empty.
        /// </summary>
        public bool Peek(out byte[] data)
        {
            IsDispose();

            data = null;
            lock (sync_object_) {
                if (message_buffer_.Length == 0L) {
                    return false;
                }
                long position = message_buffer_.Position;
                message_buffer_.Seek(read_point_, SeekOrigin.Begin);

                byte[] buffer = new byte[4];
                message_buffer_.Read(buffer, 0, buffer.Length);
                int count = BitConverter.ToInt32(buffer, 0);

                data = new byte[count];
                message_buffer_.Read(data, 0, count);
                message_buffer_.Seek(position, SeekOrigin.Begin);
            }
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                lock (sync_object_) {
                    if (message_buffer_ != null) {
                        message_buffer_.Close();
                    }
                }
            }
            mIsDispose = true;
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is skipped because the stream has already been closed here.
            GC.SuppressFinalize(this);
        }

        private void IsDispose()
        {
            if (mIsDispose) {
                throw new ObjectDisposedException("NpMessageQueue");
            }
        }
    }
}
