/*
 * Exercises ArrayPtr and WCharArrayPtr, which present either a managed array or a raw native
 * address as a pointer that native code can use. A managed-backed array is pinned through Pin(),
 * and native code reads and writes through the IPin's Pointer. For int arrays those writes are
 * visible in the array; for enum arrays they are copied back only when the last pin is released.
 * Arrays built over HGlobal memory are indexed in place using the element type's size. Pointer
 * arrays pin each element and take back pointers that native code replaced, and UTF-16 text is
 * read up to a length or a terminator.
 */
using System;
using System.Runtime.InteropServices;
using JaldeBex.Marshal;
using Xunit;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace JaldeBex.Tests.MarshalRuntime
{
    public class ArrayPtrTests
    {
        /// <summary>
        /// The tests write these members into pinned memory as 32-bit ints, and DelegatePtrTests
        /// imports this enum through an alias.
        /// </summary>
        public enum Color { Red, Green, Blue }

        /// <summary>
        /// Sequential layout puts X at offset 0 and Y at offset 4, so element i of an
        /// ArrayPtr&lt;Point&gt; starts 8 * i bytes into the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Point { public int X; public int Y; }

        [Fact]
        public void ArrayPinnedForCall_NativeWritesReachTheArray()
        {
            var values = new[] { 1, 2, 3 };
            var array = new ArrayPtr<int>(values);

            using (IPin pin = array.Pin())
            {
                // An int is 4 bytes, so offset 4 is element 1 (value 2) and offset 8 is element 2.
                Assert.Equal(2, InteropMarshal.ReadInt32(pin.Pointer, 4));
                InteropMarshal.WriteInt32(pin.Pointer, 8, 30);
            }

            // For an int array the native write reaches values directly, and ToArray(3) copies the
            // first three elements out.
            Assert.Equal(30, values[2]);
            Assert.Equal(new[] { 1, 2, 30 }, array.ToArray(3));
        }

        [Fact]
        public void EnumArray_NativeValuesCopiedBackWhenLastPinReleased()
        {
            var colors = new[] { Color.Red, Color.Green };
            var array = new ArrayPtr<Color>(colors);

            // The outer pin stays open while the inner one is taken and disposed, which shows how
            // nested pins on one array behave.
            IPin outer = array.Pin();
            using (IPin inner = array.Pin())
            {
                // A second pin on an array that is already pinned reuses the same buffer, so both
                // pins give the same address.
                Assert.Equal(outer.Pointer, inner.Pointer);
                InteropMarshal.WriteInt32(inner.Pointer, 0, (int)Color.Blue);
            }
            // The outer pin still holds the buffer, so Blue has not been copied into colors yet.
            Assert.Equal(Color.Red, colors[0]);
            outer.Dispose();
            // The test expects the second Dispose to be harmless; the copy-back checked below
            // happens once, when the last pin goes.
            outer.Dispose();

            Assert.Equal(Color.Blue, colors[0]);
            Assert.Equal(Color.Green, colors[1]);
        }

        [Fact]
        public void ArrayOverNativeMemory_ReadAndWrittenByIndex()
        {
            // 16 bytes hold four ints or two Points, and the views below overlap on this memory.
            IntPtr memory = InteropMarshal.AllocHGlobal(16);
            try
            {
                InteropMarshal.WriteInt32(memory, 4, 20);
                var ints = new ArrayPtr<int>(memory);

                // Index 2 of an int view is byte offset 8, which the assertion below reads back
                // directly.
                ints[2] = 9;

                Assert.Equal(20, ints[1]);
                Assert.Equal(9, InteropMarshal.ReadInt32(memory, 8));
                // Pinning an array that wraps native memory gives the wrapped address itself.
                using (IPin pin = ints.Pin())
                {
                    Assert.Equal(memory, pin.Pointer);
                }

                // Element 1 of the Point view covers bytes 8 to 15, so X = 3 overwrites the 9 at
                // offset 8 and Y = 4 lands at offset 12.
                var points = new ArrayPtr<Point>(memory);
                points[1] = new Point { X = 3, Y = 4 };
                Assert.Equal(4, InteropMarshal.ReadInt32(memory, 12));
                Assert.Equal(3, points.ToArray(2)[1].X);

                ints.CopyFrom(new[] { 1, 0, 0 });
                // After CopyFrom, bytes 0 to 3 hold the int 1. Little-endian bool elements of one
                // byte each therefore read true, false, and setting flags[1] makes the first two
                // bytes form the short 0x0101.
                var flags = new ArrayPtr<bool>(memory);
                Assert.Equal(new[] { true, false }, new[] { flags[0], flags[1] });
                flags[1] = true;
                Assert.Equal(0x0101, new ArrayPtr<short>(memory)[0]);
            }
            finally
            {
                // Freeing in finally releases the memory even when an assertion fails.
                InteropMarshal.FreeHGlobal(memory);
            }
        }

        [Fact]
        public void PointerArray_PassesPinnedElementsAndTakesBackReplacedPointers()
        {
            // One row is backed by a managed array and one is null, so pinning must write both a
            // real address and a zero.
            var rows = new[] { new ArrayPtr<int>(new[] { 1, 2 }), null };
            var table = new ArrayPtr<ArrayPtr<int>>(rows);
            IntPtr memory = InteropMarshal.AllocHGlobal(8);
            try
            {
                InteropMarshal.WriteInt32(memory, 4, 9);
                using (IPin pin = table.Pin())
                {
                    // Pinning the table pins each row: slot 0 points at {1, 2}, so offset 4 reads
                    // 2, and the null row is written as IntPtr.Zero one pointer-width further on.
                    Assert.Equal(2, InteropMarshal.ReadInt32(InteropMarshal.ReadIntPtr(pin.Pointer), 4));
                    Assert.Equal(IntPtr.Zero, InteropMarshal.ReadIntPtr(pin.Pointer, IntPtr.Size));
                    // Native code replaces the null slot with the address of memory, whose element
                    // 1 is 9.
                    InteropMarshal.WriteIntPtr(pin.Pointer, IntPtr.Size, memory);
                }
                // After release, the replaced pointer is taken back into rows, so rows[1] is now
                // non-null and reads 9 from memory.
                Assert.Equal(2, rows[0][1]);
                Assert.Equal(9, rows[1][1]);

                // The table over native memory uses only slot 0, which fits within the 8 allocated
                // bytes.
                var native = new ArrayPtr<ArrayPtr<int>>(memory);
                native[0] = new ArrayPtr<int>(new[] { 5 });
                Assert.Equal(5, native[0][0]);
                // Storing null reads back as null rather than as a wrapper around a zero address.
                native[0] = null;
                Assert.Null(native[0]);
            }
            finally
            {
                InteropMarshal.FreeHGlobal(memory);
            }
        }

        [Fact]
        public void StringPointers_ReadTextUpToLengthOrNull()
        {
            // Parameterless ToString stops at the first '\0', while ToString(5) and ToArray(4)
            // take exactly that many chars, including the embedded '\0'.
            var wide = new WCharArrayPtr("hi\0there");
            Assert.Equal("hi", wide.ToString());
            Assert.Equal("hi\0th", wide.ToString(5));
            Assert.Equal("hi\0t", new string(wide.ToArray(4)));
            // StringToHGlobalUni allocates "xyz" as UTF-16 with a terminator, so index 2 is 'z'.
            IntPtr memory = InteropMarshal.StringToHGlobalUni("xyz");
            try
            {
                Assert.Equal('z', new WCharArrayPtr(memory)[2]);
                // a shorter text copied over it ends at its own terminator
                var buffer = new WCharArrayPtr(memory);
                buffer.CopyFrom("a");
                Assert.Equal("a", buffer.ToString());
            }
            finally
            {
                InteropMarshal.FreeHGlobal(memory);
            }
        }
    }
}
