namespace VELDELIARevitElement
{
    /// <summary>A parameter as plain data. StorageType is the Revit storage type's name; Value holds an int, double, string or long.</summary>
    public class VELDELIARevitParameter
    {
        public string Name { get; set; } = "";
        public string StorageType { get; set; } = "";
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => !IsReadOnly;
        public int? DefinitionId { get; set; }
        public string Formula { get; set; } = "";
        public string BuiltInId { get; set; } = "";
        public bool IsBuiltIn => !string.IsNullOrEmpty(BuiltInId);
        public string SpecType { get; set; } = "";
        public object? Value { get; set; }
        public bool IsUpdated { get; set; }
    }
}
