using System;
using System.Collections.Generic;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// Sorts port names by their text and then by their trailing number, so COM2 comes before
    /// COM10.
    /// </summary>
    internal class COMPortsComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            int numberX, numberY;
            string nameX = Split(x, out numberX);
            string nameY = Split(y, out numberY);
            int result = String.Compare(nameX, nameY, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : numberX.CompareTo(numberY);
        }

        /// <summary>
        /// Returns the name without its trailing digits; number is -1 when there are none.
        /// </summary>
        private static string Split(string port, out int number)
        {
            int start = port.Length;
            while (start > 0 && Char.IsDigit(port[start - 1]))
                start--;
            if (!Int32.TryParse(port.Substring(start), out number))
                number = -1;
            return port.Substring(0, start);
        }
    }
}
