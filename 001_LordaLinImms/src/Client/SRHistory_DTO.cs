/*
 * A history entry for an SR that stores the SR's category, contract, location, priority, state,
 * name, number and dates, plus the transaction type. Custom field values are split into six typed
 * collections, choice, double, file, long, string and time. Each value object points back here
 * through its History property, so a graph filled both ways contains reference cycles.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRHistory_DTO : EntityWithId_DTO, IHasLastModified
    {
        #region Members

        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }

        /// <summary>
        /// Each typed collection below holds values of one type only, e.g. a numeric field goes to
        /// DoubleFields or LongFields.
        /// </summary>
        [JsonPropertyName("choiceFields")]
        public ICollection<SRHistoryChoice_DTO> ChoiceFields { get; set; }

        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }

        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }

        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }

        [JsonPropertyName("doubleFields")]
        public ICollection<SRHistoryDouble_DTO> DoubleFields { get; set; }

        [JsonPropertyName("fileFields")]
        public ICollection<SRHistoryFile_DTO> FileFields { get; set; }

        /// <summary>
        /// LastModified is the member that IHasLastModified asks for; it is nullable like Created
        /// and ReportedOn.
        /// </summary>
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }

        [JsonPropertyName("location")]
        public Location_DTO Location { get; set; }

        [JsonPropertyName("longFields")]
        public ICollection<SRHistoryLong_DTO> LongFields { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("number")]
        public string Number { get; set; }

        [JsonPropertyName("priority")]
        public Priority_DTO Priority { get; set; }

        [JsonPropertyName("reportedOn")]
        public DateTime? ReportedOn { get; set; }

        /// <summary>
        /// The SR this history entry belongs to.
        /// </summary>
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        [JsonPropertyName("state")]
        public SRState_DTO State { get; set; }

        [JsonPropertyName("stringFields")]
        public ICollection<SRHistoryString_DTO> StringFields { get; set; }

        [JsonPropertyName("timeFields")]
        public ICollection<SRHistoryDatetime_DTO> TimeFields { get; set; }

        /// <summary>
        /// Nullable enum: null when the JSON gives no transaction type.
        /// </summary>
        [JsonPropertyName("transaction")]
        public SRTransactionType? Transaction { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f3c32ffd417e1c4c58b1b74b8edc9bfb";
        #endregion
    }
}
