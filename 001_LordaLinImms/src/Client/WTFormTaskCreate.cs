/*
 * Binds FormTaskCreate to WTFormTask_DTO without adding or overriding any member.
 */
namespace LordaLin.Imms.Client
{
    public class WTFormTaskCreate : FormTaskCreate<WTFormTask_DTO>
    {
    }
}
