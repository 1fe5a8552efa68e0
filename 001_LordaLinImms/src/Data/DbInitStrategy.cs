/*
 * Four database initialization choices; OpenExisting is 0, so it is what an unset strategy holds.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data.Entities;
using Serilog;
using Serilog.Context;

namespace LordaLin.Imms.Data
{
    public enum DbInitStrategy
    {
        OpenExisting,
        CreateNew,
        EnsureCreated,
        PerformUpgrade
    } // DbInitStrategy
} // LordaLin.Imms.Data
