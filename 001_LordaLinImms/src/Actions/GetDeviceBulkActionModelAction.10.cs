using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction : BaseAction, IDataAction<DeviceBulkActionModel>
{
}
