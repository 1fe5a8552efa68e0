using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Base Class representing a HierarchicalObject
/// </summary>
public abstract class HierarchicalObject_DTO<M> : EntityWithId_DTO, ICanBeDisabled, IDescribed, IHasUUID, INamed
    where M : HierarchicalObject_DTO<M>
{
    #region Data Properties
    /// <summary>
    /// Children property
    /// </summary>
    [JsonPropertyName("children")]
    public virtual ICollection<M>? Children { get; set; }
    /// <summary>
    /// ChildrenCount property
    /// </summary>
    [JsonPropertyName("childrenCount")]
    public virtual int ChildrenCount { get; set; }
    /// <summary>
    /// ClassCode property
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string? ClassCode { get; set; }
    /// <summary>
    /// ClassName property
    /// </summary>
    [JsonPropertyName("className")]
    public virtual string? ClassName { get; set; }
    /// <summary>
    /// Colorize property
    /// </summary>
    [JsonPropertyName("colorize")]
    public virtual bool Colorize { get; set; }
    /// <summary>
    /// Description property
    /// </summary>
    [JsonPropertyName("description")]
    public virtual string? Description { get; set; }
    /// <summary>
    /// Disabled property
    /// </summary>
    [JsonPropertyName("disabled")]
    public virtual bool Disabled { get; set; }
    /// <summary>
    /// DrawingsCount property
    /// </summary>
    [JsonPropertyName("drawingsCount")]
    public virtual int DrawingsCount { get; set; }
    /// <summary>
    /// FullPathName property
    /// </summary>
    [JsonPropertyName("fullPathName")]
    public virtual string? FullPathName { get; set; }
    /// <summary>
    /// Matched property
    /// </summary>
    [JsonPropertyName("matched")]
    public virtual bool Matched { get; set; }
    /// <summary>
    /// MatchingSeedsCount property
    /// </summary>
    [JsonPropertyName("matchingSeedsCount")]
    public virtual int MatchingSeedsCount { get; set; }
    /// <summary>
    /// MaterializedPath property
    /// </summary>
    [JsonPropertyName("materializedPath")]
    public virtual MaterializedPath_DTO? MaterializedPath { get; set; }
    /// <summary>
    /// Name property
    /// </summary>
    [JsonPropertyName("name")]
    public virtual string? Name { get; set; }
    /// <summary>
    /// Parent property
    /// </summary>
    [JsonPropertyName("parent")]
    public virtual M? Parent { get; set; }
    /// <summary>
    /// SortFullPathName property
    /// </summary>
    [JsonPropertyName("sortFullPathName")]
    public virtual string? SortFullPathName { get; set; }
    /// <summary>
    /// SortName property
    /// </summary>
    [JsonPropertyName("sortName")]
    public virtual string? SortName { get; set; }
    /// <summary>
    /// TotalSeedsCount property
    /// </summary>
    [JsonPropertyName("totalSeedsCount")]
    public virtual int TotalSeedsCount { get; set; }
    /// <summary>
    /// TypeName property
    /// </summary>
    [JsonPropertyName("typeName")]
    public virtual string? TypeName { get; set; }
    /// <summary>
    /// Uuid property
    /// </summary>
    [JsonPropertyName("uuid")]
    public virtual string? Uuid { get; set; }
    #endregion Data Properties
}
