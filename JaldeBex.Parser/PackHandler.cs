namespace JaldeBex.Parser
{
using System;
using System.Collections.Generic;
using System.Linq;

    internal class PackHandler
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PackHandler(int defaultPackSize)
        {
            mDefaultPackSize = defaultPackSize;
            mCurrent = defaultPackSize;
        }

        /// <summary>
        /// Return the current pack size
        /// </summary>
        public int CurrentPackValue => mCurrent;

        /// <summary>
        /// Set a new pack value.
        /// </summary>
        public void Set(int packValue)
        {
            mCurrent = packValue;
        }

        /// <summary>
        /// Push a pack value on the stack
        /// </summary>
        public void Push(string identifier, int? packValue)
        {
            // Both branches save the value in force before changing it, and a null identifier is
            // stored as an empty one; Push with no value still records an entry.
            if (String.IsNullOrEmpty(identifier))
            {
                mStack.Push(new PackItem(String.Empty, this.mCurrent));
                if (packValue.HasValue) 
                    mCurrent = packValue.Value;
            }
            else
            {
                mStack.Push(new PackItem(identifier, mCurrent));
                if (packValue.HasValue)
                    mCurrent = packValue.Value;
            }
        }


        /// <summary>
        /// Pop a pack value off the stack if necessary until it finds the identifier
        /// </summary>
        public void Pop(string identifier, int? packValue)
        {
            int popValue;
            // popValue is used only when the stack is empty: a Pop with no value falls back to the
            // default, and a Pop with a value sets that value.
            if (!packValue.HasValue)
                popValue = mDefaultPackSize;
            else
                popValue = packValue.Value;
            if (mStack.Count == 0)
                mCurrent = popValue;
            else
            {
                if (String.IsNullOrEmpty(identifier))
                {
                    // An unnamed pop removes exactly one entry; an explicit value overrides the
                    // saved one.
                    PackItem item = mStack.Pop();
                    int newValue;
                    if (!packValue.HasValue)
                        newValue = item.Value;
                    else
                        newValue = packValue.Value;
                    mCurrent = newValue;
                }
                else
                {
                    // The top entry is always removed. Further entries are removed until one
                    // matches the identifier or the stack is empty, and the last one removed is
                    // used either way. With ("b", 8), ("", 4) from bottom to top, Pop("a", null)
                    // removes both and sets 8.
                    PackItem item = mStack.Pop();
                    if (this.mStack.Count > 0)
                    {
						while (item.Identifier != identifier)
						{
							item = mStack.Pop();
							if (mStack.Count <= 0) break;
						}
                    }
                    int newValue;
                    if (!packValue.HasValue)
                        newValue = item.Value;
                    else
                        newValue = packValue.Value;
                    mCurrent = newValue;
                }
            }
        }

 
        private class PackItem
        {
            public PackItem(string identifier, int value)
            {
                this.mIdentifier = identifier;
                this.mPackValue = value;
            }

            public int Value { get { return mPackValue; } }
            public string Identifier { get { return mIdentifier; } }

            private string mIdentifier;
            private int mPackValue;
        }

        private Stack<PackItem> mStack = new Stack<PackItem>();
        private int mCurrent;
        private int mDefaultPackSize;
    }
}
