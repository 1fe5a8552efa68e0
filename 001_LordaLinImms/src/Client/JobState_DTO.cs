/*
 * Progress and outcome of one processed job: attempt number, timestamps from submission to
 * completion, processed count, status, success flag and any cancel request. Every member except
 * ClassCode is nullable, so a partial payload leaves missing values null instead of zero or false.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class JobState_DTO : EntityWithId_DTO
{
    [JsonPropertyName("attempt")]
    public int? Attempt { get; set; }
    /// <summary>
    /// CancelRequested, CancelRequestedAt and CancelRequestedBy are set independently; nothing here
    /// keeps them consistent.
    /// </summary>
    [JsonPropertyName("cancelRequested")]
    public bool? CancelRequested { get; set; }
    [JsonPropertyName("cancelRequestedAt")]
    public DateTime? CancelRequestedAt { get; set; }
    [JsonPropertyName("cancelRequestedBy")]
    public User_DTO? CancelRequestedBy { get; set; }
    [JsonPropertyName("completed")]
    public DateTime? Completed { get; set; }
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }
    [JsonPropertyName("createdBy")]
    public User_DTO? CreatedBy { get; set; }
    [JsonPropertyName("lastUpdated")]
    public DateTime? LastUpdated { get; set; }
    /// <summary>
    /// Messages is a single string, not a list.
    /// </summary>
    [JsonPropertyName("messages")]
    public string? Messages { get; set; }
    [JsonPropertyName("processedCount")]
    public int? ProcessedCount { get; set; }
    [JsonPropertyName("started")]
    public DateTime? Started { get; set; }
    [JsonPropertyName("status")]
    public ProcessingStatus? Status { get; set; }
    [JsonPropertyName("submitted")]
    public DateTime? Submitted { get; set; }
    [JsonPropertyName("success")]
    public bool? Success { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"701cf2bdd48def5c194bcb49ed6e72fd";
}
