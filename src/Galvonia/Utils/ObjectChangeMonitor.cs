using System;

namespace GALVONIA.Utils
{
    /// <summary>
    /// Generic Object <c>ObjectChangeMonitor</c> with support of a slot/ callback method <c>OnObjectModified</c>.
    /// 
    /// This class has the possibility to "monitor" any of its object instances value-changes by the help of a callback method <c>OnObjectModified</c>.
    /// If <c>OnObjectModified</c> is defined (user specific), this method will be invoked in set_Value() before the delegates of the "Modified"-event are called.     
    /// </summary>
    /// <typeparam name="OBJECT_TYPE">Generic type of the object instances</typeparam>
    /// <example>
    ///     extended fuctionality        
    ///     changeMonitorPublic.OnObjectModified += new ObjectChangeMonitor<int>.ModifiedDelegate(Intialisation_Monitor_OnChange);        
    /// </example>
    class ObjectChangeMonitor<OBJECT_TYPE>
    {
        public delegate void ModifiedDelegate(object sender, object oldVal, object newVal);

        ModifiedDelegate _onModified = null;
        OBJECT_TYPE _value;
        bool _isChanged = false;

        #region Event Modified
        public event ModifiedDelegate Modified;
        #endregion //Event Modified

        /// <param name="initialValue"> Set the initial value of the "generic" object</param>
        /// <param name="OnObjectModified">
        /// Set to <c>null</c> if you do not wish a callback. In this case, the "Modified" event must be used.
        /// May be a lambda-expression or a function.
        /// </param>
        public ObjectChangeMonitor(ModifiedDelegate OnObjectModified, OBJECT_TYPE initialValue)
        {
            _value = initialValue;
            _onModified = OnObjectModified;
        }

        /// <param name="initialValue"> Set the initial value of the "generic" object</param>
        public ObjectChangeMonitor(OBJECT_TYPE initialValue) : this(null, initialValue) { }

        /// <summary> 
        /// Uses the default-constructor of the OBJECT_TYPE to construct the initial value of this object
        /// </summary>
        public ObjectChangeMonitor() : this(default(OBJECT_TYPE)) { }

        /// <summary>
        /// Throws NullReferenceException when the monitor itself is null.
        /// </summary>
        public static implicit operator OBJECT_TYPE(ObjectChangeMonitor<OBJECT_TYPE> operand)
        {
            return operand.Value;
        }

        public OBJECT_TYPE Value
        {
            get { return _value; }
            set
            {
                // Null is handled in a separate branch so Equals is never called on a null value.
                if (_value != null)
                {
                    // Uses the value's own Equals, so setting an equal value does nothing and
                    // raises no events.
                    if (_value.Equals(value) == false)
                    {
                        OBJECT_TYPE oldValue = _value;
                        _value = value;
                        _isChanged = true;

                        if (_onModified != null)
                            _onModified(this, oldValue, value);

                        if (Modified != null)
                            Modified(this, oldValue, value);
                    }
                }
                else
                {
                    // Assigning null to a null value does nothing.
                    if (value != null)
                    {
                        OBJECT_TYPE oldValue = _value;
                        _value = value;
                        _isChanged = true;

                        if (_onModified != null)
                            _onModified(this, oldValue, value);

                        if (Modified != null)
                            Modified(this, oldValue, value);
                    }
                }
            }
        }
        /// <summary>
        /// Force a value of the internal object and does NOT raise value-changed events
        /// </summary>
        /// <param name="value">new value assigned to _value</param>
        public void ForceValue(OBJECT_TYPE value)
        {
            _value = value;
            _isChanged = false;
        }

        public Type MonitoredType
        {
            get { return (typeof(OBJECT_TYPE)); }
        }

        public void AcceptChanges()
        {
            _isChanged = false;
        }

        public bool IsChanged { get { return _isChanged; } }
    }
}
