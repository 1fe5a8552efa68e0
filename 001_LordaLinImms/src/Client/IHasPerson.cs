/*
 * Groups nullable first, middle and last name and suffix strings.
 */
namespace LordaLin.Imms.Client;

public interface IHasPerson
{
    string? FirstName { get; set; }

    string? LastName { get; set; }

    string? MiddleName { get; set; }

    string? Suffix { get; set; }
}
