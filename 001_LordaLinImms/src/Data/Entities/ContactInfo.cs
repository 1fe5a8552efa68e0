/*
 * An owned component that groups an owner's contact channels: two emails, phone, mobile, fax,
 * pager, text message and web site. Each channel is a nullable string with no length limit set
 * here. Defined is the only required member.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace LordaLin.Imms.Data.Entities;

[Owned]
public class ContactInfo : DataComponent
{
    /// <summary>
    /// A newly created instance starts with Defined set to true, even when every channel is empty.
    /// </summary>
    private bool _defined = true;
    private string? _email;
    private string? _email2;
    private string? _fax;
    private string? _mobile;
    private string? _pager;
    private string? _phone;
    private string? _textMessage;
    private string? _webSite;

    [DataComponentDefined]
    [Required]
    public bool Defined
    {
        get => _defined;
        set => SetProperty(ref _defined, value);
    }

    /// <summary>
    /// None of the channel properties carries format validation, so values are stored exactly as
    /// given.
    /// </summary>
    public string? Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public string? Email2
    {
        get => _email2;
        set => SetProperty(ref _email2, value);
    }

    public string? Fax
    {
        get => _fax;
        set => SetProperty(ref _fax, value);
    }

    public string? Mobile
    {
        get => _mobile;
        set => SetProperty(ref _mobile, value);
    }

    public string? Pager
    {
        get => _pager;
        set => SetProperty(ref _pager, value);
    }

    public string? Phone
    {
        get => _phone;
        set => SetProperty(ref _phone, value);
    }

    public string? TextMessage
    {
        get => _textMessage;
        set => SetProperty(ref _textMessage, value);
    }

    public string? WebSite
    {
        get => _webSite;
        set => SetProperty(ref _webSite, value);
    }
}
