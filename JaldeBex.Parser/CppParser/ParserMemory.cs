using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CppParser
{
    /// <summary>
    /// Unmanaged memory of one parse: the UTF-16 text and every parser struct that points into it.
    /// All of it lives until Dispose, so positions and StringRanges stay valid as long as the
    /// definitions built from them are used.
    /// </summary>
    public unsafe sealed class ParserMemory : IDisposable
    {
        private const int BlockSize = 64 * 1024;
        private readonly List<IntPtr> mBlocks = new List<IntPtr>();
        private byte* mNext;
        private long mLeft;

        /// <summary>
        /// Copies the text; it is followed by a '\0', so End can always be read.
        /// </summary>
        public ParserMemory(string text)
        {
            Start = (char*) Allocate((text.Length + 1) * sizeof(char));
            for (int i = 0; i < text.Length; i++)
                Start[i] = text[i];
            End = Start + text.Length;
        }

        public char* Start { get; private set; }

        /// <summary>
        /// One past the last character of the text.
        /// </summary>
        public char* End { get; private set; }

        /// <summary>
        /// Zeroed memory of the given size, 8-byte aligned.
        /// </summary>
        internal void* Allocate(long size)
        {
            size = (size + 7) & ~7L;
            if (size > mLeft)
            {
                long blockSize = Math.Max(size, BlockSize);
                IntPtr block = Marshal.AllocHGlobal((IntPtr) blockSize);
                mBlocks.Add(block);
                mNext = (byte*) block;
                mLeft = blockSize;
                for (long* p = (long*) mNext; p < (long*) (mNext + blockSize); p++)
                    *p = 0;
            }
            byte* result = mNext;
            mNext += size;
            mLeft -= size;
            return result;
        }

        internal T* New<T>() where T : unmanaged
        {
            return (T*) Allocate(sizeof(T));
        }

        internal StringRange* Range(char* start, char* end)
        {
            StringRange* range = New<StringRange>();
            range->m_pStart = start;
            range->m_pEnd = end;
            return range;
        }

        /// <summary>
        /// A range over a copy of text made by the parser (normalized names).
        /// </summary>
        internal StringRange* Range(string text)
        {
            char* start = (char*) Allocate(text.Length * sizeof(char));
            for (int i = 0; i < text.Length; i++)
                start[i] = text[i];
            return Range(start, start + text.Length);
        }

        /// <summary>
        /// A slot holding a text position, as the parser structs' ...StartInScanner members point to.
        /// </summary>
        internal char** Position(char* position)
        {
            char** slot = (char**) Allocate(sizeof(char*));
            *slot = position;
            return slot;
        }

        public void Dispose()
        {
            foreach (IntPtr block in mBlocks)
                Marshal.FreeHGlobal(block);
            mBlocks.Clear();
            mLeft = 0;
            Start = End = null;
        }
    }
}
