using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMTaskSetFollowupSR:PMTaskUpdate{}}
