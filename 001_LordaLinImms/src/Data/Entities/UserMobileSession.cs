/*
 * Mobile application id and device token kept inside the User that owns them. Both are required
 * whenever a session is present.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace LordaLin.Imms.Data.Entities;

/// <summary>
/// Owned means no key or table of its own. The values are saved and loaded with the owning User.
/// </summary>
[Owned]
public class UserMobileSession : DataComponent
{

    string mobileApplicationId;
    [Required]
    public string MobileApplicationId
    {
        get => mobileApplicationId;
        set => SetProperty(ref mobileApplicationId, value);
    }


    string mobileDeviceToken;
    [Required]
    public string MobileDeviceToken
    {
        get => mobileDeviceToken;
        set => SetProperty(ref mobileDeviceToken, value);
    }


}
