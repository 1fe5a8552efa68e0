/*
 * Binds TaskReset to WTFormTask_DTO without adding or overriding any member.
 */
namespace LordaLin.Imms.Client
{
    public class WTFormTaskReset : TaskReset<WTFormTask_DTO>
    {
    }
}
