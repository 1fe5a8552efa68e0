/*
 * JSON payload carrying a set of task IDs and two accompanying options.
 */
using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskIdsGetList{
[JsonPropertyName("metadataLastModified")]
public System.Collections.Generic.ISet<string> MetadataLastModified{get;set;}
[JsonPropertyName("skipDependencies")]
public bool SkipDependencies{get;set;}
/// <summary>
/// An ISet holds each ID at most once.
/// </summary>
[JsonPropertyName("taskIds")]
public System.Collections.Generic.ISet<long> TaskIds{get;set;}}}
