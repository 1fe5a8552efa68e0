/*
 * Invoice transfer objects that System.Text.Json maps to and from the camelCase keys named in each
 * JsonPropertyName attribute. Each class extends a shared base and overrides ClassCode with its
 * own fixed default string, so a new instance serializes a distinct "classCode" value; the public
 * setter lets incoming JSON overwrite it. Items point back to an Invoice_DTO, and the state,
 * reason, machine and update-record classes add references or collections on top of their generic
 * bases. None of the classes holds logic.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// One line of an invoice, linked back to its owning Invoice_DTO through Invoice.
/// </summary>
public class InvoiceItem_DTO : EntityWithId_DTO, IDescribed
{
    [JsonPropertyName("description")]
    public string Description { get; set; }
    [JsonPropertyName("invoice")]
    public Invoice_DTO? Invoice { get; set; }
    [JsonPropertyName("measure")]
    public MeasureUnit? Measure { get; set; }
    /// <summary>
    /// Order is a non-nullable int, so when the JSON omits "order" it stays 0 rather than null.
    /// </summary>
    [JsonPropertyName("order")]
    public int Order { get; set; }
    /// <summary>
    /// PriceMultiplier, Quantity, UnitPrice and TotalPrice are carried exactly as received; nothing
    /// in this class derives TotalPrice from the others.
    /// </summary>
    [JsonPropertyName("priceMultiplier")]
    public decimal? PriceMultiplier { get; set; }
    [JsonPropertyName("quantity")]
    public decimal? Quantity { get; set; }
    [JsonPropertyName("totalPrice")]
    public Price_DTO? TotalPrice { get; set; }
    [JsonPropertyName("type")]
    public InvoiceItemType? Type { get; set; }
    [JsonPropertyName("unitPrice")]
    public Price_DTO? UnitPrice { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"a92eaa4908eaaab3b4c28fdbcb910330";
}

public class InvoiceLogicalState_DTO : LogicalState_DTO
{
    [JsonPropertyName("type")]
    public InvoiceLogicalStateType? Type { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"63510adff063082944411ca4f1330cc4";
}

public class InvoiceMachineTransition_DTO : MachineTransition_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"b4d6b839f343f811f06e90bfde6a93c5";
}

public class InvoiceState_DTO : EntityState_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"16e35ac9cc16a8242a12b9a579463cfd";
}

/// <summary>
/// Contracts stays null, not empty, when the "contracts" key is absent.
/// </summary>
public class InvoiceStateMachine_DTO : EntityStateMachine_DTO
{
    [JsonPropertyName("contracts")]
    public ICollection<Contract_DTO>? Contracts { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"620d7c2889113f342e5924d26c8fad09";
}

public class InvoiceStateReason_DTO : StateReason_DTO
{
    [JsonPropertyName("subscriptions")]
    public ICollection<SRSubscriptionInvoiceStateReason_DTO>? Subscriptions { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"6a2a3556ad6b9e68c5227aec91aac376";
}

public class InvoiceStateUpdateRecord_DTO : StateUpdateRecord_DTO
{
    [JsonPropertyName("invoice")]
    public Invoice_DTO? Invoice { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"4e60d74e28ac9fc95da1fdd107a139e0";
}

/// <summary>
/// Adds no fields; it differs from its base only in the ClassCode default.
/// </summary>
public class InvoiceUpdate_DTO : ImmsEntityUpdate_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = @"46a52718fb5c48a53e6f5a4101a02800";
}
