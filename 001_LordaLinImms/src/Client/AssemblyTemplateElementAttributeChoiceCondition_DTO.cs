using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// A condition that must be set in order for an <code>AssemblyTemplateElement</code> to be considered when the system is instantiating a template (executing a taskgroup). If one or more of the conditions are not met, the tree-branch (i.e. the element) will not be included when instantiating the template and hence it will not be part of the assembly. 
	/// </summary>
    public class AssemblyTemplateElementAttributeChoiceCondition_DTO : EntityWithId_DTO
    {
		
		/// <summary>
		/// Pairs one choice with the template element that it gates.
		/// </summary>
		public AssemblyTemplateElementAttributeChoiceCondition_DTO() { }
		
		[JsonPropertyName("choice")]
		public AttributeChoice_DTO Choice  { get; set; }

				/// <summary>
				/// Points back to the element, which also lists this condition in its
				/// ChoiceConditions.
				/// </summary>
				[JsonPropertyName("templateElement")]
		public AssemblyTemplateElement_DTO TemplateElement  { get; set; }

        /// <summary>
        /// Fixed class code for this condition type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "71c12a657105afb2247e7c3c254f8a17";
    }
}
