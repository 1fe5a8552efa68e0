using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskUpdate_DTO:TaskUpdate_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="aa7eb25fb89f38acb80d236c77644355";}}
