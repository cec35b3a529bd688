/*
 * Carries the outcome of a library action to event handlers: a result code plus, for errors, a
 * message, and Text turns the pair into one display string.
 */
using System;

namespace EldaTor
{
    public class EldaTorActionEventArgs
    {
        /// <summary>
        /// Defaults to Okay, but each constructor overwrites it.
        /// </summary>
        private EldaTorActionResult result = EldaTorActionResult.Okay;
        private String error = null;

        public EldaTorActionEventArgs(EldaTorActionResult result)
        {
            this.result = result;
        }

        public EldaTorActionEventArgs(EldaTorActionResult result, String error)
        {
            this.result = result;
            this.error = error;
        }

        public EldaTorActionResult Result
        {
            get { return result; }
        }

        public String Error
        {
            get { return error; }
        }

        /// <summary>
        /// Okay and any value not handled give an empty string; Error returns the stored message,
        /// which is null when the one-argument constructor was used.
        /// </summary>
        public String Text
        {
            get
            {
                String str = String.Empty;
                switch (result)
                {
                    case EldaTorActionResult.Okay:
                        break;

                    case EldaTorActionResult.Timeout:
                        str = "Timeout";
                        break;

                    case EldaTorActionResult.Abort:
                        str = "Aborted by user";
                        break;

                    case EldaTorActionResult.Error:
                        str = error;
                        break;

                    default:
                        break;
                }
                return str;
            }
        }
    }
}
