namespace DentalGUIHelper
{
    /// <summary>
    /// Handler for ValueChanged event of VectorPicker
    /// </summary>
    public delegate void VectorPickerValueChangedHandler(VectorPicker sender);
}
