/*
 * Collects work form values for a WTFormTaskSubmitNative action into its FormData. Both AddValue
 * overrides forward to EavActionBuilder overloads that take the extra Action.FormData argument,
 * and the second also passes its CustomField through. The base supplies the rest.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Client.Utilities;

[SuppressMessage("ReSharper","UnusedMember.Global")]
public sealed class WtFormTaskWorkFormNativeDataEavBuilder : EavActionBuilder<WTFormTaskSubmitNative, WTFormTask_DTO,
    WorkFormValueString_DTO, WorkFormValueLong_DTO, WorkFormValueDouble_DTO, WorkFormValueChoice_DTO,
    WorkFormValueDatetime_DTO, WorkFormValueFile_DTO>
{
    public WtFormTaskWorkFormNativeDataEavBuilder(WTFormTaskSubmitNative action) : base(action)
    {
    }

    protected override void AddValue(EavValue_DTO value, EavDatatype type)
    {
        AddValue(value, type, Action.FormData);
    }

    protected override void AddValue(EavValue_DTO value, EavDatatype type, CustomField customField)
    {
        AddValue(value, type, Action.FormData, customField);
    }
}
