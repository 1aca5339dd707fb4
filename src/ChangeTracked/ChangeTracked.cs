/*
 * Tracks whether an object has changed, when it last changed and whether it has been saved, on
 * behalf of the value containers it hands out. ObjectHandle keeps the shared state and a private
 * callback, and its factory methods give that callback to each Property, Array1D, List1D or
 * Array1D_List1D they build. The containers call it before they write a mutation. The callback
 * throws once the handle is Saved; otherwise it sets IsChanged and stamps the time. Containers can
 * only be created while the handle is still Unchanged, so the order is: create all containers,
 * then change values, then call MarkAsSaved.
 */
using System;
using System.Collections.Generic;

namespace ChangeTracked
{
    public class ObjectHandle
    {
        public State ParentObjectChangedState { get; private set; }
        public DateTime LastChangedTime { get; private set; }

        public void MarkAsSaved()
        {
            ParentObjectChangedState = State.Saved;
        }

        /// <summary>
        /// Containers call this before they assign, so when it throws for a saved handle the stored
        /// value stays as it was. The timestamp is local time from DateTime.Now.
        /// </summary>
        void BeforePropertChangesCallback()
        {
            if (ParentObjectChangedState == State.Saved)
            {
                throw new Exception("Changing a saved object is not allowed.");
            }

            ParentObjectChangedState = State.IsChanged;
            LastChangedTime = DateTime.Now;
        }

        public Property<ValueType> CreateProperty<ValueType>(ValueType initialVal)
                where ValueType : IEquatable<ValueType>
        {
            // Creation needs the Unchanged state. After any change, or after MarkAsSaved, every
            // factory method throws, so all containers must be built before the first write.
            if (ParentObjectChangedState != State.Unchanged)
            {
                throw new Exception("Creating properties for a changed object is not allowed.");
            }

            return new Property<ValueType>(initialVal, BeforePropertChangesCallback);
        }

        public Array1D<ValueType> CreateArray1D<ValueType>(ValueType a, ValueType b)
                where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged)
            {
                throw new Exception("Creating properties for a changed object is not allowed.");
            }

