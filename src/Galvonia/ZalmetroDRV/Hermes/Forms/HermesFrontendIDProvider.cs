/*
 * Hands out frontend IDs between 1 and 36863, with separate bookkeeping per language. Each
 * language has a sorted set of allocated IDs and a set of marked IDs. MarkID collects IDs, and
 * ReleaseMarkedIDs later frees all of them together. Every method works on the entry for the
 * current Language.
 */
using System;
using System.Collections.Generic;

namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    class HermesFrontendIDProvider: IIDProvider
    {
        #region providerInternal

        public const int INIT_ID = -1;
        public const int NO_ID = -2;

        public const int MAX_FRONTEND_ID = 36863;
        public const int MIN_FRONTEND_ID = 0x1;

        string _curLang;
        Dictionary<string, IDperLangData> _idsPerLanguage = new Dictionary<string, IDperLangData>(2);

        #endregion

        #region publicInteface
        public HermesFrontendIDProvider()
        {
            // Creates the default language entry, so the dictionary lookups in the other methods
            // find an entry.
            this.Language = "(default)";
        }

        public int AllocateID()
        {
            SortedLinkedList<int> usedIDs = _idsPerLanguage[this.Language]._allocatedIDs;
            // Always one above the current maximum, so freed gaps are not reused. Used IDs {1, 2,
            // 5} give 6, and an empty set gives 1.
            int? nextID = (usedIDs.Max ?? 0) + 1;
            if (nextID > MAX_FRONTEND_ID)
                throw new OverflowException("To much frontend ID's");
            usedIDs.AddID((int)nextID);
            return (int)nextID;
        }

        public bool AllocateID(int id)
        {
            if (id > MAX_FRONTEND_ID || id < MIN_FRONTEND_ID)
                throw new ArgumentOutOfRangeException("id", "The widget id / adress must be between " + MIN_FRONTEND_ID.ToString() + " and " + MAX_FRONTEND_ID.ToString() + ".");
            // Returns false without changes when the ID is already allocated, and throws when it
            // is outside 1 to 36863.
            if (CheckIDAvailable(id))
                return false;

            SortedLinkedList<int> usedIDs = _idsPerLanguage[this.Language]._allocatedIDs;

            usedIDs.AddID(id);

            return true;
        }
        
        public void MarkID(int id)
        {
            SortedLinkedList<int> markedIDs = _idsPerLanguage[this.Language]._markedIDs;
            markedIDs.AddID(id);
        }

        public void ReleaseMarkedIDs()
        {
            SortedLinkedList<int> markedIDs = _idsPerLanguage[this.Language]._markedIDs;
            SortedLinkedList<int> usedIDs = _idsPerLanguage[this.Language]._allocatedIDs;

            // Frees every marked ID of the current language and then empties the marks.
            foreach (int id in markedIDs)
            {
                usedIDs.RemoveID(id);
            }
            markedIDs.Clear();
        }

        /// <summary>
        /// Checks if the id is already alocated
        /// </summary>
        /// <param name="id"></param>
        /// <returns>True -> id is already alocated, False -> Id is not alocated</returns>
        public bool CheckIDAvailable(int id)
        {
            SortedLinkedList<int> usedIDs = _idsPerLanguage[this.Language]._allocatedIDs;
            // True means the ID is already in the allocated set.
            return usedIDs.Contains(id);
        }

        public string Language
        {
            get
            {
                return _curLang;
            }
            set
            {
                _curLang = value;
                // Selecting a language for the first time creates its empty ID sets.
                if (!_idsPerLanguage.ContainsKey(_curLang))
                    _idsPerLanguage.Add(_curLang, new IDperLangData());
            }
        }

        #endregion

        private class IDperLangData
        {
            public SortedLinkedList<int> _allocatedIDs = new SortedLinkedList<int>();
            public SortedLinkedList<int> _markedIDs = new SortedLinkedList<int>();
        }

    }
}
