using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Holds a collection of pinned objects referenced by the pointer.
	/// On cleanup will release all the pinned objects referenced by the pointer.
	/// </summary>
	class PinCollection : IDisposable
	{
		/// <summary>
		/// Holds a reference to the pinnable and to the pinned object for the pinnable.
		/// </summary>
		struct PinListData
		{
			/// <summary>
			/// The pinnable underlying the pin.
			/// </summary>
			public IPinnable Pinnable;

			/// <summary>
			/// Pin object for the pinnable.
			/// </summary>
			public IPin Pin;

			/// <summary>
			/// </summary>
			/// <param name="pinnable"></param>
			/// <param name="pin"></param>
			public PinListData(IPinnable pinnable, IPin pin)
			{
				Pinnable = pinnable;
				this.Pin = pin;
			}
		}

		/// <summary>
		/// Holds list of pins registered to this pin collection.
		/// </summary>
		List<PinListData> _pins = new List<PinListData>();

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.PinCollection"/> class.
		/// </summary>
		public PinCollection()
		{
		}

		/// <summary>
		/// Pins the specified pinnable.
		/// </summary>
		/// <param name="pinnable">The pinnable objecto to be pinned.</param>
		public IPin Add(IPinnable pinnable) 
		{ 
			// A null pinnable is ignored and not added to the list, so Dispose never sees a null
			// pin from this path.
			if(pinnable == null)
				return null; 
			var pin = pinnable.Pin();
			_pins.Add(new PinListData(pinnable, pin));
			return pin;
		}

		/// <summary>
		/// Allows replacing of one pinnable with another one in one go.
		/// </summary>
		/// <param name="oldPinnable">The old pinnable.</param>
		/// <param name="newPinnable">The new pinnable.</param>
		public IPin Set(IPinnable oldPinnable, IPinnable newPinnable)
		{
			// The new pinnable is pinned before the old pin is released, so when both are the same
			// object its pin count never drops to zero in between.
			var pin = (newPinnable == null)? null: newPinnable.Pin();

			var newListData = new PinListData(newPinnable, pin);
			// Only the first entry matching oldPinnable by reference is replaced.
			int index = (oldPinnable == null)? -1: this.FindPinnable(oldPinnable);

			if(index < 0)
			{
				// A null new pinnable with no matching old one leaves the list unchanged.
				if(pin != null)
					_pins.Add(newListData);
				return pin;
			}
			else
			{
				// The old pin is always released. A null replacement removes the entry instead of
				// storing a null pin.
				_pins[index].Pin.Dispose();
				if(pin == null)
					_pins.RemoveAt(index);
				else
					_pins[index] = newListData;
				return pin;
			}
		}

		/// <summary>
		/// Releases all the object pinned by the pin collection.
		/// </summary>
		public void Dispose()
		{
			// Every pin is released once, and Clear keeps a second Dispose call from releasing
			// them again.
			foreach(var data in _pins)
				data.Pin.Dispose();
			_pins.Clear();
		}

		/// <summary>
		/// Finds the pinnable registered to this pin collection.
		/// </summary>
		/// <param name="pinnable">Pinnable.</param>
		/// <returns>-1 if not found.</returns>
		int FindPinnable(IPinnable pinnable)
		{
			if(pinnable == null)
				return -1;

			var i = 0;
			foreach(var item in _pins)
			{
				// Matching uses the == operator on the interface type, which is reference
				// equality.
				if(item.Pinnable == pinnable)
					return i;
				++i;
			}
			return -1;
		}
	}
}
