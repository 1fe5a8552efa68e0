namespace LordaLin.Imms.Client
{
    /// <summary>
	/// A limit to the device types that this element can link to when it is instantiated.
	/// </summary>
    public class AssemblyTemplateElementLinkTargetType_DTO : EntityWithId_DTO
    {
		
		/// <summary>
		/// One allowed target device type for an element's link.
		/// </summary>
		public AssemblyTemplateElementLinkTargetType_DTO() { }
		
		[System.Text.Json.Serialization.JsonPropertyName("targetType")]
		public DeviceType_DTO TargetType  { get; set; }

				/// <summary>
				/// Points back to the element, which lists this entry in its LinkTargetTypes.
				/// </summary>
				[System.Text.Json.Serialization.JsonPropertyName("templateElement")]
		public AssemblyTemplateElement_DTO TemplateElement  { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "72b024e9ef9445e758483aaadc780176";
    }
}
