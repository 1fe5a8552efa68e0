/*
 * Shares one length-prefixed byte message between processes through a named memory-mapped file and
 * a named mutex. Both names derive from the channel name, so every process opening the same name
 * sees the same buffer. The layout is a 4-byte Int32 length at offset 0, followed by the payload
 * at offset 4. Each write overwrites the previous message, and reads do not consume it. Every read
 * or write waits on the mutex with an optional timeout and releases it in finally.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace LordaLin.Imms.Wpf.Utilities
{
    public sealed class IpcChannel : IDisposable
    {
        private readonly MemoryMappedFile file;
        private readonly MemoryMappedViewAccessor accessor;
        private readonly Mutex mutex;
        /// <summary>
        /// Set once Dispose has run; later Read, Write and ReadBytes calls then throw
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;

        public string Name { get; }
        /// <summary>
        /// Read and Write check their ranges against this requested size, while ReadLengthPrefix
        /// checks against the view accessor's own capacity.
        /// </summary>
        public long Capacity { get; }

        public IpcChannel(string name, long capacity)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Capacity = capacity;

            // CreateOrOpen lets the first process create the mapping and later ones attach to it.
            // The fixed suffixes keep the mapping and mutex names distinct while tying both to the
            // channel name.
            file = MemoryMappedFile.CreateOrOpen(name + " IPC Channel", capacity, MemoryMappedFileAccess.ReadWrite);
            accessor = file.CreateViewAccessor();
            // Not initially owned: the mutex is held only for the span of a single read or write.
            mutex = new Mutex(false, name + " IPC Mutex");
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            mutex.Dispose();
            accessor.Dispose();
            file.Dispose();

            disposed = true;
        }

        public int Read(byte[] data, int offset, int length, int timeout = -1)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            // Requires offset + 4 + length to fit within Capacity. For example, capacity 100
            // allows offset 0 with a length of up to 96.
            if (offset + 4 + length > Capacity)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // A zero length returns before the mutex is taken.
            if (length == 0)
            {
                return 0;
            }

            // A timeout of -1 waits indefinitely; any other timeout that expires throws
            // TimeoutException.
            if (!mutex.WaitOne(timeout))
            {
                throw new TimeoutException();
            }
            try
            {
                // Copies at most the stored message length. For example, asking for 50 bytes when
                // a 20-byte message is stored returns 20.
                int n = Math.Min(length, ReadLengthPrefix());
                return accessor.ReadArray(4, data, offset, n);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public void Write(byte[] data, int offset, int length, int timeout = -1)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (offset + 4 + length > Capacity)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (length == 0)
            {
                return;
            }

            if (!mutex.WaitOne(timeout))
            {
                throw new TimeoutException();
            }
            try
            {
                // The prefix and payload are both written while the mutex is held, so a reader
                // taking the mutex never sees a prefix that mismatches the bytes after it.
                accessor.Write(0, length);
                accessor.WriteArray(4, data, offset, length);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        public byte[] ReadBytes(int timeout = -1)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (!mutex.WaitOne(timeout))
            {
                throw new TimeoutException();
            }
            try
            {
                // Allocates exactly the stored length, so a prefix of 0 gives an empty array.
                int n = ReadLengthPrefix();
                byte[] data = new byte[n];
                // A short copy throws IOException rather than returning a partial message.
                if (accessor.ReadArray(4, data, 0, n) != n)
                {
                    throw new IOException();
                }

                return data;
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        private int ReadLengthPrefix()
        {
            int n = accessor.ReadInt32(0);
            // Rejects a negative prefix, or one that would run past the view, before any array is
            // allocated. For example, a 1024-byte view accepts prefixes of 0 to 1020.
            if (n < 0 || n > accessor.Capacity - 4)
            {
                throw new IOException();
            }

            return n;
        }

        public void WriteBytes(byte[] data, int timeout = -1)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // An empty array goes to Write, which returns at length zero, so nothing is written
            // and the previous message stays in place.
            Write(data, 0, data.Length, timeout);
        }
    }
}
