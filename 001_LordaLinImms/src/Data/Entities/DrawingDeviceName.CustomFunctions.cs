using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Entities;

public partial class DrawingDeviceName
{
#region Custom Functions

#endregion
}
