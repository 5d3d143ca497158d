namespace DentalGUIHelper
{
    /// <summary>
    /// Handler for ValueChanged event of TextPicker
    /// </summary>
    public delegate void TextPickerValueChangedHandler(TextPicker tp);
}