            return new Array1D<ValueType>(BeforePropertChangesCallback, a, b);
        }

        public Array1D<ValueType> CreateArray1D<ValueType>(ValueType a, ValueType b, ValueType c)
                where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged)
            {
                throw new Exception("Creating properties for a changed object is not allowed.");
            }

            return new Array1D<ValueType>(BeforePropertChangesCallback, a, b, c);
        }

        public List1D<ValueType> CreateList1D<ValueType>()
                where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged)
            {
                throw new Exception("Creating properties for a changed object is not allowed.");
            }

            return new List1D<ValueType>(BeforePropertChangesCallback);
        }

        public Array1D_List1D<ValueType> CreateArray1D_List1D<ValueType>(int arraySize)
                where ValueType : IEquatable<ValueType>
        {
            if (ParentObjectChangedState != State.Unchanged)
            {
                throw new Exception("Creating properties for a changed object is not allowed.");
            }

            return new Array1D_List1D<ValueType>(BeforePropertChangesCallback, arraySize);
        }

        /// <summary>
        /// MinValue means no change has been recorded yet; the state only leaves Unchanged through
        /// the callback or MarkAsSaved.
        /// </summary>
        public ObjectHandle()
        {
            ParentObjectChangedState = State.Unchanged;
            LastChangedTime = DateTime.MinValue;
        }

        /// <summary>
        /// Marks the object as changed without writing any value, and goes through the same saved
        /// check, so it throws after MarkAsSaved.
        /// </summary>
        public void SetLastChangedTimeToNow()
        {
            BeforePropertChangesCallback();
        }
    }

    public class Property<ValueType> where ValueType : IEquatable<ValueType>
    {
        private ValueType Val;
        private Action BeforePropertChangesCallback;

        public ValueType Get()
        {
            return Val;
        }

        /// <summary>
        /// Only a different value triggers the callback. Setting 5 over a stored 5 neither marks
        /// the object changed nor throws, even after it has been saved.
        /// </summary>
        public void Set(ValueType newVal)
        {
            if (!object.Equals(Val, newVal))
            {
                BeforePropertChangesCallback();
                Val = newVal;
            }
        }

        public Property(ValueType initialVal, Action beforePropertChangesCallback)
        {
            Val = initialVal;
            BeforePropertChangesCallback = beforePropertChangesCallback;
        }
    }

    public class Array1D<ValueType> where ValueType : IEquatable<ValueType>
    {
        private ValueType[] Vals;
        private Action BeforePropertChangesCallback;

        public ValueType this[int i]
        {
            get
            {
                return Vals[i];
            }
            set
            {
                // Vals[i] is read for the comparison before the callback runs, so an index out of
                // range throws before any state changes. Writing an equal value is a no-op, as in
                // Property.Set.
                if (!object.Equals(Vals[i], value))
                {
                    BeforePropertChangesCallback();
                    Vals[i] = value;
                }
            }
        }

        public Array1D(Action beforePropertChangesCallback, ValueType a, ValueType b)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new ValueType[] { a, b };
        }

        public Array1D(Action beforePropertChangesCallback, ValueType a, ValueType b, ValueType c)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new ValueType[] { a, b, c };
        }

        public int Length
        {
            get { return Vals.Length; }
        }
    }

    public class List1D<ValueType> where ValueType : IEquatable<ValueType>
    {
        private List<ValueType> Vals;
        private Action BeforePropertChangesCallback;

        public List1D(Action beforePropertChangesCallback)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new List<ValueType>();
        }

        /// <summary>
        /// Clearing an already empty list does nothing and leaves the state untouched.
        /// </summary>
        public void Clear()
        {
            if (Vals.Count > 0)
            {
                BeforePropertChangesCallback();
                Vals.Clear();
            }
        }

        /// <summary>
        /// Unlike Set, Add always counts as a change, even when the value is already in the list.
        /// </summary>
        public void Add(ValueType val)
        {
            BeforePropertChangesCallback();
            Vals.Add(val);
        }

        public int Count
        {
            get { return Vals.Count; }
        }

        /// <summary>
        /// Read-only; the list can only be changed through Add and Clear, so every mutation passes
        /// through the callback.
        /// </summary>
        public ValueType this[int i]
        {
            get
            {
                return Vals[i];
            }
        }
    }

    public class Array1D_List1D<ValueType> where ValueType : IEquatable<ValueType>
    {
        private List<ValueType>[] Vals;
        private Action BeforePropertChangesCallback;

        /// <summary>
        /// Each slot gets its own empty list, so the sublists share no storage.
        /// </summary>
        public Array1D_List1D(Action beforePropertChangesCallback, int arraySize)
        {
            BeforePropertChangesCallback = beforePropertChangesCallback;
            Vals = new List<ValueType>[arraySize];

            for (int i = 0; i < arraySize; i++)
            {
                Vals[i] = new List<ValueType>();
            }
        }

        /// <summary>
        /// Each call returns a new wrapper around the same stored list. Changes made through any
        /// wrapper land in Vals[i], and they go through the parent's callback.
        /// </summary>
        public SublistWrapper this[int i]
        {
            get
            {
                return new SublistWrapper(BeforePropertChangesCallback, Vals[i]);
            }
        }

        public int Length
        {
            get { return Vals.Length; }
        }

        /// <summary>
        /// Add and Clear follow the same rules as List1D: Add always triggers the callback, and
        /// Clear triggers it only when the list is not empty.
        /// </summary>
        public class SublistWrapper
        {
            private List<ValueType> WrappedList;
            private Action BeforePropertChangesCallback;

            public SublistWrapper(Action beforePropertChangesCallback, List<ValueType> wrappedList)
            {
                BeforePropertChangesCallback = beforePropertChangesCallback;
                WrappedList = wrappedList;
            }

            public void Clear()
            {
                if (WrappedList.Count > 0)
                {
                    BeforePropertChangesCallback();
                    WrappedList.Clear();
                }
            }

            public ValueType this[int i]
            {
                get
                {
                    return WrappedList[i];
                }
            }

            public void Add(ValueType val)
            {
                BeforePropertChangesCallback();
                WrappedList.Add(val);
            }

            public int Count
            {
                get { return WrappedList.Count; }
            }
        }
    }
}
