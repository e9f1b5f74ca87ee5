namespace PelteMex.LWData
{
    /// <summary>
    /// Type ids of the symbol data records. They are stored in the files, and SymbolDataManager.CreateRecord
    /// maps them back, so they must not change.
    /// </summary>
    public enum ObjectTypeEnum
    {
        SymbolDataRecord = 2035,
        CustomLanguageDataRecord = 2037,
        LanguageDataRecord = 2038,
    }
}
