namespace dorlaNia.Model
{
    /// <summary>
    /// Enum for distinguishing implant types. We have Stock and Custom Abutments, the Type "None" and the Type "PostAndCore"
    /// </summary>
    public enum ImplantTypes
    {
        /// <summary>
        /// No Implant Type is set
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Defines that the item is no implant, application of M_AbutmentTypes.None
        /// </summary>
        None = 1,

        /// <summary>
        /// Defines that the implant is a stock abutment, application of M_AbutmentTypes.Stock
        /// </summary>
        StockAbutment = 2,

        /// <summary>
        /// Defines that the implant is a custom abutment, application of M_AbutmentTypes.Custom
        /// </summary>
        CustomAbutment = 3,

        /// <summary>
        /// Defines that the implant is a abutment-free type, application of M_AbutmentTypes.Direct
        /// </summary>
        WithoutAbutment = 4,

        /// <summary>
        /// Defines that the implant is a custom abutment, an abutment model is available and the model has been imported
        /// </summary>
        CustomAbutmentWithImport = 5,

        /// <summary>
        /// Defines that the implant is of type 'Direct', an element STL is available and the model has been imported
        /// </summary>
        WithoutAbutmentWithImport = 6,

        /// <summary>
        /// Defines that the implant is a custom abutment, an abutment model is going to be created manually (No STL available)
        /// </summary>
        CustomAbutmentManual = 7,

        /// <summary>
        /// Defines that the implant is of type 'Direct', no element STL is available for import
        /// </summary>
        WithoutAbutmentManual = 8,

        /// <summary>
        /// Defines that the implant is a custom abutment, no abutment model available for import.
        /// </summary>
        PostAndCore = 9,

        /// <summary>
        /// substructure scan (generic scan not part of any prosthetics case)
        /// </summary>
        SubstructureScan = 10
    }
}
