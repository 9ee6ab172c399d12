/*
 * Tests StructPtr<T> through two subclasses modelled on generated code. PointPtr reads fields by
 * byte offset and indexes the elements of a struct array; HolderPtr exposes a pointer field as an
 * ArrayPtr<int>. Field accessors, ToStruct and Pin all work on one buffer for the struct's value.
 * A pointer field keeps its managed child, which is pinned again every time the parent is pinned.
 * When native code swaps the address, the getter returns a wrapper over the new pointer.
 */
using System;
using System.Runtime.InteropServices;
using JaldeBex.Marshal;
using Xunit;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace JaldeBex.Tests.MarshalRuntime
{
    public class StructPtrTests
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Point { public int X; public int Y; }

        [StructLayout(LayoutKind.Sequential)]
        public struct Holder { public IntPtr Values; }

        /// <summary>Shaped like the struct pointer classes that the exporter writes.</summary>
        public sealed class PointPtr : StructPtr<Point>
        {
            public PointPtr(Point value) : base(value) { }
            public PointPtr(Point[] value) : base(value) { }
            public PointPtr(IntPtr value) : base(value) { }
            /// <summary>
            /// The base class calls this to build typed wrappers, such as the element views that
            /// GetAtIndex returns.
            /// </summary>
            protected override StructPtr<Point> CreateInstance(IntPtr pointer) { return new PointPtr(pointer); }
            public PointPtr this[int index] { get { return (PointPtr)GetAtIndex(index); } }
            /// <summary>
            /// Offsets 0 and 4 match X and Y in the sequential Point layout.
            /// </summary>
            public int X { get { return ReadInt32FromField(0); } set { WriteInt32ToField(0, value); } }
            public int Y { get { return ReadInt32FromField(4); } set { WriteInt32ToField(4, value); } }
        }

        public sealed class HolderPtr : StructPtr<Holder>
        {
            public HolderPtr() { }
            public HolderPtr(IntPtr value) : base(value) { }
            protected override StructPtr<Holder> CreateInstance(IntPtr pointer) { return new HolderPtr(pointer); }
            public ArrayPtr<int> Values
            {
                get { return GetPinnableFromIntPtrField<ArrayPtr<int>>(0); }
                set { SetPinnableToIntPtrField(0, value); }
            }
        }

        [Fact]
        public void StructWrittenToNativeMemory_ReadsBack()
        {
            var point = new PointPtr(new Point { X = 1, Y = 2 });
            point.Y = 5;

            Point value;
            // ToStruct returns something disposable; here the using block is empty and only the
            // copied value is checked.
            using (point.ToStruct(out value)) { }
            Assert.Equal(1, value.X);
            Assert.Equal(5, value.Y);
            using (IPin pin = point.Pin())
            {
                Assert.Equal(5, InteropMarshal.ReadInt32(pin.Pointer, 4));
                // A second PointPtr over the pinned address reads the same memory, not a copy.
                Assert.Equal(1, new PointPtr(pin.Pointer).X);
                // Dispose is refused while a pin is open; once the pin is released, Dispose below
                // succeeds.
                Assert.Throws<InvalidOperationException>(() => point.Dispose());
            }
            point.Dispose();
        }

        [Fact]
        public void StructArray_IndexesElementsWithinTheBuffer()
        {
            var points = new PointPtr(new[] { new Point { X = 1 }, new Point { X = 2 } });

            points[1].Y = 7;

            // The indexer hands back the same wrapper object for an element on every call.
            Assert.Same(points[1], points[1]);
            using (IPin pin = points.Pin())
            {
                // Element 1 starts at byte 8, so its Y is at 8 + 4 = 12.
                Assert.Equal(7, InteropMarshal.ReadInt32(pin.Pointer, 12));
            }
            Assert.Equal(2, points[1].X);
            // With two elements, index 2 is out of range and throws.
            Assert.Throws<IndexOutOfRangeException>(() => points[2]);
        }

        [Fact]
        public void PointerField_HoldsPinnedChildOnEveryPin()
        {
            var holder = new HolderPtr();
            var values = new[] { 4, 5 };
            var row = new ArrayPtr<int>(values);
            holder.Values = row;

            // Two passes show the child is pinned anew on each holder pin: native writes reach
            // values both times, and the getter keeps returning the same row object.
            for (int call = 0; call < 2; call++)
            {
                using (IPin pin = holder.Pin())
                {
                    IntPtr field = InteropMarshal.ReadIntPtr(pin.Pointer);
                    Assert.Equal(5, InteropMarshal.ReadInt32(field, 4));
                    InteropMarshal.WriteInt32(field, 0, 40 + call);
                }
                Assert.Equal(40 + call, values[0]);
                Assert.Same(row, holder.Values);
            }

            // Clearing the field writes a zero pointer on the next pin, and the getter returns
            // null.
            holder.Values = null;
            using (IPin pin = holder.Pin())
            {
                Assert.Equal(IntPtr.Zero, InteropMarshal.ReadIntPtr(pin.Pointer));
            }
            Assert.Null(holder.Values);
        }

        [Fact]
        public void PointerFieldReplacedByNativeCode_ReadsTheNewPointer()
        {
            var holder = new HolderPtr();
            holder.Values = new ArrayPtr<int>(new[] { 1 });
            IntPtr memory = InteropMarshal.AllocHGlobal(4);
            try
            {
                InteropMarshal.WriteInt32(memory, 8);
                using (IPin pin = holder.Pin())
                {
                    // Native code replaces the field's pointer while pinned, so after release the
                    // getter wraps memory, whose first int is 8, instead of the original row.
                    InteropMarshal.WriteIntPtr(pin.Pointer, memory);
                }

                Assert.Equal(8, holder.Values[0]);
            }
            finally
            {
                InteropMarshal.FreeHGlobal(memory);
            }
        }
    }
}
