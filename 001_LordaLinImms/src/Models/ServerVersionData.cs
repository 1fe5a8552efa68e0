/*
 * Carries a server version string and its optional last update time.
 */
using System;

namespace LordaLin.Imms.Models;

public sealed class ServerVersionData {
  public string Version { get; set; }
  public DateTime? LastUpdate { get; set; }
}
