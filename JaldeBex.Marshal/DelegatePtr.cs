using System;
using System.Collections.Generic;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Base of the function pointer classes of generated assemblies. A derived class wraps either
	/// a native function pointer, which its delegate calls, or a managed delegate, for which it
	/// holds a native pointer that native code can call. Pins taken for values handed to native
	/// code in a call are kept here until the next call, or with accumulatePins for good.
	/// </summary>
	public abstract class DelegatePtr : IPinnable
	{
		/// <summary>
		/// Pins kept after the last call.
		/// </summary>
		List<IPin> _pins = new List<IPin>();

		/// <summary>
		/// If true, pins are kept across calls.
		/// </summary>
		bool _accumulatePins;

		/// <summary>
		/// Lock object for the pins.
		/// </summary>
		object _lock = new object();

		/// <summary>
		/// Initializes a new instance; the derived class sets the pointer.
		/// </summary>
		protected DelegatePtr()
			: this(false)
		{
		}

		/// <summary>
		/// Initializes a new instance; the derived class sets the pointer.
		/// </summary>
		/// <param name="accumulatePins">If true, pins are kept across calls.</param>
		protected DelegatePtr(bool accumulatePins)
		{
			_accumulatePins = accumulatePins;
		}

		/// <summary>
		/// Initializes a new instance over a native function pointer.
		/// </summary>
		/// <param name="pointer">Native function pointer.</param>
		protected DelegatePtr(IntPtr pointer)
			: this(pointer, false)
		{
		}

		/// <summary>
		/// Initializes a new instance over a native function pointer.
		/// </summary>
		/// <param name="pointer">Native function pointer.</param>
		/// <param name="accumulatePins">If true, pins are kept across calls.</param>
		protected DelegatePtr(IntPtr pointer, bool accumulatePins)
		{
			this.Pointer = pointer;
			_accumulatePins = accumulatePins;
		}

		/// <summary>
		/// Gets the native function pointer.
		/// </summary>
		public IntPtr Pointer { get; protected set; }

		/// <summary>
		/// Pins the function pointer. The wrapper holds the delegates that the pointer needs, so
		/// the pin only keeps the wrapper alive.
		/// </summary>
		public IPin Pin()
		{
			return new Pin(this.Pointer, this, _lock, null);
		}

		/// <summary>
		/// Keeps a pin taken in a call, so what native code received stays pinned after the call.
		/// </summary>
		/// <param name="pin">Pin to keep.</param>
		protected void AddPin(IPin pin)
		{
			lock(_lock)
			{
				_pins.Add(pin);
			}
		}

		/// <summary>
		/// Releases the pins kept from the previous call, unless pins accumulate.
		/// </summary>
		protected void ReleasePins()
		{
			List<IPin> pins;
			lock(_lock)
			{
				if(_accumulatePins)
					return;
				pins = _pins;
				_pins = new List<IPin>();
			}
			foreach(var pin in pins)
				pin.Dispose();
		}
	}
}
