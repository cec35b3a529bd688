/*
 * Lazily creates a single EldaTor on the first read of EldaTorInstance and returns that same
 * object on every later read.
 */
namespace EldaTor
{
    class LibManager
    {
        private static EldaTor _eldator;
        public static EldaTor EldaTorInstance
        {
            get 
            {
                if (_eldator == null)
                {
                    _eldator = new EldaTor();
                }
                return _eldator; 
            }
        }
        private LibManager() { }
    }
}
