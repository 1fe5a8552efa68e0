/*
 * Lists the kinds of object an activity can relate to, with Unknown as the zero default.
 */
using Duende.IdentityModel;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using LordaLin.Imms.Diagnostics;

namespace LordaLin.Imms.Models;

public enum ActivityRelatedObjectType
{
    Unknown,
    DeviceTask,
    PmTask,
    ServiceRequest,
    WorkTicket
}
