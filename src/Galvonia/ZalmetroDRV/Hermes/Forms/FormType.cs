namespace GALVONIA.ZalmetroDRV.Hermes.Forms
{
    /* Changes to this list must be accompanied with changes to design time form type list in
     * 'Forms\HermesForms\FormsDesignerMarker.cs'!
     */

    /// <summary>
    /// Specifies the form type
    /// </summary>
    public enum FormType
    {
        /// <summary>
        /// 3 fields for input
        /// </summary>
        IN3,
        /// <summary>
        /// 4 fields for input
        /// </summary>
        IN4,
        /// <summary>
        /// 5 fields for input
        /// </summary>
        IN5,
        /// <summary>
        /// 6 fields for input
        /// </summary>
        IN6,
        /// <summary>
        /// 7 fields for input
        /// </summary>
        IN7,
        /// <summary>
        /// two fields for input and one large field for scan/fax reports
        /// </summary>
        INSCAN,
        Form,
        Popup,
        MessageBox
    }
}
