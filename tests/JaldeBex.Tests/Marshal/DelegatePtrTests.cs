/*
 * Checks that pins kept by a DelegatePtr-derived callback last until its next invocation unless
 * the base was built to accumulate them. HandlerPtr wraps a Func<int, int> in a Cdecl native
 * delegate whose body calls ReleasePins before running the handler. Keep hands a fresh pin to
 * AddPin.
 */
using System;
using System.Runtime.InteropServices;
using JaldeBex.Marshal;
using Xunit;
using Color = JaldeBex.Tests.MarshalRuntime.ArrayPtrTests.Color;
using InteropMarshal = System.Runtime.InteropServices.Marshal;

namespace JaldeBex.Tests.MarshalRuntime
{
    public class DelegatePtrTests
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int NativeHandler(int value);

        /// <summary>Shaped like the function pointer classes that the exporter writes.</summary>
        public sealed class HandlerPtr : DelegatePtr
        {
            /// <summary>
            /// Holding the delegate in a field keeps it reachable, so the function pointer taken
            /// from it stays callable.
            /// </summary>
            readonly NativeHandler _nativeDelegate;

            public HandlerPtr(Func<int, int> handler, bool accumulatePins) : base(accumulatePins)
            {
                // ReleasePins runs first, so pins kept during an earlier call are let go at the
                // start of the next one.
                _nativeDelegate = value => { ReleasePins(); return handler(value); };
                Pointer = InteropMarshal.GetFunctionPointerForDelegate(_nativeDelegate);
            }

            public int Invoke(int value) { return _nativeDelegate(value); }

            /// <summary>As a callback's conversion code keeps what it hands to native code.</summary>
            public void Keep(IPinnable value) { AddPin(value.Pin()); }
        }

        [Fact]
        public void KeptPins_ReleasedOnNextCallUnlessAccumulated()
        {
            foreach (bool accumulate in new[] { false, true })
            {
                var colors = new[] { Color.Red };
                var array = new ArrayPtr<Color>(colors);
                var handler = new HandlerPtr(value => value, accumulate);
                using (IPin pin = array.Pin())
                {
                    InteropMarshal.WriteInt32(pin.Pointer, (int)Color.Blue);
                    // The kept pin is taken while the using pin is still open, so disposing that
                    // pin does not release the buffer.
                    handler.Keep(array);
                }

                handler.Invoke(0);
                // Without accumulation, Invoke releases the kept pin and the Blue written natively
                // is copied back; with accumulation the pin survives the call and colors still
                // reads Red.
                Assert.Equal(accumulate ? Color.Red : Color.Blue, colors[0]);
            }
        }
    }
}
