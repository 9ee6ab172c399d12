using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Helps with accessing the dll global variables.
	/// </summary>
	public sealed class DllVariableCollection
	{
		/// <summary>
		/// Holds the dll.
		/// </summary>
		DllLoader _dllLoader;

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.DllVariableCollection"/> class.
		/// </summary>
		/// <param name="dllName">Dll name.</param>
		public DllVariableCollection(string dllName)
		{
			_dllLoader = new DllLoader(dllName);
		}

		/// <summary>
		/// Gets a bool value from the dll.
		/// </summary>
		/// <returns>The bool value.</returns>
		/// <param name="variableName">Variable name.</param>
		public bool GetBoolValue(string variableName)
		{
			// Any nonzero byte reads as true, matching the C rule for a one-byte bool.
			return !(System.Runtime.InteropServices.Marshal.ReadByte(this.GetVariableAddress(variableName)) == 0);
		}

		/// <summary>
		/// Gets a byte value from the dll.
		/// </summary>
		/// <returns>The bool value.</returns>
		/// <param name="variableName">Variable name.</param>
		public byte GetByteValue(string variableName)
		{
			return System.Runtime.InteropServices.Marshal.ReadByte(this.GetVariableAddress(variableName));
		}

		/// <summary>
		/// Gets a short value from the dll.
		/// </summary>
		/// <returns>The int16 value.</returns>
		/// <param name="variableName">Variable name.</param>
		public Int16 GetInt16Value(string variableName)
		{
			return System.Runtime.InteropServices.Marshal.ReadInt16(this.GetVariableAddress(variableName));
		}

		/// <summary>
		/// Gets a int value from the dll.
		/// </summary>
		/// <returns>The int32 value.</returns>
		/// <param name="variableName">Variable name.</param>
		public Int32 GetInt32Value(string variableName)
		{
			return System.Runtime.InteropServices.Marshal.ReadInt32(this.GetVariableAddress(variableName));
		}

		/// <summary>
		/// Gets a long value from the dll.
		/// </summary>
		/// <returns>The int64 value.</returns>
		/// <param name="variableName">Variable name.</param>
		public Int64 GetInt64Value(string variableName)
		{
			return System.Runtime.InteropServices.Marshal.ReadInt64(this.GetVariableAddress(variableName));
		}

		/// <summary>
		/// Gets a double value from the dll.
		/// </summary>
		/// <returns>The double value.</returns>
		/// <param name="variableName">Variable name.</param>
		public double GetDoubleValue(string variableName)
		{
			// The exact IEEE 754 bits of the native double are kept.
			var bits = System.Runtime.InteropServices.Marshal.ReadInt64(this.GetVariableAddress(variableName));
			return BitConverter.Int64BitsToDouble(bits);
		}

		/// <summary>
		/// Gets a pointer value from the dll.
		/// </summary>
		/// <returns>The IntPtr value.</returns>
		/// <param name="variableName">Variable name.</param>
		public IntPtr GetIntPtrValue(string variableName)
		{
			return System.Runtime.InteropServices.Marshal.ReadIntPtr(this.GetVariableAddress(variableName));
		}

		/// <summary>
		/// Gets a structure value from the dll.
		/// </summary>
		/// <returns>The IntPtr value.</returns>
		/// <param name="variableName">Variable name.</param>
		public TYPE GetStructValue<TYPE>(string variableName)
		{
			// The layout of TYPE must match the native variable's layout; the data is copied into
			// a new managed value.
			return (TYPE)System.Runtime.InteropServices.Marshal.PtrToStructure(this.GetVariableAddress(variableName), typeof(TYPE));
		}

		/// <summary>
		/// Gets a pinnable reference from the dll. Creates an instance of TYPE by passing 
		/// the address of the variable to the constructor.
		/// Can be used to create Pins for libraries, or handles to SafeSystemHandles
		/// </summary>
		/// <returns>The IPinnable&lt;TYPE&gt; value.</returns>
		/// <param name="variableName">Variable name.</param>
		/// <typeparam name="TYPE">Instance type.</typeparam>
		public TYPE GetIPinnableValue<TYPE>(string variableName)
			where TYPE: IPinnable
		{
			// Here the variable holds a pointer, and that pointer value goes to the constructor. A
			// null pointer returns default(TYPE), which is null for classes.
			var address = this.GetIntPtrValue(variableName);
			if(address == IntPtr.Zero)
				return default(TYPE);
			// TYPE needs a public constructor taking a single IntPtr.
			return (TYPE)InstanceCreator.CreateInstance(typeof(TYPE), address);
		}

		/// <summary>
		/// Gets a pinnable reference from the dll. Creates an instance of TYPE by passing 
		/// the variable address to the constructor.
		/// Can be used to create Pins for libraries, or handles to SafeSystemHandles
		/// </summary>
		/// <returns>The IPinnable&lt;TYPE&gt; value.</returns>
		/// <param name="variableName">Variable name.</param>
		/// <typeparam name="TYPE">Instance type.</typeparam>
		public TYPE GetIPinnableValueByValue<TYPE>(string variableName)
			where TYPE: IPinnable
		{
			// Here the variable's own address goes to the constructor. GetVariableAddress throws
			// rather than returning zero, so default is not reached in practice.
			var address = this.GetVariableAddress(variableName);
			if(address == IntPtr.Zero)
				return default(TYPE);
			return (TYPE)InstanceCreator.CreateInstance(typeof(TYPE), address);
		}

		/// <summary>
		/// Sets a bool variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetBoolValue(string variableName, bool value)
		{
			// Written as one byte, 1 or 0, which GetBoolValue reads back as nonzero.
			System.Runtime.InteropServices.Marshal.WriteByte(this.GetVariableAddress(variableName), value? (byte)1: (byte)0);
		}

		/// <summary>
		/// Sets a byte variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetByteValue(string variableName, byte value)
		{
			System.Runtime.InteropServices.Marshal.WriteByte(this.GetVariableAddress(variableName), value);
		}

		/// <summary>
		/// Sets a int16 variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetInt16Value(string variableName, Int16 value)
		{
			System.Runtime.InteropServices.Marshal.WriteInt16(this.GetVariableAddress(variableName), value);
		}

		/// <summary>
		/// Sets a int32 variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetInt32Value(string variableName, Int32 value)
		{
			System.Runtime.InteropServices.Marshal.WriteInt32(this.GetVariableAddress(variableName), value);
		}

		/// <summary>
		/// Sets a int64 variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetInt64Value(string variableName, Int64 value)
		{
			System.Runtime.InteropServices.Marshal.WriteInt64(this.GetVariableAddress(variableName), value);
		}

		/// <summary>
		/// Sets a double variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetDoubleValue(string variableName, double value)
		{
			// The value is stored by its raw bits, so GetDoubleValue reads back the exact same
			// double.
			var bits = BitConverter.DoubleToInt64Bits(value);
			System.Runtime.InteropServices.Marshal.WriteInt64(this.GetVariableAddress(variableName), bits);
		}

		/// <summary>
		/// Sets a pointer variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		public void SetIntPtrValue(string variableName, IntPtr value)
		{
			System.Runtime.InteropServices.Marshal.WriteIntPtr(this.GetVariableAddress(variableName), value);
		}

		/// <summary>
		/// Sets a pinnable reference to the dll variable by storing the pinned pointer.
		/// </summary>
		/// <returns>The Pin bject. Must be be disposed. Do not dispose pin before the reference is released 
		/// from unmanaged code by setting to null or by setting to new value</returns>
		/// <param name="variableName">Variable name.</param>
		/// <param name="pinnable">Pinnable object.</param>
		public IPin SetIPinnableValue(string variableName, JaldeBex.Marshal.IPinnable pinnable)
		{
			// A null pinnable stores a zero pointer, so native code sees NULL and no pin is
			// created.
			if(pinnable == null)
			{
				this.SetIntPtrValue(variableName, IntPtr.Zero);
				return null;
			}
			else
			{
				// Pinning comes before the store, so the native side never receives an address
				// that is not pinned.
				var pin = pinnable.Pin();
				this.SetIntPtrValue(variableName, pin.Pointer);
				return pin;
			}
		}

		/// <summary>
		/// Sets a struct variable into memory.
		/// </summary>
		/// <param name="variableName">Variable name.</param>
		/// <param name="value">Value.</param>
		/// <typeparam name="TYPE">The type of the object.</typeparam>
		public void SetStructValue<TYPE>(string variableName, TYPE value)
		{
			// With false, the old contents are not freed first, so any native pointers held inside
			// the struct are simply overwritten.
			System.Runtime.InteropServices.Marshal.StructureToPtr(value, this.GetVariableAddress(variableName), false);
		}

		/// <summary>
		/// Gets the address of the specified variable name.
		/// </summary>
		/// <returns>The variable address.</returns>
		/// <param name="variableName">Variable name.</param>
		IntPtr GetVariableAddress(string variableName)
		{
			var result = _dllLoader.GetAddress(variableName);
			// An unknown name or a library that failed to load ends up here and throws, instead of
			// dereferencing address zero.
			if(result == IntPtr.Zero)
				throw new InvalidOperationException(
					string.Format("Unable to get pointer to variable {0} from dll {1}", variableName, _dllLoader.DllName));
			return result;
		}
	}
}
