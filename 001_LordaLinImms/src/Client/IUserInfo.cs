/*
 * Adds a nullable full name to the long id from IHasId.
 */
namespace LordaLin.Imms.Client;

public interface IUserInfo : IHasId
{
    string? FullName { get; set; }
}
