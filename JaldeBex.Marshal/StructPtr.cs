namespace JaldeBex.Marshal
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Base class for pointers to structures
    /// </summary>
    /// <typeparam name="TYPE">Struct type of the structure</typeparam>
    public abstract class StructPtr<TYPE> : IDisposable, IPinnable, IUnpinnable where TYPE: struct
    {
        /// <summary>
        /// The size of the struct
        /// </summary>
        public static readonly int SizeOfStruct = SizeOfType.Get(typeof(TYPE));

        /// <summary>
        /// The struct type
        /// </summary>
        protected static readonly Type StructType = typeof(TYPE);

        /// <summary>
        /// The internal data of the StructPtr
        /// </summary>
        private class Data
        {
            /// <summary>
            /// Owned native buffer; null when the instance wraps an external pointer or after
            /// Dispose. Its Size may hold several structs when built from an array.
            /// </summary>
            public AllocatedPtr _struct;
            /// <summary>
            /// External pointer; when non-zero it takes precedence over the owned buffer in
            /// GetPointer and Pin.
            /// </summary>
            public IntPtr _pointer;
            /// <summary>
            /// Counts nested Pin calls. Child pointers are pinned only on the 0 to 1 step and
            /// released only on the 1 to 0 step.
            /// </summary>
            public int _pinRefCount = 0;
            public object _lock = new object();
            /// <summary>
            /// Keyed by byte offset of a pointer field within the struct. Holds the wrapper objects
            /// whose native pointers are written into those fields while this struct is pinned.
            /// </summary>
            public Dictionary<long, PinItem> _fieldOffsetToPinnableObjectMap = new Dictionary<long, PinItem>();
            public PinCollection _pinCollection = new PinCollection();
            /// <summary>
            /// Cache of wrappers for array elements other than index 0, so repeated GetAtIndex
            /// calls return the same object and its pins and child pointers are kept.
            /// </summary>
            public Dictionary<int, StructPtr<TYPE>> _indexToStructPtrMap = new Dictionary<int, StructPtr<TYPE>>();
        }

        /// <summary>
        /// Pairs a pinnable child with whether its pinned pointer should be written into the field
        /// on Pin. Inline struct fields use false because the field holds the data itself, not a
        /// pointer.
        /// </summary>
        private class PinItem
        {
            public PinItem(IPinnable pinnable)
            {
                this.Pinnable = pinnable;
                this.CopyPointerOnPin = true;
            }

            public PinItem(IPinnable pinnable, bool copyPointerOnPin)
            {
                this.Pinnable = pinnable;
                this.CopyPointerOnPin = copyPointerOnPin;
            }

            public IPinnable Pinnable { get; private set; }
            public bool CopyPointerOnPin { get; private set; }
        }

        /// <summary>
        /// The struct and pointer data
        /// </summary>
        Data _data = new Data();

        /// <summary>
        /// Create a structure with a single object inside. The struct is allocated in the native heap.
        /// </summary>
        public StructPtr()
        {
            this._data._struct = new AllocatedPtr(SizeOfStruct);
            // Writes a default value so the native memory starts in a defined state instead of
            // holding whatever the allocator returned.
            Marshal.StructureToPtr(default(TYPE), this._data._struct.Pointer, false);
        }

        /// <summary>
        /// Create a structure with an array of objects inside. The structs are allocated in contigues place in the native heap.
        /// </summary>
        /// <param name="arraySize">The number of struct that will be allocated in the array</param>
        public StructPtr(int arraySize)
        {
            if (arraySize <= 0)
            {
                throw new ArgumentException("Must be greater than zero", "arraySize");
            }

            // One allocation holds all elements back to back. For example, a 12-byte struct with
            // arraySize 5 gives a 60-byte buffer, and element i starts at byte 12 * i.
            this._data._struct = new AllocatedPtr(SizeOfStruct * arraySize);
            IntPtr pos = this._data._struct.Pointer;
            TYPE current = default(TYPE);
            for (int i = 0; i < arraySize; i++)
            {
                Marshal.StructureToPtr(current, pos, false);
                // Steps by the native size, not the managed size, so each element lands where
                // GetArrayIndexAddress will look for it.
                pos = (IntPtr)(pos.ToInt64() + StructPtr<TYPE>.SizeOfStruct);
            }
        }

        /// <summary>
        /// Create a structure with a single object inside. The struct is allocated in the native heap.
        /// </summary>
        public StructPtr(TYPE value)
        {
            this._data._struct = new AllocatedPtr(SizeOfStruct);
            Marshal.StructureToPtr(value, this._data._struct.Pointer, false);
        }

        /// <summary>
        /// Create a structure with a array of struct object inside. The struct are allocated in the native heap.
        /// </summary>
        public StructPtr(TYPE[] value)
        {
            if (value == null)
            {
                throw new ArgumentException("Struct array cannot be null", "value");
            }

            // An empty array gives a zero-byte allocation. Any later read or write through
            // GetPointer then goes past that buffer.
            this._data._struct = new AllocatedPtr(SizeOfStruct * value.Length);
            IntPtr pos = this._data._struct.Pointer;
            for (int i = 0; i < value.Length; i++)
            {
                Marshal.StructureToPtr(value[i], pos, false);
                pos = (IntPtr)(pos.ToInt64() + StructPtr<TYPE>.SizeOfStruct);
            }
        }

        /// <summary>
        /// Create a structure instance taking an external pointer of the struct. The struct pointed is already allocated.
        /// </summary>
        public StructPtr(IntPtr pointer)
        {
            // A zero pointer is refused because GetPointer uses zero to mean "use the owned
            // buffer", and for this constructor that buffer is null.
            if (pointer == IntPtr.Zero)
            {
                throw new ArgumentException("Pointer cannot be null", "pointer");
            }

            this._data._pointer = pointer;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        protected StructPtr(StructPtr<TYPE> other)
        {
            // The copy shares the same Data object rather than cloning it. Both wrappers then see
            // one buffer, one pin count, one lock and the same caches, and disposing either one
            // frees the memory for both.
            lock (other.SyncObject)
            {
                this._data = other._data;
            }
        }

        /// <summary>
        /// Converts the structure to a TYPE struct
        /// </summary>
        /// <param name="value">The TYPE struct</param>
        /// <returns>Pin object that holds a pinned structure in a pointer variable and must be disposed</returns>
        public IPin ToStruct(out TYPE value)
        {
            // The struct is read while pinned so nested pointer fields hold live addresses. The
            // caller must keep the returned pin until it is done with any pointers inside value.
            IPin pin = Pin();
            try
            {
                value = (TYPE)Marshal.PtrToStructure(pin.Pointer, typeof(TYPE));
            }
            catch (Exception)
            {
                // On failure the pin is released here, because the caller never receives it and so
                // could not release it.
                pin.Release();
                throw;
            }

            return pin;
        }

        private object SyncObject
        {
            get { return this._data._lock; }
        }

        /// <summary>
        /// Pin the object to an actual pointer to a native structure.
        /// </summary>
        /// <returns></returns>
        public virtual IPin Pin()
        {
            lock (SyncObject)
            {
                this._data._pinRefCount++;

                // Only the first pin writes child pointers into the fields. Nested pins reuse
                // them, so the children are not pinned twice.
                if (this._data._pinRefCount == 1)
                {
                    // Go over the fields that hold pointers to other structs and allow those structs 
                    // pointers to be written into the field. Pin the pointers as well.
                    foreach (var keyValue in this._data._fieldOffsetToPinnableObjectMap)
                    {
                        IPin childPin = this._data._pinCollection.Add(keyValue.Value.Pinnable);
                        if (keyValue.Value.CopyPointerOnPin)
                        {
                            IntPtr fieldAddress = GetFieldAddress(keyValue.Key);
                            // The field now holds the child's pinned address. It stays valid only
                            // until the matching Unpin disposes the pin collection.
                            Marshal.WriteIntPtr(fieldAddress, childPin.Pointer);
                        }
                    }

                    // Go over the indexed fields that holds structs as well (without pointers).
                    foreach (var item in this._data._indexToStructPtrMap)
                    {
                        this._data._pinCollection.Add(item.Value);
                    }
                }

                if (this._data._pointer == IntPtr.Zero)
                {
                    // The Pin gets this object as its unpinnable, so disposing it calls
                    // IUnpinnable.Unpin below and lowers the shared ref count.
                    return new Pin(this._data._struct.Pointer, this, this._data._lock, this);
                }
                else
                {
                    return new Pin(this._data._pointer, this, this._data._lock, this);
                }
            }
        }

        /// <summary>
        /// Dispose the struct.
        /// </summary>
        /// <remarks>
        /// Handles inner disposal.
        /// </remarks>
        public void Dispose()
        {
            lock (SyncObject)
            {
                // Freeing memory while pinned would leave native code holding a dangling pointer,
                // so Dispose is refused until every pin is released.
                CheckNotPinned("Cannot dispose whilst pinned");

                this._data._pointer = IntPtr.Zero;

                if (this._data._struct != null)
                {
                    // The field is cleared inside the using block, so _struct is already null when
                    // the buffer is freed and no path can reach the freed memory through it.
                    using (this._data._struct)
                    {
                        this._data._struct = null;
                    }
                }
            }
        }

        void IUnpinnable.Unpin()
        {
            lock (SyncObject)
            {
                this._data._pinRefCount--;

                // The cleanup runs only when the last outstanding pin is released.
                if (this._data._pinRefCount == 0)
                {
                    List<long> invalidPointersOffset = new List<long>();

                    foreach (var item in this._data._fieldOffsetToPinnableObjectMap)
                    {
                        IntPtr fieldAddress = GetFieldAddress(item.Key);
                        IntPtr ptrFromField = Marshal.ReadIntPtr(fieldAddress);
                        // If native code replaced a child pointer during the call, the field no
                        // longer matches the child's pinned address, and that cached child is
                        // dropped.
                        if (item.Value.CopyPointerOnPin)
                        {
                            using (IPin pin = item.Value == null ? null : item.Value.Pinnable.Pin())
                            {
                                IntPtr realPointer = pin == null ? IntPtr.Zero : pin.Pointer;
                                if (ptrFromField != realPointer)
                                {
                                    invalidPointersOffset.Add(item.Key);
                                }
                            }
                        }
                    }

                    foreach (long offset in invalidPointersOffset)
                    {
                        this._data._fieldOffsetToPinnableObjectMap.Remove(offset);
                    }

                    // Disposing the old collection releases every child pin taken in Pin. A new
                    // one is put in place first, so the next Pin starts empty.
                    using (PinCollection pinCollection = this._data._pinCollection)
                    {
                        this._data._pinCollection = new PinCollection();
                    }
                }
            }
        }

        /// <summary>
        /// Write a TYPE based struct into the pointer
        /// </summary>
        /// <param name="value">The data to write to the struct</param>
        public void CopyFrom(TYPE value)
        {
            lock (SyncObject)
            {
                // The whole struct is overwritten, which also overwrites every pointer field.
                // Cached child wrappers no longer match the memory and are dropped.
                Marshal.StructureToPtr(value, GetPointer(), false);

                // Clear cache.
                this._data._fieldOffsetToPinnableObjectMap.Clear();
                this._data._indexToStructPtrMap.Clear();
            }
        }

        /// <summary>
        /// If the struct is "owned" by this (it allocated it) then free the struct.
        /// </summary>
        private void ReleaseStruct()
        {
            if (this._data._struct != null)
            {
                using (this._data._struct)
                {
                    this._data._struct = null;
                }
            }
        }

        /// <summary>
        /// Copy from other struct or from native pointer.
        /// </summary>
        /// <param name="other">The other struct that will be coppied from</param>
        public void CopyFrom(StructPtr<TYPE> other)
        {
            // A zero native pointer selects the memory-copy path in the private overload.
            CopyFrom(IntPtr.Zero, other);
        }

        /// <summary>
        /// Copy from other struct or from native pointer.
        /// </summary>
        /// <param name="nativePointer">The native pointer to copy from, if non zero</param>
        /// <param name="other">The other struct that will be coppied from, if nativePointer is zero</param>
        private void CopyFrom(IntPtr nativePointer, StructPtr<TYPE> other)
        {
            lock (SyncObject)
            {
                // Both sides must be unpinned. Copying over a pinned struct would overwrite
                // pointers that native code may be using.
                CheckNotPinned("Cannot copy to the struct whilst it is pinned");
                // The locks are always taken this, then other. Two threads copying in opposite
                // directions at the same time can deadlock.
                lock (other.SyncObject)
                {
                    other.CheckNotPinned("Cannot copy from the struct whilst it is pinned");

                    int size = SizeOfStruct;
                    if (nativePointer == IntPtr.Zero)
                    {
                        if (this._data._struct != null && other._data._struct != null)
                        {
                            // When both buffers are owned, the whole array is copied if the sizes
                            // match. If other holds a single struct, only one struct is copied.
                            // Any other size mismatch is refused.
                            size = this._data._struct.Size;
                            if (this._data._struct.Size != other._data._struct.Size)
                            {
                                if (other._data._struct.Size == SizeOfStruct)
                                {
                                    size = SizeOfStruct;
                                }
                                else
                                {
                                    throw new ArgumentException("The sizes of the arrays of both structs are different");
                                }
                            }
                        }

                        IntPtr thisPointer = GetPointer();
                        MemCopy.Copy(other.GetPointer(), thisPointer, size);
                    }
                    else
                    {
                        // Private path used for array elements: the instance drops its own buffer
                        // and points at the given address inside the parent array.
                        ReleaseStruct();
                        this._data._pointer = nativePointer;
                    }

                    // Clear cache.
                    this._data._fieldOffsetToPinnableObjectMap.Clear();
                    this._data._indexToStructPtrMap.Clear();

                    // Copy pinnable objects info.
                    foreach (var item in other._data._fieldOffsetToPinnableObjectMap)
                    {
                        // Child wrapper objects are shared with other, not cloned. Both structs
                        // then pin the same child objects.
                        this._data._fieldOffsetToPinnableObjectMap.Add(item.Key, item.Value);
                    }

                    // Copy array data.
                    int structCount = size / SizeOfStruct;
                    foreach (var kv in other._data._indexToStructPtrMap)
                    {
                        if (kv.Key < structCount)
                        {
                            IntPtr thisAddress = GetArrayIndexAddress(kv.Key);
                            // Each cached element of other gets a new wrapper over this array's
                            // memory at the same index, and that element's child pointer map is
                            // copied too.
                            StructPtr<TYPE> cloned = CreateInstance(thisAddress);
                            cloned.CopyFrom(thisAddress, kv.Value);
                            this._data._indexToStructPtrMap[kv.Key] = cloned;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses build a wrapper of their own concrete type over an address inside this array.
        /// GetAtIndex and CopyFrom use this.
        /// </summary>
        protected abstract StructPtr<TYPE> CreateInstance(IntPtr pointer);

        /// <summary>
        /// Get the address of a field in this array.
        /// </summary>
        protected IntPtr GetArrayIndexAddress(int index)
        {
            if (index < 0)
            {
                throw new ArgumentException("Index cannot be negative", "index");
            }

            IntPtr newAddr = (IntPtr)(GetPointer().ToInt64() + (index * SizeOfStruct));
            if (this._data._struct != null)
            {
                // Only the upper bound of an owned buffer can be checked. For an external pointer
                // the size is unknown and any non-negative index is accepted.
                if (newAddr.ToInt64() >= (this._data._struct.Pointer.ToInt64() + this._data._struct.Size))
                {
                    throw new IndexOutOfRangeException(string.Format("Index {0} is out of range", index));
                }
            }

            return newAddr;
        }

        /// <summary>
        /// Get the address of a field by its offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field</param>
        /// <returns>Pointer to the field in the struct</returns>
        protected IntPtr GetFieldAddress(long fieldOffset)
        {
            // No bounds check is made; fieldOffset must lie inside the struct.
            return (IntPtr)(GetPointer().ToInt64() + fieldOffset);
        }

        #region Write to field
        /// <summary>
        /// Write bool data to a field, by updating the struct from the bool field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type bool in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteBoolToField(long fieldOffset, bool value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteByte(addr, value ? (byte)1 : (byte)0);
            }
        }

        /// <summary>
        /// Write byte data to a field, by updating the struct from the byte field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type byte in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteByteToField(long fieldOffset, byte value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteByte(addr, value);
            }
        }

        /// <summary>
        /// Write 16bit data to a field, by updating the struct from the 16bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type short in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteInt16ToField(long fieldOffset, Int16 value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteInt16(addr, value);
            }
        }

        /// <summary>
        /// Write wchar (16bit) data to a field, by updating the struct from the 16bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type short in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteCharToField(long fieldOffset, char value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteInt16(addr, value);
            }
        }

        /// <summary>
        /// Write 32bit data to a field, by updating the struct from the 32bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type int in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteInt32ToField(long fieldOffset, Int32 value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteInt32(addr, value);
            }
        }

        /// <summary>
        /// Write 64bit data to a field, by updating the struct from the 64bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type long in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteInt64ToField(long fieldOffset, Int64 value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteInt64(addr, value);
            }
        }

        /// <summary>
        /// Write double (64bit) data to a field, by updating the struct from the 64bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type double in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteDoubleToField(long fieldOffset, Double value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteInt64(addr, BitConverter.DoubleToInt64Bits(value));
            }
        }

        /// <summary>
        /// Write intptr data to a field, by updating the struct from the intptr field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type IntPtr in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteIntPtrToField(long fieldOffset, IntPtr value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                Marshal.WriteIntPtr(addr, value);
            }
        }

        /// <summary>
        /// Write enum data to a field, by updating the struct from the int field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type enum in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteEnumToField<ENUMTYPE>(long fieldOffset, ENUMTYPE value)
        {
            // Boxing and unboxing as int works only for enums whose underlying type is int; other
            // underlying types throw InvalidCastException. This matches the 4-byte size that
            // SizeOfType gives enums.
            WriteInt32ToField(fieldOffset, (int)(object)value);
        }

        /// <summary>
        /// Write struct data to a field, by updating the struct from the struct field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type FIELDTYPE in the struct</param>
        /// <param name="value">The value to write</param>
        protected void WriteStructToField<FIELDTYPE>(long fieldOffset, FIELDTYPE value)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                // fDeleteOld is false, so whatever the field held before is not freed.
                Marshal.StructureToPtr(value, addr, false);
            }
        }
        #endregion
        #region Read from field
        /// <summary>
        /// Read byte data from a field, by getting the struct from the byte field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type byte in the struct</param>
        /// <returns>The value in the field</returns>
        protected Byte ReadByteFromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return Marshal.ReadByte(addr);
            }
        }

        /// <summary>
        /// Read bool data from a field, by getting the struct from the bool field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type bool in the struct</param>
        /// <returns>The value in the field</returns>
        protected bool ReadBoolFromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                // Any non-zero byte reads as true, matching the 1-byte bool that WriteBoolToField
                // stores.
                return Marshal.ReadByte(addr) != 0;
            }
        }

        /// <summary>
        /// Read 16bit data from a field, by getting the struct from the 16bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type 16bit in the struct</param>
        /// <returns>The value in the field</returns>
        protected Int16 ReadInt16FromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return Marshal.ReadInt16(addr);
            }
        }

        /// <summary>
        /// Read 16bit (wchar) data from a field, by getting the struct from the 16bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type 16bit (wchar) in the struct</param>
        /// <returns>The value in the field</returns>
        protected Char ReadCharFromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return (char)Marshal.ReadInt16(addr);
            }
        }

        /// <summary>
        /// Read 32bit data from a field, by getting the struct from the int field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type int in the struct</param>
        /// <returns>The value in the field</returns>
        protected Int32 ReadInt32FromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return Marshal.ReadInt32(addr);
            }
        }

        /// <summary>
        /// Read 64bit data from a field, by getting the struct from the 64bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type long in the struct</param>
        /// <returns>The value in the field</returns>
        protected Int64 ReadInt64FromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return Marshal.ReadInt64(addr);
            }
        }

        /// <summary>
        /// Read double (64bit) data from a field, by getting the struct from the 64bit field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type double in the struct</param>
        /// <returns>The value in the field</returns>
        protected Double ReadDoubleFromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return BitConverter.Int64BitsToDouble(Marshal.ReadInt64(addr));
            }
        }

        /// <summary>
        /// Read intptr data from a field, by getting the struct from the intptr field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type IntPtr in the struct</param>
        /// <returns>The value in the field</returns>
        protected IntPtr ReadIntPtrFromField(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return Marshal.ReadIntPtr(addr);
            }
        }

        /// <summary>
        /// Read enum data from a field, by getting the struct from the int field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type enum in the struct</param>
        /// <returns>The value in the field</returns>
        protected ENUMTYPE ReadEnumFromField<ENUMTYPE>(long fieldOffset)
        {
            return (ENUMTYPE)(object)ReadInt32FromField(fieldOffset);
        }

        /// <summary>
        /// Read struct data from a field, by getting the struct from the struct field offset
        /// </summary>
        /// <param name="fieldOffset">The offset of the field of type FIELDTYPE in the struct</param>
        /// <returns>The value in the field</returns>
        protected FIELDTYPE ReadStructFromField<FIELDTYPE>(long fieldOffset)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return (FIELDTYPE)Marshal.PtrToStructure(addr, typeof(FIELDTYPE));
            }
        }
        #endregion

        /// <summary>
        /// Get a StructPtr<TYPE> from index in contigues struct array.
        /// </summary>
        /// <param name="index">
        /// Index of the struct in the contigues struct array.
        /// </param>
        /// <returns>
        /// Pointer to the struct or array of structs
        /// </returns>
        protected StructPtr<TYPE> GetAtIndex(int index)
        {
            lock (SyncObject)
            {
                if (index == 0)
                {
                    // Index 0 is this object, so an element 0 wrapper is never cached.
                    return this;
                }

                StructPtr<TYPE> instance = null;
                if (!this._data._indexToStructPtrMap.TryGetValue(index, out instance))
                {
                    IntPtr thisAddress = GetArrayIndexAddress(index);
                    instance = CreateInstance(thisAddress);
                    this._data._indexToStructPtrMap.Add(index, instance);
                }

                return instance;
            }
        }

        /// <summary>
        /// Process the data in the pointer as an array, and get the current values as an actual array of data.
        /// </summary>
        /// <typeparam name="ELEMENTTYPE">The type of the arra element</typeparam>
        /// <param name="fieldOffset">The field offset of the array.</param>
        /// <param name="size">The size of the array</param>
        /// <returns>The array</returns>
        protected ELEMENTTYPE[] GetArrayAtFieldOffset<ELEMENTTYPE>(long fieldOffset, int size)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                return ArrayPtrDelegates<ELEMENTTYPE>.ToArray(addr, size);
            }
        }

        /// <summary>
        /// Writes the data in the array back into the pointer
        /// </summary>
        /// <typeparam name="ELEMENTTYPE">The type of the arra element</typeparam>
        /// <param name="fieldOffset">The field offset of the array.</param>
        /// <param name="array">The array to write.</param>
        protected void SetArrayAtFieldOffset<ELEMENTTYPE>(long fieldOffset, ELEMENTTYPE[] array)
        {
            lock (SyncObject)
            {
                IntPtr addr = GetFieldAddress(fieldOffset);
                ArrayPtrDelegates<ELEMENTTYPE>.WriteArrayToPointer(array, addr);
            }
        }

        /// <summary>
        /// Get the member INSTANCE of a pinnable type from a pointer field
        /// </summary>
        /// <typeparam name="PINNABLETYPE">The type of the object (must belong to the Pinnable area)</typeparam>
        /// <param name="fieldOffset">The field offset in the struct></param>
        /// <returns>Instance of the wrapper object which the requested class type</returns>
        protected PINNABLETYPE GetPinnableFromField<PINNABLETYPE>(long fieldOffset) where PINNABLETYPE : class
        {
            lock (SyncObject)
            {
                PINNABLETYPE returnValue = null;
                PinItem pinItem = null;
                if (this._data._fieldOffsetToPinnableObjectMap.TryGetValue(fieldOffset, out pinItem))
                {
                    returnValue = pinItem.Pinnable as PINNABLETYPE;
                }
                else
                {
                    IntPtr pointerToValue = GetFieldAddress(fieldOffset);
                    returnValue = InstanceCreator.CreateInstance(typeof(PINNABLETYPE), new object[] { pointerToValue }) as PINNABLETYPE;
                    // This is an inline struct field, so the wrapper points into this struct's
                    // memory and Pin never writes a pointer over it (CopyPointerOnPin is false).
                    this._data._fieldOffsetToPinnableObjectMap[fieldOffset] = new PinItem(returnValue as IPinnable, false);
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Get the member INSTANCE of a pinnable object whicb represent a pointer in the struct
        /// in the struct.
        /// </summary>
        /// <typeparam name="PINNABLETYPE">The type of the object</typeparam>
        /// <param name="fieldOffset">The field offset in the struct representing the pointer.></param>
        /// <returns>
        /// Instance of the wrapper object which points to the field or null if the field contains a null pointer.
        /// If the method creates a new wrapper object, it is added to the pinnable set.
        /// </returns>
        protected PINNABLETYPE GetPinnableFromIntPtrField<PINNABLETYPE>(long fieldOffset) where PINNABLETYPE : class
        {
            lock (SyncObject)
            {
                if (this._data._fieldOffsetToPinnableObjectMap.ContainsKey(fieldOffset))
                {
                    return this._data._fieldOffsetToPinnableObjectMap[fieldOffset].Pinnable as PINNABLETYPE;
                }

                IntPtr pointerToValue = GetFieldAddress(fieldOffset);
                // This field holds a pointer, so the wrapper is built over the address stored in
                // it, not over the field's own address.
                IntPtr ptr = Marshal.ReadIntPtr(pointerToValue);
                // A null field yields null and nothing is cached, so a later non-null value is
                // picked up on the next call.
                if (ptr == IntPtr.Zero)
                {
                    return null;
                }

                PINNABLETYPE pinnable = InstanceCreator.CreateInstance(typeof(PINNABLETYPE), new object[] { ptr }) as PINNABLETYPE;
                this._data._fieldOffsetToPinnableObjectMap[fieldOffset] = new PinItem(pinnable as IPinnable);
                return pinnable;
            }
        }

        /// <summary>
        /// Set a pinnable object as a pointer in the struct.
        /// </summary>
        /// <typeparam name="PINNABLETYPE">The type of the object</typeparam>
        /// <param name="fieldOffset">The field offset of the pointer in struct.></param>
        /// <param name="pinnable">A pinnable object to update the struct pointer, or null to reset the pointer to IntPtr.Zero.</param>
        protected void SetPinnableToIntPtrField(long fieldOffset, IPinnable pinnable)
        {
            lock (SyncObject)
            {
                if (pinnable == null)
                {
                    if (this._data._fieldOffsetToPinnableObjectMap.ContainsKey(fieldOffset))
                    {
                        this._data._fieldOffsetToPinnableObjectMap.Remove(fieldOffset);
                    }

                    IntPtr dest = GetFieldAddress(fieldOffset);
                    Marshal.WriteIntPtr(dest, IntPtr.Zero);
                }
                else
                {
                    IPinnable previousValue = null;
                    // The old child's pin is swapped for the new one only while this struct is
                    // pinned. Unpinned, the field is written on the next Pin.
                    if (IsPinned && this._data._fieldOffsetToPinnableObjectMap.ContainsKey(fieldOffset))
                    {
                        previousValue = this._data._fieldOffsetToPinnableObjectMap[fieldOffset].Pinnable;
                    }

                    this._data._fieldOffsetToPinnableObjectMap[fieldOffset] = new PinItem(pinnable);
                    if (IsPinned)
                    {
                        IPin pin = this._data._pinCollection.Set(previousValue, pinnable);
                        IntPtr dest = GetFieldAddress(fieldOffset);
                        // While pinned, the new address is written into the field at once so
                        // native code sees it during the current pin.
                        Marshal.WriteIntPtr(dest, pin == null ? IntPtr.Zero : pin.Pointer);
                    }
                }
            }
        }

        /// <summary>
        /// Check if the struct is pinned
        /// </summary>
        public bool IsPinned
        {
            get { return this._data._pinRefCount > 0; }
        }

        /// <summary>
        /// Get the mask for readin/writing from/to a bitfield
        /// </summary>
        /// <param name="bitsSize">The number of bits taken by the bitfield</param>
        /// <returns>Mask of bits</returns>
        protected long GetBitfieldBitmask(int bitsSize)
        {
            // Builds a mask of bitsSize low ones; for example, 3 gives 0b111 = 7. Zero or less
            // gives 0.
            long mask = 0;
            while (bitsSize-- > 0)
            {
                mask <<= 1;
                mask |= 0x1;
            }

            return mask;
        }

        /// <summary>
        /// Read byte data from value in a bitfield.
        /// </summary>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</parm>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns>The value from the bitfield.</returns>
        protected byte ReadByteFromBitfield(long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            byte value = ReadByteFromField(fieldOffset);
            // Shifts the bitfield to bit 0 before masking. For example, byte 0b1011_0100 with
            // offset 2 and size 3 gives 0b101 = 5.
            value >>= bitfieldOffset;
            value = (byte)(value & GetBitfieldBitmask(bitsSize));
            return value;
        }

        /// <summary>
        /// Write data to a bitfield in a field.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</param>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns></returns>
        protected void WriteByteToBitfield(byte value, long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            byte bitsMask = (byte)GetBitfieldBitmask(bitsSize);
            // Extra high bits of value are dropped first so they cannot spill into neighbouring
            // bitfields.
            value &= bitsMask;
            value <<= bitfieldOffset;
            bitsMask <<= bitfieldOffset;

            int original = ReadByteFromField(fieldOffset);
            // Clears only the target bits of the stored byte, so the other bitfields sharing the
            // byte are kept. For example, offset 2 and size 3 clear mask 0b0001_1100.
            original &= ~bitsMask;
            value |= (byte)original;
            WriteByteToField(fieldOffset, value);
        }

        /// <summary>
        /// Read Int16 data from value in a bitfield.
        /// </summary>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</parm>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns>The value from the bitfield.</returns>
        protected Int16 ReadInt16FromBitfield(long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            Int16 value = ReadInt16FromField(fieldOffset);
            // >> on Int16 is arithmetic, so a set top bit shifts in ones; the mask that follows
            // removes them.
            value >>= bitfieldOffset;
            value = (Int16)(value & GetBitfieldBitmask(bitsSize));
            return value;
        }

        /// <summary>
        /// Write data to a bitfield in a field.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</param>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns></returns>
        protected void WriteInt16ToBitfield(Int16 value, long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            Int16 bitsMask = (Int16)GetBitfieldBitmask(bitsSize);
            value &= bitsMask;
            value <<= bitfieldOffset;
            bitsMask <<= bitfieldOffset;

            int original = ReadInt16FromField(fieldOffset);
            original &= ~bitsMask;
            value |= (Int16)original;
            WriteInt16ToField(fieldOffset, value);
        }

        /// <summary>
        /// Read Int32 data from value in a bitfield.
        /// </summary>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</parm>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns>The value from the bitfield.</returns>
        protected Int32 ReadInt32FromBitfield(long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            Int32 value = ReadInt32FromField(fieldOffset);
            value >>= bitfieldOffset;
            value = (Int32)(value & GetBitfieldBitmask(bitsSize));
            return value;
        }

        /// <summary>
        /// Write data to a bitfield in a field.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</param>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns></returns>
        protected void WriteInt32ToBitfield(Int32 value, long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            Int32 bitsMask = (Int32)GetBitfieldBitmask(bitsSize);
            value &= bitsMask;
            value <<= bitfieldOffset;
            bitsMask <<= bitfieldOffset;

            int original = ReadInt32FromField(fieldOffset);
            original &= ~bitsMask;
            value |= original;
            WriteInt32ToField(fieldOffset, value);
        }

        /// <summary>
        /// Read Int64 data from value in a bitfield.
        /// </summary>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</parm>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns>The value from the bitfield.</returns>
        protected Int64 ReadInt64FromBitfield(long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            Int64 value = ReadInt64FromField(fieldOffset);
            value >>= bitfieldOffset;
            value = value & GetBitfieldBitmask(bitsSize);
            return value;
        }

        /// <summary>
        /// Write data to a bitfield in a field.
        /// </summary>
        /// <param name="value">The value to write.</param>
        /// <param name="fieldOffset">The offset of the field in the struct in which the bitfield is located.</param>
        /// <param name="bitfieldOffset">The offset of the bitfield in the original byte</param>
        /// <param name="bitsSize">The number of bits in the bitfield</param>
        /// <returns></returns>
        protected void WriteInt64ToBitfield(Int64 value, long fieldOffset, int bitfieldOffset, int bitsSize)
        {
            Int64 bitsMask = GetBitfieldBitmask(bitsSize);
            value &= bitsMask;
            value <<= bitfieldOffset;
            bitsMask <<= bitfieldOffset;

            long original = ReadInt64FromField(fieldOffset);
            original &= ~bitsMask;
            value |= original;
            WriteInt64ToField(fieldOffset, value);
        }

        #region Private Methods

        private IntPtr GetPointer()
        {
            // The external pointer takes precedence. After Dispose both are cleared, and
            // _struct.Pointer throws NullReferenceException.
            return this._data._pointer == IntPtr.Zero ? this._data._struct.Pointer : this._data._pointer;
        }

        private void CheckNotPinned(string message)
        {
            if (this._data._pinRefCount != 0)
            {
                throw new InvalidOperationException(message);
            }
        }
        #endregion
    }
}
