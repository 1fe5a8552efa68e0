using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskUpdate:EntityUpdateAction<PMTask_DTO,EavString_DTO,EavLong_DTO,EavDouble_DTO,EavChoiceValue_DTO,EavDatetime_DTO,EavFile_DTO,PMTaskUpdate_DTO>{}}
