namespace LANSAVAN.Customers.Galvonia.Helpers
{
    /// <summary>
    /// Visual Basic string functions.
    /// </summary>
    internal static class clsVB
    {
        public static string Chr(int charCode)
        {
            return Microsoft.VisualBasic.Strings.Chr(charCode).ToString();
        }
    }
}
