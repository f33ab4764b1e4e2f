using System;
using System.Collections.Generic;

namespace CardMaker.Common
{
    /// <summary>
    /// Hands out response buffers of the exact size asked and keeps freed ones for reuse.
    /// </summary>
    public class NetAllocator
    {
        private const int MaxFree = 8;
        private List<byte[]> free_ = new List<byte[]>(MaxFree);

        public NetAllocator()
        {
        }

        public byte[] allocate(int size)
        {
            lock (free_)
            {
                for (int i = 0; i < free_.Count; ++i)
                {
                    // Only an exact length match is reused; a larger buffer never serves a smaller
                    // request.
                    if (free_[i].Length == size)
                    {
                        byte[] buffer = free_[i];
                        free_.RemoveAt(i);
                        return buffer;
                    }
                }
            }
            // Made outside the lock. A new buffer is zero-filled, while a reused one keeps its old
            // bytes.
            return new byte[size];
        }

        /// <summary>
        /// Null is ignored.
        /// </summary>
        public void free(byte[] buffer)
        {
            if (null == buffer)
            {
                return;
            }
            lock (free_)
            {
                // At most MaxFree (8) buffers are kept, and the oldest freed one is dropped first.
                if (MaxFree <= free_.Count)
                {
                    free_.RemoveAt(0);
                }
                free_.Add(buffer);
            }
        }
    }
}
