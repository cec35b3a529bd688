using System;
using System.Collections.Generic;

namespace GALVONIA.Utils.Statistics
{
    /// <summary>
    /// Manager that serves consumers with access to subjects of a certain value-type identified on a key of a certain key-type.
	/// 
	/// Thread safe.
    /// </summary>
    /// <typeparam name="KEY_TYPE">Type of the subjects key-value</typeparam>
    /// <typeparam name="VALUE_TYPE">Type of observed subjects value</typeparam>
    class StatManager<KEY_TYPE, VALUE_TYPE>
    {
        static IDictionary<string, StatManager<KEY_TYPE, VALUE_TYPE>> _statManagers = new Dictionary<string, StatManager<KEY_TYPE, VALUE_TYPE>>();
        IDictionary<KEY_TYPE, StatSubject<KEY_TYPE, VALUE_TYPE>> _subjects = new Dictionary<KEY_TYPE, StatSubject<KEY_TYPE, VALUE_TYPE>>();

        /// <summary>
        /// Private to ensure operation through GetManger
        /// </summary>
        private StatManager() { }

        /// <summary>
        /// Entry point for access of all <c>StatSubject</c>'s observed by a <c>StatManager</c>
        /// </summary>
        /// <param name="groupKey">a key that uniquely identifies that instance</param>
        public static StatManager<KEY_TYPE, VALUE_TYPE> GetManager(string groupKey)
        {
			// Locking the dictionary makes creation atomic, so concurrent callers with the same
			// key get the same instance.
			lock (_statManagers)
			{
				StatManager<KEY_TYPE, VALUE_TYPE> retVal = null;

				if (false == _statManagers.ContainsKey(groupKey))
				{
					retVal = new StatManager<KEY_TYPE, VALUE_TYPE>();
					_statManagers.Add(groupKey, retVal);
				}
				else
					retVal = _statManagers[groupKey];

				return retVal;
			}
        }

        /// <summary>
        /// Provides access to a subject identified by the key
		///
        /// /!\ No nested locking allowed /!\
        /// /!\ No calls to public methods of this class or nested classes allowed from within the lock context /!\
        /// </summary>
        /// <param name="key">The key of the subject to access</param>
        public StatSubject<KEY_TYPE, VALUE_TYPE> this[KEY_TYPE key]
        {
            get
            {         

				// Creates the subject on first access, so reading never fails for an unknown key.
				lock (_subjects)
				{	//no nested locks allowed, 
					StatSubject<KEY_TYPE, VALUE_TYPE> retVal = null;

					if (false == _subjects.ContainsKey(key))
					{
						retVal = new StatSubject<KEY_TYPE, VALUE_TYPE>(key);
						_subjects.Add(key, retVal);
					}
					else
						retVal = _subjects[key];

					return retVal;
				}
            }
        }

        /// <summary>
        /// Allows to "blank" out all <c>StatSubject</c>s managed by this <c>StatManager</c> instance
        /// </summary>
        /// <param name="val">The <c>VALUE_TYPE</c> value to set in all subjects</param>
        public void SetAll(VALUE_TYPE val)
        {
			// Each assignment may raise ValueChanged while the lock is held, so handlers run
			// inside it and must not use this manager.
			lock (_subjects) 
			{
				foreach (StatSubject<KEY_TYPE, VALUE_TYPE> subject in _subjects.Values)
					subject.Value = val;
			}
        }
    }
}
