using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PointOfContact_DTO:EntityWithId_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="8c1a6b3696b39961b124940a277e7c4f";
/// <summary>
/// The contact information for the point of contact.
/// </summary>
[JsonPropertyName("contactInfo")]
public ContactInfo_DTO ContactInfo{get;set;}
/// <summary>
/// Verification records tied to this contact; a null collection is omitted from nothing and
/// serializes as JSON null.
/// </summary>
[JsonPropertyName("contactVerifications")]
public System.Collections.Generic.ICollection<ContactVerification_DTO> ContactVerifications{get;set;}
/// <summary>
/// The first name of the point of contact.
/// </summary>
[JsonPropertyName("firstName")]
public string FirstName{get;set;}
/// <summary>
/// The last name of the point of contact.
/// </summary>
[JsonPropertyName("lastName")]
public string LastName{get;set;}
/// <summary>
/// The middle name of the point of contact.
/// </summary>
[JsonPropertyName("middleName")]
public string MiddleName{get;set;}
/// <summary>
/// The title of the point of contact.
/// </summary>
[JsonPropertyName("title")]
public string Title{get;set;}}}
