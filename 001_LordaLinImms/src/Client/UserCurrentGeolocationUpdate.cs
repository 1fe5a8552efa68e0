/*
 * Edit action on a mobile user that adds no members of its own.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class UserCurrentGeolocationUpdate:EntityEditAction<User_MDTO>
	{
	}
}
